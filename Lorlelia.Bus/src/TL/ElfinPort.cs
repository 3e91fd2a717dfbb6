using System.Text;
using Lorlelia.Bus.Models.Settings;
using Lorlelia.Bus.TL.Exceptions;

namespace Lorlelia.Bus.TL;

/// <summary>
/// The Wi-Fi RS485 adapter's port: a TCP link to the adapter, which passes Modbus frames to its
/// serial side. Text commands ("AT+...", answered "+ok[=value]") set its serial line and read or
/// write its Wi-Fi SSID and password. The adapter's address is ELFIN_ADDRESS (host:port) when that
/// environment setting is given, else its factory default.
/// </summary>
public class ElfinPort : TcpPort
{
    public const string ADDRESS_ENV = "ELFIN_ADDRESS";
    private const string DEFAULT_ADDRESS = "10.10.100.254:8899";
    private const int COMMAND_TIMEOUT_MS = 1000;

    private readonly ElfinPortArgs _serial;

    public ElfinPort() : this(null) { }

    public ElfinPort(ElfinPortArgs args) : base(GetAddress())
    {
        _serial = args;
    }

    public override string Id => $"elfin://{_args.Host}:{_args.Port}";

    private static SocketArgs GetAddress()
    {
        var address = Environment.GetEnvironmentVariable(ADDRESS_ENV);
        if (string.IsNullOrWhiteSpace(address)) address = DEFAULT_ADDRESS;
        var i = address.LastIndexOf(':');
        return new SocketArgs { Host = address.Substring(0, i), Port = int.Parse(address.Substring(i + 1)) };
    }

    /// <summary>
    /// Opens the link and sends the serial settings to the adapter.
    /// </summary>
    public override void Open()
    {
        base.Open();
        if (_serial == null) return;
        try
        {
            Command($"AT+UART={_serial.BaudRate},{_serial.DataBits},{(int)_serial.StopBits},{_serial.Parity.ToString().ToUpper()},NFC");
        }
        catch
        {
            Close();
            throw;
        }
    }

    public Task<ElfinWFSettings> GetWFSettings() => Task.Run(() => OnLink(() => new ElfinWFSettings
    {
        Ssid = Command("AT+WSSSID"),
        Pass = Command("AT+WSKEY").Split(',', 3).Last()
    }));

    public Task SetWFSettings(ElfinWFSettings settings) => Task.Run(() => OnLink(() =>
    {
        Command($"AT+WSSSID={settings.Ssid}");
        Command($"AT+WSKEY=WPA2PSK,AES,{settings.Pass}");
        return settings;
    }));

    private T OnLink<T>(Func<T> func)
    {
        base.Open();
        try
        {
            return func();
        }
        finally
        {
            Close();
        }
    }

    /// <summary>
    /// Sends one command line and returns the value of its "+ok" reply.
    /// </summary>
    private string Command(string command)
    {
        Clear();
        Send(Encoding.ASCII.GetBytes(command + "\r\n"));
        var reply = new StringBuilder();
        var buffer = new byte[256];
        var waited = 0;
        while (!reply.ToString().Contains("\r\n"))
        {
            if (waited > COMMAND_TIMEOUT_MS) throw new PortIOException($"{Id}: no reply to {command}");
            var n = Read(buffer, 0, buffer.Length);
            if (n == 0) waited += READ_TIMEOUT_MS;
            reply.Append(Encoding.ASCII.GetString(buffer, 0, n));
            CheckOpen();
        }
        var line = reply.ToString().Split("\r\n")[0];
        if (!line.StartsWith("+ok")) throw new PortIOException($"{Id}: {command} answered {line}");
        return line.Length > 3 ? line.Substring(4) : "";
    }
}
