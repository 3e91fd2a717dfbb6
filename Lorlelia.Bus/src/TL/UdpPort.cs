/*
 * A UDP socket connected to one endpoint. Each received datagram is queued byte by byte. Read
 * takes bytes from the queue and polls the socket, for up to 20 ms, only when the queue is empty.
 * Clear drains waiting datagrams and empties the queue.
 */
using System.Net.Sockets;
using Lorlelia.Bus.TL.Exceptions;

namespace Lorlelia.Bus.TL;

/// <summary>
/// Datagrams to and from one endpoint; a datagram's bytes are handed out as the reader asks.
/// </summary>
public class UdpPort : BPort
{
    private readonly SocketArgs _args;
    private Socket _socket;
    private readonly Queue<byte> _received = new();

    public UdpPort(SocketArgs args)
    {
        _args = args;
    }

    public override string Id => $"udp://{_args.Host}:{_args.Port}";

    protected override void OpenLink()
    {
        try
        {
            var socket = new Socket(SocketType.Dgram, ProtocolType.Udp);
            // Connecting fixes the peer, so Send needs no address and the socket accepts datagrams
            // only from that endpoint.
            socket.Connect(_args.Host, _args.Port);
            _socket = socket;
        }
        catch (SocketException e)
        {
            throw new PortIOException($"{Id}: {e.Message}", e);
        }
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
            // At most one datagram is received per Read. For example, a 10-byte datagram read with
            // count 4 gives 4, 4 and then 2 bytes before the socket is polled again.
            if (_received.Count == 0 && _socket.Poll(READ_TIMEOUT_MS * 1000, SelectMode.SelectRead))
                Receive();
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            // A refused datagram means nothing listens at the other end any more.
            throw Lost(e);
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

    public override void Clear()
    {
        if (!IsOpen) return;
        try
        {
            while (_socket.Available > 0) Receive();
        }
        catch (SocketException) { }
        _received.Clear();
    }
}
