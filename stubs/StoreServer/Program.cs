// Stand-in for the driver-file store server (see Server.cs).
// Usage: dotnet run --project stubs/StoreServer -- [--port 8888]
using StoreServer;

var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 8888;
using var server = new Server { Log = Console.WriteLine }.Start(port);
Console.WriteLine($"store server on http://127.0.0.1:{server.Port}/ serving {server.DataDir}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;
