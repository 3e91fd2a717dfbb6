/*
 * A TCP link to one host and port. Opening connects within 3 s. A read waits up to 20 ms for data
 * and returns 0 if none arrives. A peer that has closed the link also gives 0 and closes the port.
 * Socket errors during a send or read go through Lost, so the port closes and a PortIOException is
 * thrown.
 */
using System.Net.Sockets;
using Lorlelia.Bus.TL.Exceptions;

namespace Lorlelia.Bus.TL;

public class TcpPort : BPort
{
    private const int CONNECT_TIMEOUT_MS = 3000;

    protected SocketArgs _args;
    private Socket _socket;

    public TcpPort(SocketArgs args)
    {
        _args = args;
    }

    public override string Id => $"tcp://{_args.Host}:{_args.Port}";

    protected override void OpenLink()
    {
        // NoDelay sends each short frame at once instead of holding it back to merge with later
        // data.
        var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
        try
        {
            if (!socket.ConnectAsync(_args.Host, _args.Port).Wait(CONNECT_TIMEOUT_MS))
                throw new PortIOException($"{Id}: connect timeout");
        }
        catch (AggregateException e)
        {
            socket.Dispose();
            // Wait wraps connect failures in an AggregateException, and its inner exception
            // carries the socket's message.
            throw new PortIOException($"{Id}: {e.InnerException?.Message}", e);
        }
        _socket = socket;
    }

    protected override void CloseLink() => _socket?.Dispose();

    public override void Send(byte[] bytes)
    {
        CheckOpen();
        try
        {
            _socket.Send(bytes);
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            throw Lost(e);
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        CheckOpen();
        try
        {
            if (_socket.Available == 0)
            {
                // Poll takes microseconds, so 20 ms becomes 20000.
                if (!_socket.Poll(READ_TIMEOUT_MS * 1000, SelectMode.SelectRead)) return 0;
                // Readable with nothing to read: the other side has closed the link.
                if (_socket.Available == 0)
                {
                    Close();
                    return 0;
                }
            }
            // Asking for no more than Available bytes keeps Receive from blocking.
            return _socket.Receive(buffer, offset, Math.Min(count, _socket.Available), SocketFlags.None);
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            throw Lost(e);
        }
    }

    public override void Clear()
    {
        if (!IsOpen) return;
        var scratch = new byte[256];
        // Drops any bytes already received so the next reply is read from its start.
        while (_socket.Available > 0)
            _socket.Receive(scratch, Math.Min(scratch.Length, _socket.Available), SocketFlags.None);
    }
}
