/*
 * Maps a bool to a single byte, writing 1 or 0; reading treats any nonzero byte at offset as true
 * and ignores length.
 */
namespace Lorlelia.Bus.AL.DataTypes;

public class BusBool : BBusTypeConverter<bool>
{
    public BusBool() : base(1)
    {
    }

    public override string Name => "Bool";

    public override Span<byte> ToBytes(bool tval)
    {
        return new byte[] { tval ? (byte)1 : (byte)0 };
    }

    public override bool ToType(byte[] bytes, int offset, int length)
    {
        return bytes[offset] != 0;
    }
}
