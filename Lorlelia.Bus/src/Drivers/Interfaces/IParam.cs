namespace Lorlelia.Bus.Drivers.Interfaces;

public interface IParam
{
    string Id { get; }
    string Name { get; }
    ushort? PNU { get; }
    string ValueType { get; }
    bool IsWriteble { get; }
    /// <summary>Length in bytes (coils: count).</summary>
    ushort Length { get; }
    /// <summary>Length in 16-bit registers.</summary>
    ushort LengthRegs { get; }
}
