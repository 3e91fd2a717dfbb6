// Stand-in for the hardware: ECL-3R heating controllers on an RS485 line behind a Modbus RTU
// gateway (TCP and UDP on one loopback port), and the Wi-Fi RS485 adapter's text commands on the
// TCP link. Not a controller: it keeps register and coil memory per address and answers from it.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DeviceStandIn;

/// <summary>
/// One controller: a Modbus RTU slave with 65536 holding registers, input registers and coils.
/// The identity input registers are preset: 2030.. type text, 2021..2023 application code, 2002 version.
/// </summary>
public class Controller
{
    public byte Address { get; }
    public ushort[] Regs { get; } = new ushort[65536];
    public ushort[] Inputs { get; } = new ushort[65536];
    public bool[] Coils { get; } = new bool[65536];

    public Controller(byte address, ushort[] code = null, ushort version = 0x0105, string type = "ECL-3R")
    {
        Address = address;
        var text = Encoding.ASCII.GetBytes(type.PadRight(16, '\0'));
        for (int i = 0; i < 8; i++) Inputs[2030 + i] = (ushort)(text[2 * i] << 8 | text[2 * i + 1]);
        code ??= new ushort[] { 1, 2, 3 };
        for (int i = 0; i < 3; i++) Inputs[2021 + i] = code[i];
        Inputs[2002] = version;
    }
}

public class Gateway : IDisposable
{
    public Dictionary<byte, Controller> Devices { get; } = new();
    /// <summary>The adapter's serial settings as last sent ("9600,8,1,EVEN,NFC").</summary>
    public string Uart { get; private set; } = "9600,8,1,NONE,NFC";
    public string Ssid { get; set; } = "Adapter";
    public string Password { get; set; } = "12345678";
    public int Port { get; private set; }
    public Action<string> Log { get; set; } = _ => { };

    private TcpListener _tcp;
    private UdpClient _udp;
    private readonly List<TcpClient> _clients = new();
    private readonly CancellationTokenSource _cts = new();

    public Gateway(params Controller[] devices)
    {
        foreach (var d in devices) Devices[d.Address] = d;
    }

    /// <summary>Listens on 127.0.0.1 at the port (0: a free one) for TCP and UDP.</summary>
    public Gateway Start(int port = 0)
    {
        _tcp = new TcpListener(IPAddress.Loopback, port);
        _tcp.Start();
        Port = ((IPEndPoint)_tcp.LocalEndpoint).Port;
        _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
        _ = Task.Run(AcceptLoop);
        _ = Task.Run(UdpLoop);
        return this;
    }

