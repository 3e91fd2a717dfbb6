/*
 * Test helpers that stand in for parts of the bus and description layer. TapPort wraps a real
 * IPort and forwards every member to it, counting Send calls and flipping bits in reads while
 * Corrupt is set. Chan and TestXml build an in-memory description in which the TestXml is both the
 * file and its single group, and each channel is wrapped as a parameter whose Group points back to
 * it. StandIn starts a Gateway of Controllers for the given addresses and returns it for the test
 * to dispose.
 */
using DeviceStandIn;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Lorlelia.Bus.TL;
using Microsoft.Extensions.Logging;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>A port around another that counts sends and can damage the next reply.</summary>
class TapPort : IPort
{
    private readonly IPort _inner;
    public int Sends;
    public bool Corrupt;

    public TapPort(IPort inner) => _inner = inner;
    public string Id => _inner.Id;
    public bool IsOpen => _inner.IsOpen;
    public ILoggerFactory LoggerFactory { get => _inner.LoggerFactory; set => _inner.LoggerFactory = value; }
    public event EventHandler Closed { add => _inner.Closed += value; remove => _inner.Closed -= value; }
    public void Open() => _inner.Open();
    public void Close() => _inner.Close();
    public void Send(byte[] bytes) { Sends++; _inner.Send(bytes); }
    public int Read(byte[] buffer, int offset, int count)
    {
        var n = _inner.Read(buffer, offset, count);
        // Nothing here clears the flag, so every later qualifying read is altered until a test
        // resets it. Reads into offsets 0 to 2 are left intact. A later read whose last byte is
        // 0x12 returns 0xED instead.
        if (Corrupt && n > 0 && offset > 2) buffer[offset + n - 1] ^= 0xFF;
        return n;
    }
    public void Clear() => _inner.Clear();
    public void CheckOpen() => _inner.CheckOpen();
    public void Dispose() => _inner.Dispose();
}

/// <summary>
/// Every channel reports INT with range 0 to 100 and uses its Id as its Name. Only the address,
/// channel type, writability and poller type vary.
/// </summary>
record Chan(string Id, ushort Pnu, string ChannelType, bool Writable = true, PollerTypes PollerType = PollerTypes.Poller) : IXMLChanel
{
    public string ParameterType => "INT";
    public string Name => Id;
    public string Unit => null;
    public decimal Min => 0;
    public decimal Max => 100;
    public string ValueDescription => null;
}

class TestXml : IXMLFile, IXMLGroup
{
    record P(IXMLGroup Group, IXMLChanel Chanel) : IXMLParam;

    public TestXml(string deviceSystem, params Chan[] chans)
    {
        DeviceSystem = deviceSystem;
        // Each parameter's Group is this object, so every channel lands in the one group named G.
        Chanels = chans.Select(c => (IXMLParam)new P(this, c)).ToArray();
    }
    public string GroupName => "G";
    public string DeviceType => "ECL3 test";
    public string DeviceSystem { get; }
    public bool ShowAddress => false;
    public IXMLParam[] Chanels { get; }
    public IXMLChannelsConf[] ChannelsConf => null;

    /// <summary>Channels of every factory type, adjacent, plus function and read-only ones.</summary>
    public static TestXml Ecl3(string deviceSystem = "ECL-3R-010203_0105") => new(deviceSystem,
        new Chan("u16", 100, "UINT16"), new Chan("i16", 101, "INT16"), new Chan("i8", 102, "INT8"),
        new Chan("u8", 103, "UINT8"), new Chan("i32", 104, "INT32"), new Chan("u32", 106, "UINT32"),
        new Chan("f", 108, "FLOAT"), new Chan("ro", 110, "UINT16", false),
        new Chan("b1", 10, "BOOLEAN"), new Chan("b2", 11, "BOOLEAN"), new Chan("bro", 12, "BOOLEAN", false),
        new Chan("0_0_ResetAlarms", 20, "BOOLEAN"), new Chan("0_0_SetDefault", 21, "BOOLEAN"),
        new Chan("0_0_Start", 120, "UINT16"));
}

static class StandIn
{
    /// <summary>
    /// Address 1 gets a null second argument and every other address gets { 2, 1, 1 }. The Gateway
    /// is started before it is returned.
    /// </summary>
    public static Gateway Start(params byte[] addresses) =>
        new Gateway(addresses.Select(a => new Controller(a, a == 1 ? null : new ushort[] { 2, 1, 1 })).ToArray()).Start();
}
