/*
 * Writes truncate text to Length8 bytes, and reads drop trailing NULs and spaces, so trailing
 * spaces do not survive a round trip.
 */
using System.Text;

namespace Lorlelia.Bus.AL.DataTypes;

/// <summary>
/// ASCII text of a fixed byte length, padded with NULs.
/// </summary>
public class BusString : BBusTypeConverter<string>
{
    public BusString(ushort len) : base(len) { }

    public override string Name => "String";

    public override Span<byte> ToBytes(string tval)
    {
        var bytes = new byte[Length8];
        // With length 4, "ABCDEF" writes ABCD and null writes four zeros.
        Encoding.ASCII.GetBytes(tval ?? "", 0, Math.Min((tval ?? "").Length, Length8), bytes, 0);
        return bytes;
    }

    public override string ToType(byte[] bytes, int offset, int length)
    {
        return Encoding.ASCII.GetString(bytes, offset, length).TrimEnd('\0', ' ');
    }
}
