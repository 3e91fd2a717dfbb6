using System.Net.Sockets;
using Lorlelia.Bus.TL.Exceptions;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.TL;

/// <summary>
/// Datagrams to and from one endpoint; a datagram's bytes are handed out as the reader asks.
/// </summary>
public class UdpPort : IPort
{
    private const int READ_TIMEOUT_MS = 20;

    private readonly SocketArgs _args;
    private Socket _socket;
    private int _open;
    private readonly Queue<byte> _received = new();
    private ILoggerFactory _loggerFactory;
    private ILogger _logger;

    public UdpPort(SocketArgs args)
    {
        _args = args;
    }

    public string Id => $"udp://{_args.Host}:{_args.Port}";
    public bool IsOpen => _open == 1;

    public ILoggerFactory LoggerFactory
    {
        get => _loggerFactory;
        set => _logger = (_loggerFactory = value)?.CreateLogger(GetType());
    }

    public event EventHandler Closed;

    public void Open()
    {
        if (IsOpen) return;
        try
        {
            var socket = new Socket(SocketType.Dgram, ProtocolType.Udp);
            socket.Connect(_args.Host, _args.Port);
            _socket = socket;
        }
        catch (SocketException e)
        {
            throw new PortIOException($"{Id}: {e.Message}", e);
        }
        _open = 1;
    }

    public void Send(byte[] bytes)
    {
        CheckOpen();
        try
        {
            _socket.Send(bytes);
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            Close();
            throw new PortIOException($"{Id}: {e.Message}", e);
        }
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        CheckOpen();
        try
        {
            if (_received.Count == 0 && _socket.Poll(READ_TIMEOUT_MS * 1000, SelectMode.SelectRead))
                Receive();
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            // A refused datagram means nothing listens at the other end any more.
            Close();
            throw new PortIOException($"{Id}: {e.Message}", e);
        }
        var n = Math.Min(count, _received.Count);
        for (int i = 0; i < n; i++) buffer[offset + i] = _received.Dequeue();
        return n;
    }

    private void Receive()
    {
        var datagram = new byte[2048];
        var n = _socket.Receive(datagram);
        for (int i = 0; i < n; i++) _received.Enqueue(datagram[i]);
    }

    public void Clear()
    {
        if (!IsOpen) return;
        try
        {
            while (_socket.Available > 0) Receive();
        }
        catch (SocketException) { }
        _received.Clear();
    }

    public void CheckOpen()
    {
        if (!IsOpen) throw new PortIOException($"{Id} is not open");
    }

    public void Close()
    {
        if (Interlocked.Exchange(ref _open, 0) == 0) return;
        _socket?.Dispose();
        Closed?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose() => Close();
}
