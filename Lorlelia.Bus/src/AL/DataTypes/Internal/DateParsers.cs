using System.Buffers.Binary;

namespace Lorlelia.Bus.AL.DataTypes.Internal;

public interface IBusDateTimeParser
{
    Span<byte> ToBytes(DateTime dateTime);
    DateTime ParseToType(byte[] bytes, int offset, int length);
}

/// <summary>
/// Seconds since 1970-01-01, 4 bytes high first.
/// </summary>
public class BusUnixTimeParser : IBusDateTimeParser
{
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

    public Span<byte> ToBytes(DateTime dateTime)
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(bytes, (uint)(dateTime - Epoch).TotalSeconds);
        return bytes;
    }

    public DateTime ParseToType(byte[] bytes, int offset, int length) =>
        Epoch.AddSeconds(BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(offset, 4)));
}

/// <summary>
/// One octet per field: year of the century, month, day, hour, minute, second, as many as the
/// length holds. With number base 16 each octet is written in BCD (0x24 is 24).
/// </summary>
public class BusOctetDateParser : IBusDateTimeParser
{
    private readonly int _len;
    private readonly int _base;

    public BusOctetDateParser(int len, int numberBase)
    {
        _len = Math.Min(len, 6);
        _base = numberBase;
    }

    public Span<byte> ToBytes(DateTime dt)
    {
        var fields = new[] { dt.Year % 100, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second };
        return fields.Take(_len).Select(f => (byte)(_base == 16 ? (f / 10) * 16 + f % 10 : f)).ToArray();
    }

    public DateTime ParseToType(byte[] bytes, int offset, int length)
    {
        var f = new int[] { 0, 1, 1, 0, 0, 0 };
        for (int i = 0; i < _len; i++)
            f[i] = _base == 16 ? (bytes[offset + i] >> 4) * 10 + (bytes[offset + i] & 0xf) : bytes[offset + i];
        return new DateTime(2000 + f[0], f[1], f[2], f[3], f[4], f[5]);
    }
}

/// <summary>
/// Six octets: second, minute, hour, day, month, year of the century.
/// </summary>
public class BusWistDateParser : IBusDateTimeParser
{
    public Span<byte> ToBytes(DateTime dt) =>
        new byte[] { (byte)dt.Second, (byte)dt.Minute, (byte)dt.Hour, (byte)dt.Day, (byte)dt.Month, (byte)(dt.Year % 100) };

    public DateTime ParseToType(byte[] bytes, int offset, int length) =>
        new DateTime(2000 + bytes[offset + 5], bytes[offset + 4], bytes[offset + 3], bytes[offset + 2], bytes[offset + 1], bytes[offset]);
}
