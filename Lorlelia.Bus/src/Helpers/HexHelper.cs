/*
 * Converts between byte arrays and hex text: bytes become lowercase two-digit pairs, each followed
 * by a space, and hex text is split into pairs and parsed as base 16.
 */
using System.Text;

namespace Lorlelia.Bus.Helpers;

public static class HexHelper
{
    public static string ByteArrayToString(this byte[] ba, int len = -1)
    {
        return ByteArrayToString(ba, 0, len);
    }

    public static string ByteArrayToString(byte[] ba, int start, int len)
    {
        // A start past the end gives empty text; a negative or overlong len prints to the end.
        // Example: 4 bytes, start 1, len 2 makes len the end index 3, printing bytes 1 and 2.
        if (start < 0 || start > ba.Length) return "";
        if (len < 0 || len + start > ba.Length) len = ba.Length;
        else len += start;
        StringBuilder hex = new StringBuilder(ba.Length * 2);
        for (int i = start; i < len; i++)
            hex.AppendFormat("{0:x2} ", ba[i]);
        return hex.ToString();
    }

	public static byte[] StringToByteArray(string hex, bool removeSpaces)
	{
        return StringToByteArray(removeSpaces ? hex.Replace(" ", "") : hex);
	}

	/// <summary>
	/// Expects an even length with no separators; an odd last character makes Substring throw.
	/// </summary>
	public static byte[] StringToByteArray(string hex)
	{
		return Enumerable.Range(0, hex.Length)
						 .Where(x => x % 2 == 0)
						 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
						 .ToArray();
	}

    internal static byte[] ReversByteArray(byte[] v)
    {
        return v.Reverse().ToArray();
    }
}
