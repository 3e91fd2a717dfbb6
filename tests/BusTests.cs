using DeviceStandIn;
using Lorlelia.Bus.AL.DataTypes;
using Lorlelia.Bus.AL.DataTypes.Internal;
using Lorlelia.Bus.Converters.RS485;
using Lorlelia.Bus.Drivers;
using Lorlelia.Bus.Drivers.Converters.RS485;
using Lorlelia.Bus.Drivers.Devices;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Helpers;
using Lorlelia.Bus.Models;
using Lorlelia.Bus.Models.Params;
using Lorlelia.Bus.Protocol;
using Lorlelia.Bus.Protocol.CRC;
using Lorlelia.Bus.Protocol.Exceptions;
using Lorlelia.Bus.Protocol.ModBus;
using Lorlelia.Bus.Protocol.Models;
using Lorlelia.Bus.TL;
using Lorlelia.Bus.TL.Exceptions;
using System.Globalization;

namespace Tests;

public class BusTests
{
    static TcpPort Tcp(Gateway g) => new(new SocketArgs { Host = "127.0.0.1", Port = g.Port });

    /// <summary>
    /// Initialize must succeed before Discovery. The tap is returned so that a test can reset Sends
    /// and check it around one operation.
    /// </summary>
    static (BRS485Converter, TapPort) Converter(Gateway g, IPort port = null)
    {
        ModBusXMLFactory.Instance.AddECL3(new List<IXMLFile> { TestXml.Ecl3() }, true);
        var tap = new TapPort(port ?? Tcp(g));
        var conv = new BRS485Converter { Port = tap };
        Assert.True(conv.Initialize());
        return (conv, tap);
    }

    /// <summary>
    /// Frames are written without their CRC: two zero bytes are appended as its slot, and
    /// ModbusRequest built with true fills them. B1's first assertion shows this, where
    /// 1,3,0,0,0,10 gains 0xC5,0xCD.
    /// </summary>
    static ModbusResponse Exchange(IPort port, params byte[] frame) =>
        new ModBusProtocol().Execute(port, new ModbusRequest(frame.Concat(new byte[2]).ToArray(), true), 300);

