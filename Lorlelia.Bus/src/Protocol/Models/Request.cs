/*
 * Frames for one request and reply exchange. A request holds the bytes to send and whether it goes
 * to every device. A reply keeps only the bytes that were received. A Modbus request may append
 * its CRC when it is built, and a Mercury request states how long its reply must be.
 */
using Lorlelia.Bus.Protocol.CRC;

namespace Lorlelia.Bus.Protocol.Models;

public abstract class Request
{
    public byte[] Bytes { get; protected set; }
    public virtual bool IsBroudcast => false;
}

public abstract class Response
{
    public byte[] Bytes { get; protected set; }

    protected Response(byte[] buffer, int len)
    {
        // Take(len) copies only the filled part of the read buffer; a len larger than the buffer
        // gives the whole buffer.
        Bytes = buffer.Take(len).ToArray();
    }
}

/// <summary>
/// A Modbus RTU frame: address, function, data, then the CRC, filled in when addCrc is set.
/// </summary>
public class ModbusRequest : Request
{
    public ModbusRequest(byte[] bytes, bool addCrc)
    {
        Bytes = bytes;
        if (addCrc) CRC16_UShortTable.Singleton.AddCRC(Bytes);
    }

    public byte Adress => Bytes[0];
    public byte Function => Bytes[1];
    public override bool IsBroudcast => Adress == 0;
}

public class ModbusResponse : Response
{
    public ModbusResponse(byte[] buffer, int len) : base(buffer, len) { }

    public byte? Function => Bytes.Length > 1 ? Bytes[1] : null;
    /// <summary>
    /// A reply too short to hold a function counts as an error. For example, a one-byte reply gives
    /// Function null, so IsError is true and ErrorCode is null.
    /// </summary>
    public bool IsError => Function == null || ModBusFunctions.IsError(Function.Value);
    public byte? ErrorCode => IsError && Bytes.Length > 2 ? Bytes[2] : null;
}

public class MercuryRequest : Request
{
    public MercuryRequest(byte[] bytes, int responseLen)
    {
        Bytes = bytes;
        ResponseLen = responseLen;
    }

    public int ResponseLen { get; }
    public override bool IsBroudcast => Bytes[0] == 0;
}

public class MercuryResponse : Response
{
    public MercuryResponse(byte[] buffer, int len) : base(buffer, len) { }
}
