// Stand-in for ECL-3R controllers behind an RS485 gateway and the Wi-Fi adapter (see Gateway.cs).
// Usage: dotnet run --project stubs/DeviceStandIn -- [--port 5020] [--device 1] [--device 3=2.1.1]
//   --device ADDR[=C1.C2.C3]  a controller at ADDR with application code C1.C2.C3 (default 1.2.3)
using DeviceStandIn;

var port = 5020;
var devices = new List<Controller>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--device")
    {
        var spec = args[i + 1].Split('=');
        var code = spec.Length > 1 ? spec[1].Split('.').Select(ushort.Parse).ToArray() : null;
        devices.Add(new Controller(byte.Parse(spec[0]), code));
    }
}
if (devices.Count == 0) devices.Add(new Controller(1));

using var gateway = new Gateway(devices.ToArray()) { Log = Console.WriteLine }.Start(port);
Console.WriteLine($"listening on 127.0.0.1:{gateway.Port} (tcp, udp); controllers at {string.Join(", ", devices.Select(d => d.Address))}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;
