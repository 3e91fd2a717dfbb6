/*
 * Converts a 4-byte float by reversing BitConverter's host byte order, so on a little-endian host
 * 1.0f is written as 3F 80 00 00 and read back the same way.
 */
namespace Lorlelia.Bus.AL.DataTypes;

public class BusFloat_EEE754 : BBusTypeConverter<float>
{
    public BusFloat_EEE754() : base(4) { }

    public override string Name => "Float";

    public override Span<byte> ToBytes(float tval)
    {
        return BitConverter.GetBytes(tval).Reverse().ToArray();
    }

    public override float ToType(byte[] bytes, int offset, int length) => BitConverter.ToSingle(new byte[] { bytes[offset + 3], bytes[offset + 2], bytes[offset + 1], bytes[offset] }, 0);
}
