namespace Lorlelia.Bus.AL.DataTypes;

/// <summary>
/// Converts a value of one type to and from its bytes on the bus.
/// </summary>
public interface IBusTypeConverter
{
    string Name { get; }
    /// <summary>Length in bytes.</summary>
    ushort Length8 { get; }
    /// <summary>Length in 16-bit registers.</summary>
    ushort Length16 { get; }
    Type GetInternalType();
    Span<byte> ToBytes(object val);
}

/// <summary>
/// A converter that encodes a value from its text itself.
/// </summary>
public interface ICustomConverter
{
    byte[] AsBytes(string value);
}

public enum ByteOrder
{
    /// <summary>Least significant register first; the bytes of each register high byte first.</summary>
    LittelEnding,
    /// <summary>Most significant byte first.</summary>
    BigEnding
}

public enum DateType
{
    UnixTime,
    OctetDate,
    WistDate
}
