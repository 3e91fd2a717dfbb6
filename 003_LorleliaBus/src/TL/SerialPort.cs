using Lorlelia.Bus.TL.Exceptions;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.TL;

/// <summary>
/// A local serial line (an RS485 adapter) through System.IO.Ports.
/// </summary>
public class SerialPort : IPort
{
    private const int READ_TIMEOUT_MS = 20;

    private readonly SerialArgs _args;
    private System.IO.Ports.SerialPort _port;
    private int _open;
    private ILoggerFactory _loggerFactory;
    private ILogger _logger;

    public SerialPort(SerialArgs args)
    {
        _args = args;
    }

    public string Id => _args.PortName;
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
            port.Dispose();
            throw new PortIOException($"{Id}: {e.Message}", e);
        }
        _port = port;
        _open = 1;
    }

    public void Send(byte[] bytes)
    {
        CheckOpen();
        try
        {
            _port.Write(bytes, 0, bytes.Length);
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or System.TimeoutException)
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
            return _port.Read(buffer, offset, count);
        }
        catch (System.TimeoutException)
        {
            return 0;
        }
        catch (Exception e) when (e is IOException or InvalidOperationException)
        {
            Close();
            throw new PortIOException($"{Id}: {e.Message}", e);
        }
    }

    public void Clear()
    {
        if (IsOpen) _port.DiscardInBuffer();
    }

    public void CheckOpen()
    {
        if (!IsOpen) throw new PortIOException($"{Id} is not open");
    }

    public void Close()
    {
        if (Interlocked.Exchange(ref _open, 0) == 0) return;
        try { _port?.Dispose(); } catch (IOException) { }
        Closed?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose() => Close();
}
