/*
 * A serial line opened through System.IO.Ports. A new port object is built from the settings on
 * each open. A read that times out returns 0 bytes. An I/O or state error during a send or read
 * goes through Lost, which closes the port and throws PortIOException.
 */
using Lorlelia.Bus.TL.Exceptions;

namespace Lorlelia.Bus.TL;

/// <summary>
/// A local serial line (an RS485 adapter) through System.IO.Ports.
/// </summary>
public class SerialPort : BPort
{
    private readonly SerialArgs _args;
    private System.IO.Ports.SerialPort _port;

    public SerialPort(SerialArgs args)
    {
        _args = args;
    }

    public override string Id => _args.PortName;

    protected override void OpenLink()
    {
        // The enums are cast by value to the System.IO.Ports enums, so their member order must
        // match.
        var port = new System.IO.Ports.SerialPort(_args.PortName, _args.BaudRate,
            (System.IO.Ports.Parity)_args.Parity, _args.DataBits, (System.IO.Ports.StopBits)_args.StopBits)
        {
            ReadTimeout = READ_TIMEOUT_MS,
            WriteTimeout = 1000
        };
        try
        {
            port.Open();
        }
        catch (Exception e)
        {
            // The failed port is released before the error is raised, and _port is not replaced.
            port.Dispose();
            throw new PortIOException($"{Id}: {e.Message}", e);
        }
        _port = port;
    }

    protected override void CloseLink()
    {
        // An IOException while disposing a broken line is ignored, so Close still completes and
        // raises Closed.
        try { _port?.Dispose(); } catch (IOException) { }
    }

    public override void Send(byte[] bytes)
    {
        CheckOpen();
        try
        {
            _port.Write(bytes, 0, bytes.Length);
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or System.TimeoutException)
        {
            throw Lost(e);
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        CheckOpen();
        try
        {
            return _port.Read(buffer, offset, count);
        }
        catch (System.TimeoutException)
        {
            return 0;
        }
        catch (Exception e) when (e is IOException or InvalidOperationException)
        {
            throw Lost(e);
        }
    }

    public override void Clear()
    {
        // On a closed port this does nothing instead of throwing.
        if (IsOpen) _port.DiscardInBuffer();
    }
}
