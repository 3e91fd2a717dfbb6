/*
 * Builds Modbus request frames and locates the payload in responses, dispatching on the function
 * code through two 256-slot delegate tables that the static constructor fills. GetParamRequest
 * builds a frame from a parameter's start address and size, and GetData turns the matching
 * response into a view of its data bytes. A code with no registered handler gives null instead of
 * throwing.
 */
using Lorlelia.Bus.Protocol.Models;
using Lorlelia.Bus.Drivers.Interfaces;

namespace Lorlelia.Bus.Converters.RS485;

internal static class ModBusAppLayer
{
    private static Func<byte, IParam, byte[], ModbusRequest>[] ModBusFuncRequests = new Func<byte, IParam, byte[], ModbusRequest>[0x100];
    private static Func<ModbusResponse, MbData>[] ModBusFuncRespData = new Func<ModbusResponse, MbData>[0x100];
    /// <summary>
    /// Only 0x01 to 0x06 and 0x10 have request builders, and only the four read codes have response
    /// readers, so GetData returns null for write responses.
    /// </summary>
    static ModBusAppLayer()
    {
        ModBusFuncRequests[0x01] = F01_ReadCoils;
        ModBusFuncRequests[0x02] = F02_ReadDiscreteInputs;
        ModBusFuncRequests[0x03] = F03_ReadHoldingRegisters;
        ModBusFuncRequests[0x04] = F04_ReadInputRegisters;
        ModBusFuncRequests[0x05] = F05_WriteSingleCoil;
        ModBusFuncRequests[0x06] = F06_WriteSingleRegister;
        ModBusFuncRequests[0x10] = F10_WriteMultipleRegister;



        ModBusFuncRespData[0x01] = DataF01_ReadCoils;
        ModBusFuncRespData[0x02] = DataF02_ReadDiscreteInputs;
        ModBusFuncRespData[0x03] = DataF03_ReadHoldingRegisters;
        ModBusFuncRespData[0x04] = DataF04_ReadInputRegisters;
    }
    public static ModbusRequest GetParamRequest(byte adress, byte func, IParam param, byte[] bytes = null)
    {
        return ModBusFuncRequests[func]?.Invoke(adress, param, bytes);
    }
    /// <summary>
    /// A null Function maps to slot 0, which is never filled, so the result is null.
    /// </summary>
    public static MbData GetData(ModbusResponse resp) => ModBusFuncRespData[resp.Function ?? 0]?.Invoke(resp);

    #region 0x01
    /// <summary>
    /// Coil and discrete-input counts come from param.Length, while the register reads below use
    /// LengthRegs; a null PNU becomes start address 0.
    /// </summary>
    public static ModbusRequest F01_ReadCoils(byte adress, IParam param, byte[] bytes) =>
       F01_ReadCoils(adress, param.PNU ?? 0, (ushort)param.Length);
    private static ModbusRequest F01_ReadCoils(byte adress, ushort start, ushort len)
    {
        return new ModbusRequest(new byte[] { adress, 1, (byte)(start >> 8), (byte)(start), (byte)(len >> 8), (byte)len, 0x00, 0x00, }, true);
    }
    #endregion
    #region 0x02
    public static ModbusRequest F02_ReadDiscreteInputs(byte adress, IParam param, byte[] bytes) =>
       F02_ReadDiscreteInputs(adress, param.PNU ?? 0, (ushort)param.Length);
    private static ModbusRequest F02_ReadDiscreteInputs(byte adress, ushort start, ushort len)
    {
        return new ModbusRequest(new byte[] { adress, 2, (byte)(start >> 8), (byte)(start), (byte)(len >> 8), (byte)len, 0x00, 0x00, }, true);
    }
    #endregion
    #region 0x03
    public static ModbusRequest F03_ReadHoldingRegisters(byte adress, IParam param, byte[] bytes)
    {
        return F03_ReadHoldingRegisters(adress, param.PNU ?? 0, param.LengthRegs);
    }
    /// <summary>
    /// Each read frame is eight bytes: address, function, start high and low, count high and low,
    /// then two zero bytes. Only the low 16 bits of start and len survive, so start 0x0102 and len
    /// 10 give 01 02 00 0A.
    /// </summary>
    public static ModbusRequest F03_ReadHoldingRegisters(byte adress, int start, int len)
    {
        return new ModbusRequest(new byte[] { adress, 3, (byte)(start >> 8), (byte)(start), (byte)(len >> 8), (byte)len, 0x00, 0x00, }, true);
    }
    #endregion
    #region 0x04
    public static ModbusRequest F04_ReadInputRegisters(byte adress, IParam param, byte[] bytes)
    {
        return F04_ReadInputRegisters(adress, param.PNU ?? 0, param.LengthRegs);
    }
    public static ModbusRequest F04_ReadInputRegisters(byte adress, int start, int len)
    {
        return new ModbusRequest(new byte[] { adress, 4, (byte)(start >> 8), (byte)(start), (byte)(len >> 8), (byte)len, 0x00, 0x00, }, true);
    }
    #endregion

