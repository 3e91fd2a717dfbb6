/*
 * Builds the service container, then runs either the init path or the command loop. The loop
 * splits each input line on spaces, sends the first word through Execute to one service call, and
 * prints the result as JSON. Events from the device and alarm services are printed as they arrive,
 * between replies. A failing command prints only its message, and the loop goes on.
 */
using Configurator;
using Configurator.BL;
using Configurator.Infrastructure.Enums;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models;
using Configurator.Infrastructure.Models.AdapterConfigurator;
using Configurator.Infrastructure.Models.Port;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Text.Json.Serialization;

// The start of the configurator, as its host app would compose it: `init <line>` sets up the keys
// and the archives and exits; otherwise one typed command per line, each calling one service member
// and printing its result as JSON, until `exit`.
var services = new ServiceCollection()
    .AddLogging(b => b.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace).SetMinimumLevel(LogLevel.Warning))
    .AddHttpClient()
    .AddSingleton<ISecureSettings, SecureSettings>()
    .AddConfiguratorBL()
    .BuildServiceProvider();

// The delay never completes, so the init path never reaches the command loop below.
if (args.Length > 0 && args[0] == "init")
{
    // A missing line argument is passed on as null.
    services.UseInitBL(args.Length > 1 ? args[1] : null);
    await Task.Delay(Timeout.Infinite);
}

services.UseConfiguratorBL();
var devices = services.GetRequiredService<IDeviceService>();
var alarms = services.GetRequiredService<IAlarmService>();
var secure = services.GetRequiredService<ISecureService>();
// Enums print as names; a combined StoreUpdateStatus of 3 prints as "PartialSuccess, NotFound",
// and 0 as "Success". Non-ASCII text is written unescaped.
var json = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() }, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
void Print(object o) => Console.WriteLine(JsonSerializer.Serialize(o, json));

devices.ScanEvent += (_, e) => Print(new { ScanEvent = e });
devices.DisconnectEvent += (_, _) => Console.WriteLine("DisconnectEvent");
alarms.OnUpdateAlarms += (_, e) => Print(new { OnUpdateAlarms = e });

// The commands are read on the main thread and each waited for there, so that reading the input
// holds no thread of the pool that the scheduler and the bus work on.
string line;
// End of input, where ReadLine gives null, also ends the loop, as does exit with spaces around it.
while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
{
    // Runs of spaces count as one separator, and a blank line gives no words and is skipped.
    var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (a.Length == 0) continue;
    try
    {
        // Blocks until the command completes, so commands run one at a time in input order.
        Print(Execute(a).GetAwaiter().GetResult());
    }
    catch (Exception e)
    {
        // GetResult rethrows the task's own exception; unwrapping covers an AggregateException
        // thrown directly.
        Console.WriteLine((e is AggregateException ? e.InnerException : e).Message);
    }
}

async Task<object> Execute(string[] a)
{
    // For example, a bare read throws "read: missing argument 1".
    string Arg(int i) => i < a.Length ? a[i] : throw new ArgumentException($"{a[0]}: missing argument {i}");
    // Every word from index i on, possibly none.
    string[] Rest(int i) => a.Skip(i).ToArray();
    // Argument positions follow each case: sub takes name, device, interval, then pids, so Rest(4)
    // starts after the interval. unsub without a name, store download without a device system, and
    // store delete without one pass null. systems without a word uses default, which is All, and
    // wifi with only an SSID fails on the missing password. Parse errors reach the loop's catch.
    return a[0] switch
    {
        "ports" => await devices.GetPortOptions(),
        "port" => await Done(Arg(1) switch
        {
            "serial" => devices.SetPort(new PortModel<SerialPortArgs> { args = new() { port = Arg(2), baudrate = int.Parse(Arg(3)), parity = Arg(4) } }),
            "elfin" => devices.SetPort(new PortModel<ElfinPortArgs> { args = new() { baudrate = int.Parse(Arg(2)), parity = Arg(3) } }),
            "net" => devices.SetPort(new PortModel<NetPortArgs> { args = new() { host = Arg(2), port = int.Parse(Arg(3)) } }),
            _ => throw new ArgumentException($"port {a[1]}: use serial, elfin or net")
        }),
        "scan" => await devices.GetInfoDevices(int.Parse(Arg(1)), int.Parse(Arg(2)), CancellationToken.None),
        "device" => devices.GetDeviceById(Arg(1)),
        "systems" => await devices.GetDeviceSystemInfo(a.Length > 1 ? Enum.Parse<EnumStatus>(a[1], true) : default),
        "meta" => await devices.GetMetaParams(Arg(1)),
        "read" => await devices.GetValueParams(Arg(1), Rest(2)),
        "write" => await devices.SetParamValue(Arg(1), new ValueParam { Id = Arg(2), Value = Arg(3) }),
        "sub" => await Done(devices.StartRead(Arg(1), Arg(2), Rest(4), int.Parse(Arg(3)),
            (name, values, time) => Print(new { sub = name, time, values }))),
        "unsub" => await Done(devices.StopRead(a.Length > 1 ? a[1] : null)),
        "funcs" => await devices.GetFuncList(Arg(1)),
        "resetalarms" => await devices.ResetAlarms(Arg(1)),
        "resetdefault" => await devices.ResetToDefault(Arg(1)),
        "synctime" => await devices.SyncTime(Arg(1)),
        "alarm" => Arg(1) switch
        {
            "start" => await alarms.StartAlarm(Arg(2)),
            "stop" => await alarms.StopAlarm(Arg(2)),
            "clear" => await alarms.ClearAlarms(Arg(2)),
            _ => throw new ArgumentException($"alarm {a[1]}: use start, stop or clear")
        },
        "alarms" => new { device = alarms.CurrentDevice(), alarms = await alarms.GetAlarms() },
        "store" => Arg(1) switch
        {
            "status" => await secure.CheckStorageStatusAsync(),
            "list" => await secure.GetArchiveDataAsync(Arg(2)),
            "update" => await secure.GetActualStoreList(Arg(2), Arg(3)),
            "download" => await secure.DownloadArchiveAsync(Arg(2), a.Length > 3 ? a[3] : null),
            "delete" => await secure.DeleteArchives(a.Length > 2 ? a[2] : null),
            _ => throw new ArgumentException($"store {a[1]}: use status, list, update, download or delete")
        },
        "wifi" => a.Length > 1
            ? await services.GetRequiredService<IAdapterConfigurator>().SetWFSettings(new WFConnectSettings { Ssid = Arg(1), Password = Arg(2) })
            : await services.GetRequiredService<IAdapterConfigurator>().GetWFSettings(),
        "master" => await services.GetRequiredService<IMasterService>().GetMaster(Arg(1)),
        "io" => await services.GetRequiredService<IIOService>().GetIOs(Arg(1)),
        _ => throw new ArgumentException($"unknown command: {a[0]}")
    };
}

// Turns a Task with no result into true so that every command prints a value; a faulted task
// rethrows here.
static async Task<object> Done(Task task)
{
    await task;
    return true;
}
