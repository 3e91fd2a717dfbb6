using System.Diagnostics;
using Configurator.BL;
using Configurator.BL.Services;
using Configurator.Infrastructure.Consts;
using Configurator.Infrastructure.Enums;
using Configurator.Infrastructure.Exceptions;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models;
using Configurator.Infrastructure.Models.Port;
using Configurator.Infrastructure.Models.TypeMeta;
using DeviceStandIn;
using Lorlelia.Bus.TL;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;

public class DeviceTests : IDisposable
{
    const string Dev = "1:" + App.Sys;
    /// <summary>
    /// A field initializer, so the gateway is already listening when the constructor body runs.
    /// </summary>
    readonly Gateway _g = StandIn.Start(1, 3);
    readonly ServiceProvider _sp;
    readonly IDeviceService _devices;

    public DeviceTests()
    {
        // The data folder is reset before composing, so the services start from a folder whose
        // only content is the archive placed next.
        App.Reset();
        App.PutArchive(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R"));
        _sp = (ServiceProvider)App.Compose().UseConfiguratorBL();
        _devices = _sp.GetRequiredService<IDeviceService>();
    }

    public void Dispose()
    {
        _sp.Dispose();
        _g.Dispose();
    }

    async Task<IList<DeviceInfoModel>> Connect(IPort port = null)
    {
        // A given port, such as a TapPort, goes through DeviceService's own SetPort overload that
        // takes an IPort. Otherwise a network port model for the gateway is used.
        if (port != null) await ((DeviceService)_devices).SetPort(port);
        else await _devices.SetPort(new PortModel<NetPortArgs> { args = new() { host = "127.0.0.1", port = _g.Port } });
        var found = await _devices.GetInfoDevices(1, 3, default);
        await _devices.GetMetaParams(App.Sys);
        return found;
    }

    [Fact]
    public async Task C3_PortOptions_SerialLineWithParityCode()
    {
        var options = System.Text.Json.JsonSerializer.Serialize(await _devices.GetPortOptions());
        Assert.Contains("\"key\":\"serial\"", options);
        // The serialized options must offer a serial port type and 8E1 among its line settings.
        Assert.Contains("\"8E1\"", options);

        var tty = Path.Combine(App.DataHome, "ttyV0");
        using var socat = Process.Start("socat", $"pty,raw,echo=0,link={tty} tcp:127.0.0.1:{_g.Port}");
        for (int i = 0; i < 50 && !File.Exists(tty); i++) await Task.Delay(100);
        try
        {
            await _devices.SetPort(new PortModel<SerialPortArgs> { args = new() { port = tty, baudrate = 9600, parity = "7E2" } });
            // The port is set twice, and the second setting replaces the first. Scanning address 1
            // then reports the tty path as the device's resource.
            await _devices.SetPort(new PortModel<SerialPortArgs> { args = new() { port = tty, baudrate = 19200, parity = "8E1" } });
            Assert.Equal(tty, (await _devices.GetInfoDevices(1, 1, default)).Single().Resource);
        }
        finally
        {
            socat.Kill();
        }
        // With socat gone, the path with x appended does not exist, and SetPort must fail.
        await Assert.ThrowsAnyAsync<Exception>(() => _devices.SetPort(new PortModel<SerialPortArgs> { args = new() { port = tty + "x", baudrate = 9600, parity = "8N1" } }));
    }

    [Fact]
    public async Task C4_Scan_TwoControllers_NoDescriptionIsStatus3_DeviceAndSystems()
    {
        var events = new List<(ScanStatus, int)>();
        _devices.ScanEvent += (_, e) => events.Add((e.Status, e.Address));
        // Before any scan, no device system counts as found.
        Assert.Empty(await _devices.GetDeviceSystemInfo(EnumStatus.Found));

        var found = await Connect();

        // Scanning three addresses yields six scan events.
        Assert.Equal(6, events.Count);
        // IsOnline is a status string: 1 for the described controller and 3 for controller 3,
        // whose system has no description. Controller 3's DeviceType is the plain ECL-3R.
        Assert.Equal(new[] { (Dev, "1", "ECL3 Heating"), ("3:ECL-3R-020101_0105", "3", "ECL-3R") }, found.Select(d => (d.SerialNumber, d.IsOnline, d.DeviceType)));
        Assert.Equal("1", _devices.GetDeviceById(Dev).NetworkAddress);
        Assert.Throws<DeviceNotExistExeption>(() => _devices.GetDeviceById("9:none"));
        // Only the archived system is known, and once found its options have EnablePNU set.
        Assert.Equal(App.Sys, (await _devices.GetDeviceSystemInfo(EnumStatus.All)).Single().DeviceSystem);
        Assert.True((await _devices.GetDeviceSystemInfo(EnumStatus.Found)).Single().Options.EnablePNU);
    }

    [Fact]
    public async Task C5_Meta_TypesOptionsEnableRulesAlarmFlag()
    {
        var meta = (await _devices.GetMetaParams(App.Sys)).ToDictionary(m => m.Id);
        var tset = meta["1_1_Tset"];
        Assert.Equal(("INT", "1", "Settings"), (tset.Type, tset.Writeable, tset.GroupNumber));
        Assert.Equal(("°C", "-50", "150", "0"), ((DeviceMetaNumber)tset.TypeMeta) is var n ? (n.Unit, n.Min, n.Max, n.Precision) : default);
        // Tset's PNU, default value and import/I-O flags come from the description's channel
        // options.
        Assert.Equal(("100", "50", true, false), (tset.Options.Pnu, tset.Options.DefaultValue, tset.Options.IsImport, tset.Options.IsIO));
        // 1_1_Gain's enable rule names two variables, 1_1_Mode and 0_0_Start, in that order.
        Assert.Equal(new[] { "1_1_Mode", "0_0_Start" }, meta["1_1_Gain"].Options.Enable.Vars);
        Assert.Equal("2", ((DeviceMetaNumber)meta["1_1_Gain"].TypeMeta).Precision);
        Assert.Equal(new[] { "Off", "Comfort", "Saving" }, ((DeviceMetaEnum)meta["1_1_Mode"].TypeMeta).Selects.Select(s => s.Name));
        Assert.IsType<DeviceMetaBool>(meta["2_1_Pump"].TypeMeta);
        Assert.Equal("0", meta["2_1_Valve"].Writeable);
        // Exactly one channel is flagged as an alarm.
        Assert.Equal("2_1_Alarm", meta.Values.Single(m => m.IsAlarm).Id);
    }

    [Fact]
    public async Task C5_ChannelWithoutConfEntry_ValuesStillRead()
    {
        var set = Path.Combine(App.DataHome, "set");
        Directory.CreateDirectory(set);
        foreach (var f in Directory.GetFiles(App.SetDir)) File.Copy(f, Path.Combine(set, Path.GetFileName(f)));
        var conf = Path.Combine(set, App.Sys + "_conf.xml");
        // Cuts the 1_1_Hours channel out of a copy of the _conf.xml. Singleline lets .*? span
        // lines, and because it is lazy it stops at that channel's closing tag. The copy is then
        // zipped over the installed archive, and ECL-3R is reloaded before connecting.
        File.WriteAllText(conf, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(conf), "<Channel Id=\"1_1_Hours\".*?</Channel>", "", System.Text.RegularExpressions.RegexOptions.Singleline));
        File.WriteAllBytes(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R", App.Sys + ".zip"), StoreServer.Server.Zip(set));
        _sp.GetRequiredService<IDriverStoreService>().UpdateStore("ECL-3R");
        _g.Devices[1].Regs[100] = 21;
        await Connect();

        // The id that the configuration no longer describes is dropped from the result, and the
        // other value is still read.
        Assert.Equal(("1_1_Tset", "21"), (await _devices.GetValueParams(Dev, new[] { "1_1_Tset", "1_1_Hours" })).Select(v => (v.Id, v.Value)).Single());
    }

    [Fact]
    public async Task C6_C7_ReadAllOrSome_WriteThenReadBack_ReadOnlyRefused()
    {
        _g.Devices[1].Regs[100] = 21;
        _g.Devices[1].Coils[10] = true;
        await Connect();

        // An empty id list means every parameter: fourteen of them.
        var all = await _devices.GetValueParams(Dev, Array.Empty<string>());
        Assert.Equal(14, all.Count);
        // Through the configurator a set coil reads as 1, not True.
        Assert.Equal(("21", "1"), (all.Single(v => v.Id == "1_1_Tset").Value, all.Single(v => v.Id == "2_1_Pump").Value));

        Assert.True(await _devices.SetParamValue(Dev, new ValueParam { Id = "1_1_Gain", Value = "2.5" }));
        Assert.True(await _devices.SetParamValue(Dev, new ValueParam { Id = "1_1_Offset", Value = "-3" }));
        // 1_1_Hours is refused, as is an unknown id. Reading it back afterwards gives 0.
        Assert.False(await _devices.SetParamValue(Dev, new ValueParam { Id = "1_1_Hours", Value = "5" }));
        Assert.False(await _devices.SetParamValue(Dev, new ValueParam { Id = "nothing", Value = "5" }));
        var back = await _devices.GetValueParams(Dev, new[] { "1_1_Gain", "1_1_Offset", "1_1_Hours" });
        Assert.Equal(new[] { ("1_1_Gain", "2.5"), ("1_1_Hours", "0"), ("1_1_Offset", "-3") }, back.Select(v => (v.Id, v.Value)).OrderBy(v => v.Id));
    }

    [Fact]
    public async Task C8_SubscriptionsMergedPerController_EachGetsItsOwnValues_Unsubscribe()
    {
        // Added after the gateway has started, with the default application code, so its id is 2:
        // followed by the same system name as controller 1.
        _g.Devices[2] = new Controller(2);
        _g.Devices[1].Regs[100] = 11;
        _g.Devices[2].Regs[100] = 22;
        var tap = new TapPort(new TcpPort(new SocketArgs { Host = "127.0.0.1", Port = _g.Port }));
        await Connect(tap);
        var calls = new System.Collections.Concurrent.ConcurrentQueue<string>();
        tap.Sends = 0;
        // Each callback tags its entry with the subscription name: a and c append the value, b
        // appends the id.
        await _devices.StartRead("a", Dev, new[] { "1_1_Tset" }, 1000, (s, v, t) => calls.Enqueue(s + v.Single().Value));
        await _devices.StartRead("b", Dev, new[] { "1_1_Tmin" }, 1000, (s, v, t) => calls.Enqueue(s + v.Single().Id));
        await _devices.StartRead("c", "2:" + App.Sys, new[] { "1_1_Tset" }, 1000, (s, v, t) => calls.Enqueue(s + v.Single().Value));
        // In about 2.5 s at a 1000 interval, each subscription must fire at least twice. b and c
        // stay within one call of a, and no value may cross between controllers.
        await Task.Delay(2500);

        var a = calls.Count(c => c == "a11");
        Assert.True(a >= 2);
        Assert.InRange(calls.Count(c => c == "b1_1_Tmin"), a - 1, a + 1);
        Assert.InRange(calls.Count(c => c == "c22"), a - 1, a + 1);
        Assert.DoesNotContain(calls, c => c == "a22" || c == "c11");
        // a and b read controller 1, and c reads controller 2. With reads merged per controller,
        // each tick costs about two requests, which gives the bound of 2 × (a + 1).
        Assert.True(tap.Sends <= 2 * (a + 1), $"{tap.Sends} reads for {calls.Count} callbacks");

        await _devices.StopRead("a");
        await Task.Delay(1500);
        var afterA = calls.Count;
        // After a stops, the loop waits up to five more seconds for b to fire, showing that the
        // other subscription on the same controller carries on.
        for (int i = 0; i < 50 && !calls.Skip(afterA).Any(c => c.StartsWith("b")); i++) await Task.Delay(100);
        Assert.DoesNotContain(calls.Skip(afterA), c => c.StartsWith("a"));
        Assert.Contains(calls.Skip(afterA), c => c.StartsWith("b"));
        // null stops every subscription. The first delay lets in-flight callbacks finish, and
        // after that the count must not change.
        await _devices.StopRead(null);
        await Task.Delay(1200);
        var end = calls.Count;
        await Task.Delay(1200);
        Assert.Equal(end, calls.Count);
    }

    [Fact]
    public async Task C8_FourEmptyReadsEndTheLink()
    {
        await Connect();
        Task waiting = null;
        // This handler starts a read while the link is ending, and the task is kept to check that
        // it completes.
        _devices.DisconnectEvent += (_, _) => waiting = _devices.GetValueParams(Dev, new[] { "1_1_Tset" });
        var disconnected = new TaskCompletionSource();
        _devices.DisconnectEvent += (_, _) => disconnected.TrySetResult();
        await _devices.StartRead("s", Dev, new[] { "1_1_Tset" }, 100, (s, v, t) => { });
        // Removing controller 1 leaves the 100-interval reads unanswered, and the empty reads that
        // follow end the link.
        _g.Devices.Remove(1);

        Assert.Same(disconnected.Task, await Task.WhenAny(disconnected.Task, Task.Delay(30000)));
        // A read queued as the link ends is not left waiting on the ended order.
        Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(5000)));
        await Task.Delay(1000);
        // Once the link has ended, the device list is empty and reads fail with this message.
        var e = await Assert.ThrowsAsync<DeviceNotExistExeption>(() => _devices.GetValueParams(Dev, Array.Empty<string>()));
        Assert.Equal("Devicelist is empty", e.Message);
    }

    [Fact]
    public async Task C9_DeviceFunctions()
    {
        await Connect();
        Assert.Equal(new[] { "SyncTime", "ResetToDefault", "ResetAlarms" }, await _devices.GetFuncList(Dev));
        Assert.True((await _devices.ResetAlarms(Dev)).Status);
        Assert.True(_g.Devices[1].Coils[20]);

        // With the archived description, register 111 decides the reset: 1 refuses it with a
        // message, and 0 lets it set coil 21.
        _g.Devices[1].Regs[111] = 1;
        var refused = await _devices.ResetToDefault(Dev);
        Assert.False(refused.Status);
        Assert.Contains("Старт", refused.Message);
        _g.Devices[1].Regs[111] = 0;
        Assert.True((await _devices.ResetToDefault(Dev)).Status);
        Assert.True(_g.Devices[1].Coils[21]);

        Assert.True((await _devices.SyncTime(Dev)).Status);
        // SyncTime takes the current clock, so register 65512 holds the current year mod 100, for
        // example 26 in 2026.
        Assert.Equal(DateTime.Now.Year % 100, _g.Devices[1].Regs[65512]);
    }
}

