/*
 * Passes raw bytes through unchanged as a fixed-length field. Writing wraps the caller's array
 * without copying, while reading copies the requested slice into a new array.
 */
using Lorlelia.Bus.AL.DataTypes.Internal;
namespace Lorlelia.Bus.AL.DataTypes;

public class BusBinaryArray:BBusTypeConverter<byte[]>
{
    public BusBinaryArray(ushort len):base(len)
    {

    }

    public override string Name => "Array<Byte>";

    public override Span<byte> ToBytes(byte[] tval)
    {
        return new Span<byte>(tval);
    }

    public override byte[] ToType(byte[] bytes, int offset, int length)
    {
        return new Span<byte>(bytes, offset, length).ToArray();
    }
}
