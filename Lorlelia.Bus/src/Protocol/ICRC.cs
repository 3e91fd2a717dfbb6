namespace Lorlelia.Bus.Protocol;

/// <summary>
/// A checksum of Length bytes that follows the data it covers.
/// </summary>
public interface ICRC
{
    byte Length { get; }
    uint Calculate(byte[] bytes, int start, int len);
    uint Calculate(byte[] bytes, int len);
    bool AddCRC(byte[] bytes);
    bool AddCRC(byte[] bytes, int len);
    bool CheckCRC(byte[] bytes);
    bool CheckCRC(byte[] bytes, int len);
}