public class AlarmAndAdapterTests
{
    [Fact]
    public async Task C10_AlarmRegisterSetShowsAsAlarm_ClearedGoes_SecondDeviceRefused()
    {
        // Builds its own data folder and provider, and the scan finds controllers 1 and 3 before
        // alarms start.
        App.Reset();
        App.PutArchive(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R"));
        using var g = StandIn.Start(1, 3);
        using var sp = (ServiceProvider)App.Compose().UseConfiguratorBL();
        var devices = sp.GetRequiredService<IDeviceService>();
        var alarms = sp.GetRequiredService<IAlarmService>();
        await devices.SetPort(new PortModel<NetPortArgs> { args = new() { host = "127.0.0.1", port = g.Port } });
        await devices.GetInfoDevices(1, 3, default);
        var updates = new System.Collections.Concurrent.ConcurrentQueue<Configurator.Infrastructure.Models.Alarms.AlarmEventArgs>();
        alarms.OnUpdateAlarms += (_, e) => updates.Enqueue(e);

        Assert.True(await alarms.StartAlarm("1:" + App.Sys));
        // StartAlarm for controller 3 is refused, while the one for controller 1 was accepted.
        Assert.False(await alarms.StartAlarm("3:ECL-3R-020101_0105"));
        // Register 200 drives the 2_1_Alarm channel. The loop polls for up to four seconds until
        // the alarm service reports it.
        g.Devices[1].Regs[200] = 1;
        for (int i = 0; i < 40 && (await alarms.GetAlarms()).Length == 0; i++) await Task.Delay(100);
        var alarm = (await alarms.GetAlarms()).Single();
        Assert.Equal(("2_1_Alarm", "Flow sensor fault", "1"), (alarm.Id, alarm.Name, alarm.Value));
        Assert.Contains(updates, u => u.Device == "1:" + App.Sys && u.Alarms.Length == 1);

        g.Devices[1].Regs[200] = 0;
        for (int i = 0; i < 40 && (await alarms.GetAlarms()).Length != 0; i++) await Task.Delay(100);
        Assert.Empty(await alarms.GetAlarms());
        // Once the register is cleared the alarm leaves the list. ClearAlarms then succeeds and
        // leaves no current device.
        Assert.True(await alarms.ClearAlarms("1:" + App.Sys));
        Assert.Null(alarms.CurrentDevice());
    }

    [Fact]
    public async Task C12_AdapterWifi_SetThenGet_AdapterDownGivesStoredValues()
    {
        App.Reset();
        // Not in a using block, because the gateway is disposed mid-test to take the adapter
        // offline.
        var g = StandIn.Start(1);
        // Points ElfinPort's adapter address at the gateway.
        Environment.SetEnvironmentVariable(ElfinPort.ADDRESS_ENV, "127.0.0.1:" + g.Port);
        using var sp = App.Compose();
        var adapter = sp.GetRequiredService<IAdapterConfigurator>();

        var first = await adapter.GetWFSettings();
        Assert.Equal((AdapterStatus.Connect, "Adapter", "12345678"), (first.Status, first.Ssid, first.Password));
        var set = await adapter.SetWFSettings(new() { Ssid = "Home", Password = "secret,1" });
        // The comma in the password must reach the gateway intact.
        Assert.Equal(("Home", "secret,1"), (g.Ssid, g.Password));
        Assert.Equal(("Home", "secret,1"), ((await adapter.GetWFSettings()).Ssid, set.Password));

        g.Dispose();
        var offline = await adapter.GetWFSettings();
        // With the adapter unreachable, Get reports NoConnect but returns the values last set. Set
        // then returns those stored values rather than the new ones.
        Assert.Equal((AdapterStatus.NoConnect, "Home", "secret,1"), (offline.Status, offline.Ssid, offline.Password));
        Assert.Equal("Home", (await adapter.SetWFSettings(new() { Ssid = "Other", Password = "x" })).Ssid);
    }

    [Fact]
    public async Task C12_ElfinPort_SendsSerialSettings_ScanThroughAdapter()
    {
        App.Reset();
        App.PutArchive(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R"));
        using var g = StandIn.Start(1);
        Environment.SetEnvironmentVariable(ElfinPort.ADDRESS_ENV, "127.0.0.1:" + g.Port);
        using var sp = (ServiceProvider)App.Compose().UseConfiguratorBL();
        var devices = sp.GetRequiredService<IDeviceService>();

        // Only baudrate and parity are given; the adapter's address comes from the environment
        // variable.
        await devices.SetPort(new PortModel<Configurator.Infrastructure.Models.Port.ElfinPortArgs> { args = new() { baudrate = 19200, parity = "8E1" } });

        // 19200 with 8E1 reaches the adapter as baud, data bits, stop bits, parity, then NFC.
        Assert.Equal("19200,8,1,EVEN,NFC", g.Uart);
        Assert.Equal("1", (await devices.GetInfoDevices(1, 1, default)).Single().IsOnline);
    }
}