    /// <summary>
    /// Read responses carry address, function and a byte count at index 2, so the data starts at
    /// offset 3; for 01 03 04 00 0A 00 14 the window is 00 0A 00 14.
    /// </summary>
    private static MbData DataF01_ReadCoils(ModbusResponse resp)
    {
        return new MbData() { Function = resp.Function ?? 0, Data = resp.Bytes, Offset = 3, Length = resp.Bytes[2] };
    }
    private static MbData DataF02_ReadDiscreteInputs(ModbusResponse resp)
    {
        return new MbData() { Function = resp.Function ?? 0, Data = resp.Bytes, Offset = 3, Length = resp.Bytes[2] };
    }
    private static MbData DataF03_ReadHoldingRegisters(ModbusResponse resp)
    {
        return new MbData() { Function = resp.Function??0, Data = resp.Bytes, Offset = 3, Length = resp.Bytes[2] };
    }
    private static MbData DataF04_ReadInputRegisters(ModbusResponse resp)
    {
        return new MbData() { Function = resp.Function ?? 0, Data = resp.Bytes, Offset = 3, Length = resp.Bytes[2] };
    }

    #region 0x05
    /// <summary>
    /// Returns null when there is no data, and a null PNU makes .Value throw. Only a first byte of
    /// exactly 1 turns the coil on, sent as FF 00; any other value sends 00 00.
    /// </summary>
    private static ModbusRequest F05_WriteSingleCoil(byte adress, IParam param, byte[] bytes)
    {
        if (bytes == null || bytes.Length < 1)
            return null;
        return F05_WriteSingleCoil(adress, param.PNU.Value, bytes[0] == 1);
    }
    private static ModbusRequest F05_WriteSingleCoil(byte adress, ushort pnu, Boolean value)
    {
        return new ModbusRequest(new byte[] { adress, 05, (byte)(pnu >> 8), (byte)(pnu), (byte)(value ? 0xff : 0x00), 0x00, 0x00, 0x00} , true);
    }
    #endregion
    #region 0x06
    private static ModbusRequest F06_WriteSingleRegister(byte adress, IParam param, byte[] bytes)
    {
        if (bytes == null || bytes.Length < 1)
            return null;
        return F06_WriteSingleRegister(adress, param.PNU.Value, bytes);
    }
    /// <summary>
    /// A single byte is sent as the low byte with a zero high byte, so [05] gives 00 05; otherwise
    /// the first two bytes are sent as given and any further bytes are ignored.
    /// </summary>
    private static ModbusRequest F06_WriteSingleRegister(byte adress, ushort pnu, Byte[] bytes)
    {
        return new ModbusRequest(new byte[] { 
            adress, 06, 
            (byte)(pnu >> 8), (byte)(pnu), 
            (byte)(bytes.Length == 1? 00: bytes[0]), 
            (byte)(bytes.Length == 1? bytes[0]: bytes[1]), 0x00, 0x00}, true);
    }
    #endregion
    #region 0x10
    private static ModbusRequest F10_WriteMultipleRegister(byte adress, IParam param, byte[] bytes)
    {
        // Odd-length data gets a leading zero byte so it fills whole registers: AB CD EF becomes
        // 00 AB CD EF, which is two registers.
        if(bytes.Length%2==1)
            bytes = new byte[1].Concat(bytes).ToArray();
        return F10_WriteMultipleRegister(adress, param.PNU.Value, bytes);
    }
    private static ModbusRequest F10_WriteMultipleRegister(byte adress, ushort pnu, Byte[] bytes)
    {
        // The register count's high byte is fixed at zero and the byte count is bytes.Length; the
        // data and two zero bytes follow the header.
        return new ModbusRequest(new byte[][]{ new byte[] {
            adress, 16, 
            (byte)(pnu >> 8), (byte)(pnu), 
            (byte)0, 
            (byte)(bytes.Length/2), 
            (byte)(bytes.Length)}, 
            bytes, new byte[]{0x00,0x00} }.SelectMany(b=>b).ToArray(), true);
    }
    #endregion

}



/// <summary>
/// Points into a response buffer, and AsSpan exposes the payload without copying it.
/// </summary>
class MbData
{
    internal byte Function { get; set; }
    internal byte[] Data { get; set; }
    internal ushort Offset { get; set; }
    internal ushort Length { get; set; }

    internal Span<byte> AsSpan() => new Span<byte>(Data, Offset, Length);
}
