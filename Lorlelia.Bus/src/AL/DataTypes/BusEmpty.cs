/*
 * Stands for a field with no payload: it has zero length, writes no bytes and always reads back
 * null.
 */
namespace Lorlelia.Bus.AL.DataTypes;

public class BusEmpty : BBusTypeConverter<object>
{
    public BusEmpty() : base(0) { }

    public override string Name => "Empty";

    public override Span<byte> ToBytes(object tval)
    {
        return new byte[0];
    }

    public override object ToType(byte[] bytes, int offset, int length)
    {
        return null;
    }
}