    private async Task AcceptLoop()
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                var client = await _tcp.AcceptTcpClientAsync(_cts.Token);
                lock (_clients) _clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
            catch (Exception) { return; }
        }
    }

    private async Task Serve(TcpClient client)
    {
        var stream = client.GetStream();
        var pending = new List<byte>();
        var buffer = new byte[1024];
        try
        {
            while (true)
            {
                var n = await stream.ReadAsync(buffer, _cts.Token);
                if (n == 0) break;
                pending.AddRange(buffer.Take(n));
                foreach (var reply in Take(pending))
                    await stream.WriteAsync(reply, _cts.Token);
            }
        }
        catch (Exception) { }
        client.Dispose();
    }

    private async Task UdpLoop()
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                var r = await _udp.ReceiveAsync(_cts.Token);
                foreach (var reply in Take(r.Buffer.ToList()))
                    await _udp.SendAsync(reply, reply.Length, r.RemoteEndPoint);
            }
            catch (Exception) { return; }
        }
    }

    /// <summary>
    /// Takes whole requests off the front of the pending bytes: text command lines and Modbus
    /// frames, whose length follows from the function code. Yields the replies.
    /// </summary>
    private IEnumerable<byte[]> Take(List<byte> pending)
    {
        var replies = new List<byte[]>();
        while (pending.Count > 0)
        {
            if (pending.Count >= 3 && pending[0] == 'A' && pending[1] == 'T' && pending[2] == '+')
            {
                var text = Encoding.ASCII.GetString(pending.ToArray());
                var end = text.IndexOf("\r\n");
                if (end < 0) break;
                pending.RemoveRange(0, end + 2);
                replies.Add(Encoding.ASCII.GetBytes(Command(text.Substring(0, end)) + "\r\n"));
                continue;
            }
            if (pending.Count < 8) break;
            var len = pending[1] == 0x10 ? 9 + pending[6] : 8;
            if (pending.Count < len) break;
            var frame = pending.Take(len).ToArray();
            pending.RemoveRange(0, len);
            var reply = Handle(frame);
            if (reply != null) replies.Add(reply);
        }
        return replies;
    }

    private string Command(string line)
    {
        var (cmd, value) = line.Contains('=') ? (line[..line.IndexOf('=')], line[(line.IndexOf('=') + 1)..]) : (line, null);
        Log($"adapter {line}");
        lock (this)
        {
            switch (cmd)
            {
                case "AT+UART" when value != null: Uart = value; return "+ok";
                case "AT+UART": return "+ok=" + Uart;
                case "AT+WSSSID" when value != null: Ssid = value; return "+ok";
                case "AT+WSSSID": return "+ok=" + Ssid;
                case "AT+WSKEY" when value != null: Password = value.Split(',', 3).Last(); return "+ok";
                case "AT+WSKEY": return "+ok=WPA2PSK,AES," + Password;
                default: return "+ERR=-2";
            }
        }
    }

    /// <summary>
    /// Answers one RTU frame: silent for a bad CRC or an address with no controller, an exception
    /// reply for an unknown function (01), an address range past the end (02) or a bad count (03).
    /// </summary>
    public byte[] Handle(byte[] frame)
    {
        if (frame.Length < 4 || Crc(frame, frame.Length - 2) != (frame[^2] | frame[^1] << 8)) return null;
        lock (this)
        {
            // An address with no controller, including the broadcast address 0, gets no reply and
            // no write in this stub, whereas a Modbus slave carries out a write sent to address 0
            // without replying.
            if (!Devices.TryGetValue(frame[0], out var dev)) return null;
            var func = frame[1];
            int start = frame[2] << 8 | frame[3];
            int count = frame[4] << 8 | frame[5];
            var body = new List<byte> { frame[0], func };
            switch (func)
            {
                case 1:
                    if (count < 1 || count > 2000) return Error(frame, 3);
                    if (start + count > 65536) return Error(frame, 2);
                    var bits = new byte[(count + 7) / 8];
                    for (int i = 0; i < count; i++)
                        if (dev.Coils[start + i]) bits[i / 8] |= (byte)(1 << (i % 8));
                    body.Add((byte)bits.Length);
                    body.AddRange(bits);
                    break;
                case 3:
                case 4:
                    if (count < 1 || count > 125) return Error(frame, 3);
                    if (start + count > 65536) return Error(frame, 2);
                    body.Add((byte)(count * 2));
                    var regs = func == 3 ? dev.Regs : dev.Inputs;
                    for (int i = 0; i < count; i++)
                        body.AddRange(new[] { (byte)(regs[start + i] >> 8), (byte)regs[start + i] });
                    break;
                case 5:
                    if (count != 0xFF00 && count != 0) return Error(frame, 3);
                    dev.Coils[start] = count == 0xFF00;
                    Log($"device {dev.Address} coil {start} = {dev.Coils[start]}");
                    body.AddRange(frame.Skip(2).Take(4));
                    break;
                case 6:
                    dev.Regs[start] = (ushort)count;
                    Log($"device {dev.Address} reg {start} = {count}");
                    body.AddRange(frame.Skip(2).Take(4));
                    break;
                case 0x10:
                    if (count < 1 || count > 123 || frame[6] != count * 2) return Error(frame, 3);
                    if (start + count > 65536) return Error(frame, 2);
                    for (int i = 0; i < count; i++)
                        dev.Regs[start + i] = (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]);
                    Log($"device {dev.Address} regs {start}..{start + count - 1} = {string.Join(" ", dev.Regs.Skip(start).Take(count))}");
                    body.AddRange(frame.Skip(2).Take(4));
                    break;
                default:
                    return Error(frame, 1);
            }
            return WithCrc(body);
        }
    }

    private static byte[] Error(byte[] frame, byte code) => WithCrc(new List<byte> { frame[0], (byte)(frame[1] | 0x80), code });

    private static byte[] WithCrc(List<byte> body)
    {
        var crc = Crc(body.ToArray(), body.Count);
        body.Add((byte)crc);
        body.Add((byte)(crc >> 8));
        return body.ToArray();
    }

    /// <summary>Modbus CRC-16 (polynomial 0xA001 reflected, start 0xFFFF), sent low byte first.</summary>
    public static int Crc(byte[] bytes, int len)
    {
        int crc = 0xFFFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= bytes[i];
            for (int b = 0; b < 8; b++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
        }
        return crc;
    }

    public void Dispose()
    {
        _cts.Cancel();
        _tcp?.Stop();
        _udp?.Dispose();
        lock (_clients) _clients.ForEach(c => c.Dispose());
    }
}
