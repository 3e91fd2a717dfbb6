namespace Lorlelia.Bus.Protocol;

/// <summary>
/// Modbus RTU function codes and the length of their replies.
/// </summary>
public static class ModBusFunctions
{
    private const byte ERROR_FLAG = 0x80;
    private static readonly byte[] Supported = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x10 };

    public static bool IsSupportedFunction(byte func) => Supported.Contains(func);

    /// <summary>
    /// The reply is for this function: the same code, or the same code marked as an error.
    /// </summary>
    public static bool IsEqualFunc(byte func, byte received) => (byte)(received & ~ERROR_FLAG) == func;

    public static bool IsError(byte func) => (func & ERROR_FLAG) != 0;

    /// <summary>
    /// The bytes still to read after address, function and the third byte: reads carry a byte
    /// count in the third byte, writes echo a fixed 6-byte body; both end with 2 CRC bytes.
    /// </summary>
    public static IEnumerable<int> ReadLen(byte func, byte[] header)
    {
        switch (func)
        {
            case 0x01:
            case 0x02:
            case 0x03:
            case 0x04:
                yield return header[2] + 2;
                break;
            default:
                yield return 5;
                break;
        }
    }
}
