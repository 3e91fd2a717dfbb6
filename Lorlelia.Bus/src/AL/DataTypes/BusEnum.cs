/*
 * Stores an enum member as its ASCII name, right-padded with NUL characters, and parses it back by
 * name.
 */
using System.Text;

namespace Lorlelia.Bus.AL.DataTypes;

public class BusEnum<T> : BBusTypeConverter<T> where T : struct, IConvertible
{
    public BusEnum() : base(0) { }
    public BusEnum(ushort len) : base(len) { }

    public override string Name => "Enum<" + typeof(T).Name + ">";

    public override Span<byte> ToBytes(T tval)
    {
        var name = Enum.GetName(typeof(T), tval);
        // Pads to twice Length16 characters; a longer name makes the count negative, and the
        // string constructor throws.
        var padding = new string('\0', Length16 * 2 - name.Length);
        var val = name + padding;
        return new Span<byte>(Encoding.ASCII.GetBytes(val));
    }

    public override T ToType(byte[] bytes, int offset, int length)
    {
        // Trimming the NULs keeps padding out of Enum.Parse, which throws on a name the enum
        // lacks.
        return Enum.Parse<T>(BytesToAsciiString(bytes, offset, length));
    }
    protected string BytesToAsciiString(byte[] bytes, int offset, int length, Encoding encoding = null)
    {
        return Encoding.ASCII.GetString(new Span<byte>(bytes, offset, length)).Trim('\0');
    }
}