    [Fact]
    public void B1_ModbusExchange_ReadsAnswersErrorsCrcFaultsAndTimeouts()
    {
        Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 10, 0xC5, 0xCD }, new ModbusRequest(new byte[] { 1, 3, 0, 0, 0, 10, 0, 0 }, true).Bytes);
        using var g = StandIn.Start(1);
        g.Devices[1].Regs[5] = 0x1234;
        var tap = new TapPort(Tcp(g));
        tap.Open();

        // Function 3, start 5, count 1. The reply is address, function, byte count 2, then
        // register 5 high byte first (0x12, 0x34).
        var ok = Exchange(tap, 1, 3, 0, 5, 0, 1);
        Assert.False(ok.IsError);
        Assert.Equal(new byte[] { 1, 3, 2, 0x12, 0x34 }, ok.Bytes.Take(5));

        // Function 2 on this controller comes back as an exception reply with code 1. Execute
        // reports it through IsError rather than by throwing.
        var error = Exchange(tap, 1, 2, 0, 0, 0, 1);
        Assert.True(error.IsError);
        Assert.Equal((byte)1, error.ErrorCode);

        // No controller answers at address 9, so Execute throws the library's own
        // TimeoutException, a different type from System.TimeoutException.
        Assert.Throws<Lorlelia.Bus.Protocol.Exceptions.TimeoutException>(() => Exchange(tap, 9, 3, 0, 0, 0, 1));

        // With the tap corrupting replies, the same read that succeeded above now fails as a
        // ProtocolException.
        tap.Corrupt = true;
        Assert.Throws<ProtocolException>(() => Exchange(tap, 1, 3, 0, 5, 0, 1));
    }

    [Fact]
    public void B2_Ports_SendRead_ClosedRaisedOnceOnCloseAndOnLinkLoss()
    {
        using var g = StandIn.Start(1);
        // The same checks run for UDP and for TCP, both against the gateway's single port number.
        foreach (var port in new IPort[] { new UdpPort(new SocketArgs { Host = "127.0.0.1", Port = g.Port }), Tcp(g) })
        {
            var closed = 0;
            port.Closed += (_, _) => closed++;
            // Sending before Open throws PortIOException.
            Assert.Throws<PortIOException>(() => port.Send(new byte[1]));
            port.Open();
            var r = Exchange(port, 1, 4, 0x07, 0xEE, 0, 1);
            // Input register 0x07EE, read with function 4, holds two ASCII characters, E then C,
            // high byte first.
            Assert.Equal(new byte[] { 1, 4, 2, (byte)'E', (byte)'C' }, r.Bytes.Take(5));
            // Once the exchange has taken its reply nothing is pending, and Read returns 0.
            Assert.Equal(0, port.Read(new byte[8], 0, 8));
            port.Close();
            // The second Close must add no further Closed event, so the counter stays at 1.
            port.Close();
            Assert.Equal(1, closed);
        }

        var tcp = Tcp(g);
        var lost = 0;
        tcp.Closed += (_, _) => lost++;
        tcp.Open();
        // Stopping the gateway drops the TCP link. Up to ten reads are tried until IsOpen turns
        // false, and Closed must then have fired exactly once, as for an explicit Close.
        g.Dispose();
        for (int i = 0; i < 10 && tcp.IsOpen; i++) tcp.Read(new byte[8], 0, 8);
        Assert.False(tcp.IsOpen);
        Assert.Equal(1, lost);
    }

    [Fact]
    public void B3_ConvertersByName_PortFromConnectionString()
    {
        using var g = StandIn.Start(1);
        var factory = BusFactory.GetInstanse<IConverter>();
        // Another test's configurator may have left its (disposed) logger factory on the shared factory.
        factory.LoggerFactory = null;
        // A converter chosen by name with a connection string; Initialize must reach the gateway.
        using var moxa = factory.GetConverter("moxa", $"Host=127.0.0.1;Port={g.Port}");
        Assert.IsType<Moxa>(moxa);
        Assert.True(moxa.Initialize());
        // The factory also accepts the settings as a dictionary. For this name, Host and Port give
        // a TcpPort.
        using var argo = factory.GetConverter("Argo_MUR_EU10", new Dictionary<string, string> { ["Host"] = "127.0.0.1", ["Port"] = g.Port.ToString() });
        Assert.IsType<TcpPort>(argo.Port);
        // An unknown name gives null rather than an exception.
        Assert.Null(factory.GetConverter("nothing"));
        // PortType selects the port class: udp gives UdpPort and serial gives the library's
        // SerialPort.
        Assert.IsType<UdpPort>(PortOf.Get("PortType=udp;Host=127.0.0.1;Port=1"));
        Assert.IsType<Lorlelia.Bus.TL.SerialPort>(PortOf.Get("PortType=serial;ComPortName=/dev/ttyV0"));
        // Without PortType the call fails. Assert.Throws requires exactly System.Exception here,
        // not a subclass.
        Assert.Throws<Exception>(() => PortOf.Get("Host=x"));
    }

    /// <summary>
    /// Exists only to reach BRS485Converter's protected static GetPort from the test.
    /// </summary>
    class PortOf : BRS485Converter
    {
        public static IPort Get(string s) => GetPort(s);
    }

    [Fact]
    public void B4_Discovery_FindsControllers_WithScanEvents_AndDescriptionStatus()
    {
        using var g = StandIn.Start(1, 3);
        var (conv, _) = Converter(g);
        var scanned = new List<int>();
        conv.ScanResaultEvent += (_, a) => scanned.Add(a.Address);

        var found = conv.Discovery(1, 3).ToList();

        // Address 2 has no controller, yet it still raises a scan event. Only the answering
        // addresses come back from Discovery.
        Assert.Equal(new[] { 1, 2, 3 }, scanned);
        Assert.Equal(new[] { "1:ECL-3R-010203_0105", "3:ECL-3R-020101_0105" }, found.Select(d => d.Id));
        // Controller 3's system has no registered description. It is still listed, with status
        // NoXMLFile, no parameters, and SyncTime as its only function.
        Assert.Equal(new[] { "Online", "NoXMLFile" }, found.Select(d => d.Status));
        Assert.Equal(14, found[0].Params.Count);
        Assert.Null(found[1].Params);
        Assert.Equal(new[] { "SyncTime" }, found[1].GetFuncList());
        Assert.Equal(0, found[1].SyncTime(new DateTime(2026, 3, 4)).Status);
        // SyncTime works even without a description: for 2026 it writes 26 to register 65512.
        Assert.Equal(26, g.Devices[3].Regs[65512]);
    }

    [Fact]
    public void B5_Read_TypedValues_AdjacentParamsPooled()
    {
        using var g = StandIn.Start(1);
        var r = g.Devices[1].Regs;
        (r[100], r[101], r[102], r[103], r[104], r[105], r[106], r[107]) = (65535, 0xFFFE, 0x00FB, 200, 0x0001, 0x0002, 7, 0);
        var f = BitConverter.GetBytes(21.5f);
        (r[108], r[109]) = ((ushort)(f[3] << 8 | f[2]), (ushort)(f[1] << 8 | f[0]));
        g.Devices[1].Coils[11] = true;
        (r[110], g.Devices[1].Inputs[110]) = (8, 9);
        var (conv, tap) = Converter(g);
        var dev = conv.Discovery(1, 1).Single();

        tap.Sends = 0;
        var all = dev.ReadAll().ToDictionary(v => v.Id, v => v.Value);
        // Reading every parameter takes five requests, so adjacent parameters of one table share a
        // request.
        Assert.Equal(5, tap.Sends);
        Assert.Equal("65535", all["u16"]);
        Assert.Equal("-2", all["i16"]);
        Assert.Equal("-5", all["i8"]);
        Assert.Equal("200", all["u8"]);
        Assert.Equal("131073", all["i32"]);
        Assert.Equal("7", all["u32"]);
        Assert.Equal("21.5", all["f"]);
        Assert.Equal("9", all["ro"]);
        Assert.Equal(("False", "True"), (all["b1"], all["b2"]));

        // The unknown id is skipped without failing the call. An ordinal sort followed by Reverse
        // puts u16 before f.
        Assert.Equal(new[] { "u16", "f" }, dev.ReadList(new[] { "f", "u16", "none" }).Select(v => v.Id).OrderBy(s => s, StringComparer.Ordinal).Reverse());
        Assert.Equal("-5", dev.ReadSingle("i8").Single().Value);
    }

    [Fact]
    public void B6_Write_EveryTypeReadsBackEqual_ReadOnlyAndUnknownRefusedWithoutTraffic()
    {
        using var g = StandIn.Start(1);
        var (conv, tap) = Converter(g);
        var dev = conv.Discovery(1, 1).Single();
        var values = new Dictionary<string, string> { ["u16"] = "4660", ["i16"] = "-300", ["i8"] = "-7", ["u8"] = "250", ["i32"] = "-70000", ["u32"] = "4000000000", ["f"] = "-3.25", ["b1"] = "True" };

        // WriteList returns one result per value, and all must be true. Reading back must give
        // each string unchanged, including 4000000000 as u32 and -3.25 as f.
        Assert.All(dev.WriteList(values.Select(kv => (IParamValue)new ParamValue { Id = kv.Key, Value = kv.Value }).ToList()), Assert.True);
        var back = dev.ReadList(values.Keys.ToList()).ToDictionary(v => v.Id, v => v.Value);
        Assert.Equal(values.OrderBy(k => k.Key), back.OrderBy(k => k.Key));
        // b1 maps to coil 10, so writing True sets it on the controller.
        Assert.True(g.Devices[1].Coils[10]);

        tap.Sends = 0;
        Assert.False(dev.WriteSingle(new ParamValue { Id = "ro", Value = "1" }));
        Assert.False(dev.WriteSingle(new ParamValue { Id = "bro", Value = "1" }));
        Assert.False(dev.WriteSingle(new ParamValue { Id = "none", Value = "1" }));
        // Writes to ro, bro and an unknown id are refused before any request is sent.
        Assert.Equal(0, tap.Sends);
    }

    [Fact]
    public void B7_DeviceFunctions()
    {
        using var g = StandIn.Start(1);
        var (conv, _) = Converter(g);
        var dev = conv.Discovery(1, 1).Single();

        Assert.Equal(new[] { "SyncTime", "ResetToDefault", "ResetAlarms" }, dev.GetFuncList());
        Assert.Equal(0, dev.ResetAlarms().Status);
        Assert.True(g.Devices[1].Coils[20]);

        // While register 120 is 1, the reset is refused with status 2 and coil 21 stays clear.
        // With 0 the reset succeeds and sets coil 21.
        g.Devices[1].Regs[120] = 1;
        var refused = dev.ResetToDefault();
        Assert.Equal(2, refused.Status);
        Assert.False(g.Devices[1].Coils[21]);
        g.Devices[1].Regs[120] = 0;
        Assert.Equal(0, dev.ResetToDefault().Status);
        Assert.True(g.Devices[1].Coils[21]);

        Assert.Equal(0, dev.SyncTime(new DateTime(2026, 3, 4, 5, 6, 7)).Status);
        // The date goes to registers 65512 to 65514 as year mod 100, month and day. The time goes
        // to 65516 to 65518 as hour, minute and second.
        Assert.Equal(new ushort[] { 26, 3, 4 }, g.Devices[1].Regs.Skip(65512).Take(3));
        Assert.Equal(new ushort[] { 5, 6, 7 }, g.Devices[1].Regs.Skip(65516).Take(3));
    }

    [Fact]
    public void B8_DataTypes_Crc_Hex()
    {
        // Reads one byte at offset 1 of {0, 2}, and the value 2 gives true.
        Assert.True(new BusBool().ToType(new byte[] { 0, 2 }, 1, 1));
        Assert.Equal(new byte[] { 0x41, 0xAC, 0, 0 }, new BusFloat_EEE754().ToBytes(21.5f).ToArray());
        Assert.Equal(21.5f, new BusFloat_EEE754().ToType(new byte[] { 9, 0x41, 0xAC, 0, 0 }, 1, 4));
        Assert.Equal(DayOfWeek.Friday, new BusEnum<DayOfWeek>(8).ToType(new BusEnum<DayOfWeek>(8).ToBytes(DayOfWeek.Friday).ToArray(), 0, 8));
        Assert.Equal(new byte[] { 2, 3 }, new BusBinaryArray(2).ToType(new byte[] { 1, 2, 3 }, 1, 2));
        Assert.Null(new BusEmpty().ToType(new byte[0], 0, 0));
        Assert.Equal(new byte[] { 0x12, 0x34 }, new BusInt<ushort>(ByteOrder.BigEnding).ToBytes(0x1234).ToArray());
        // 0x00010002 has the words 0x0001 and 0x0002. BigEnding writes 00 01 00 02. LittelEnding
        // swaps the words but keeps each word's bytes high first, giving 00 02 00 01.
        Assert.Equal(new byte[] { 0, 2, 0, 1 }, new BusInt<int>(ByteOrder.LittelEnding).ToBytes(0x10002).ToArray());
        Assert.Equal(new byte[] { 0, 1, 0, 2 }, new BusInt<int>(ByteOrder.BigEnding).ToBytes(0x10002).ToArray());
        Assert.Equal("ECL", new BusString(6).ToType(new BusString(6).ToBytes("ECL").ToArray(), 0, 6));
        var culture = CultureInfo.CurrentCulture;
        // The value is parsed under a culture whose decimal separator is a comma, yet 21.5 must
        // still come out, so the setter does not depend on the current culture. The culture is
        // restored before the assertion.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        var pv = ParamValue<float>.GetParamValue("f", 0f);
        pv.Value = "21.5";
        CultureInfo.CurrentCulture = culture;
        Assert.Equal(21.5f, pv.ValueT);

        var dt = new DateTime(2026, 12, 13, 17, 30, 45);
        // Each date format must report its length in bytes and round-trip the full date and time.
        foreach (var (conv, len) in new[] { (new BusDate(), 4), (new BusDate(6, DateType.OctetDate), 6), (new BusDate(0, DateType.WistDate), 6) })
        {
            var bytes = conv.ToBytes(dt).ToArray();
            Assert.Equal(len, conv.Length8);
            Assert.Equal(dt, conv.ToType(bytes, 0, bytes.Length));
        }
        // Year mod 100, month and day are each written as two BCD digits, so 2026-12-13 gives
        // 0x26, 0x12, 0x13.
        Assert.Equal(new byte[] { 0x26, 0x12, 0x13 }, new BusOctetDateParser(3, 16).ToBytes(dt).ToArray());

        var frame = new byte[] { 1, 3, 0, 0, 0, 10, 0, 0 };
        // AddCRC fills the last two bytes. CheckCRC with 6 covers the six data bytes, and changing
        // one of them makes the check fail.
        Assert.True(CRC16_UShortTable.Singleton.AddCRC(frame));
        Assert.True(CRC16_UShortTable.Singleton.CheckCRC(frame, 6));
        frame[2] = 1;
        Assert.False(CRC16_UShortTable.Singleton.CheckCRC(frame, 6));
        // 0xF0 + 0x20 = 0x110, and keeping one byte of the sum leaves 0x10.
        Assert.Equal(0x10u, CRCMBus.Singleton.Calculate(new byte[] { 0xF0, 0x20 }, 2));
        // Parsing accepts uppercase digits separated by spaces. Formatting gives lowercase pairs,
        // each followed by a space.
        Assert.Equal("01 0a ff ", HexHelper.StringToByteArray("01 0A FF", true).ByteArrayToString());
    }
}
