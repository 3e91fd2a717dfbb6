using System.Numerics;

namespace Lorlelia.Bus.AL.DataTypes;

/// <summary>
/// Integer of 1, 2 or 4 bytes. Each register holds its bytes high first; with LittelEnding a value
/// of several registers has its least significant register first. A one-byte value sits in the low
/// byte of its register.
/// </summary>
public class BusInt<T> : BBusTypeConverter<T> where T : struct, IBinaryInteger<T>
{
    public ByteOrder ByteOrder { get; }
    public string Format { get; set; }

    public BusInt(ByteOrder byteOrder) : base((ushort)System.Runtime.InteropServices.Marshal.SizeOf<T>())
    {
        ByteOrder = byteOrder;
    }

    public override string Name => "Int<" + typeof(T).Name + ">";

    protected override string ValueFormat => Format;

    public override Span<byte> ToBytes(T tval)
    {
        var bytes = new byte[Length8];
        tval.WriteBigEndian(bytes);
        return Order(bytes);
    }

    public override T ToType(byte[] bytes, int offset, int length)
    {
        // The value is in the last Length8 bytes of the window: a one-byte value in a register
        // follows its zero high byte.
        var start = offset + Math.Max(0, length - Length8);
        var raw = Order(bytes.AsSpan(start, Length8).ToArray());
        return T.ReadBigEndian(raw, typeof(T) == typeof(byte) || typeof(T) == typeof(ushort) || typeof(T) == typeof(uint) || typeof(T) == typeof(ulong));
    }

    /// <summary>
    /// Reverses the register order for LittelEnding; the same swap turns bus order into big-endian
    /// and back.
    /// </summary>
    private byte[] Order(byte[] bytes)
    {
        if (ByteOrder != ByteOrder.LittelEnding || bytes.Length <= 2) return bytes;
        return bytes.Chunk(2).Reverse().SelectMany(b => b).ToArray();
    }
}
