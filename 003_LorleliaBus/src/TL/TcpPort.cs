using System.Net.Sockets;
using Lorlelia.Bus.TL.Exceptions;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.TL;

public class TcpPort : IPort
{
    protected const int READ_TIMEOUT_MS = 20;
    private const int CONNECT_TIMEOUT_MS = 3000;

    protected SocketArgs _args;
    private Socket _socket;
    private int _open;
    private ILoggerFactory _loggerFactory;
    protected ILogger _logger;

    public TcpPort(SocketArgs args)
    {
        _args = args;
    }

    public virtual string Id => $"tcp://{_args.Host}:{_args.Port}";
    public bool IsOpen => _open == 1;

    public ILoggerFactory LoggerFactory
    {
        get => _loggerFactory;
        set => _logger = (_loggerFactory = value)?.CreateLogger(GetType());
    }

    public event EventHandler Closed;

    public virtual void Open()
    {
        if (IsOpen) return;
        var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
        try
        {
            if (!socket.ConnectAsync(_args.Host, _args.Port).Wait(CONNECT_TIMEOUT_MS))
                throw new PortIOException($"{Id}: connect timeout");
        }
        catch (AggregateException e)
        {
            socket.Dispose();
            throw new PortIOException($"{Id}: {e.InnerException?.Message}", e);
        }
        _socket = socket;
        _open = 1;
        _logger?.LogDebug($"{Id} open");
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
            if (_socket.Available == 0)
            {
                if (!_socket.Poll(READ_TIMEOUT_MS * 1000, SelectMode.SelectRead)) return 0;
                // Readable with nothing to read: the other side has closed the link.
                if (_socket.Available == 0)
                {
                    Close();
                    return 0;
                }
            }
            return _socket.Receive(buffer, offset, Math.Min(count, _socket.Available), SocketFlags.None);
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            Close();
            throw new PortIOException($"{Id}: {e.Message}", e);
        }
    }

    public void Clear()
    {
        if (!IsOpen) return;
        var scratch = new byte[256];
        while (_socket.Available > 0)
            _socket.Receive(scratch, Math.Min(scratch.Length, _socket.Available), SocketFlags.None);
    }

    public void CheckOpen()
    {
        if (!IsOpen) throw new PortIOException($"{Id} is not open");
    }

    public void Close()
    {
        if (Interlocked.Exchange(ref _open, 0) == 0) return;
        _socket?.Dispose();
        _logger?.LogDebug($"{Id} closed");
        Closed?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose() => Close();
}
