using Lorlelia.Bus.TL.Exceptions;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.TL;

/// <summary>
/// What the ports share: the open state, Closed raised once, and a lost link turned into a closed
/// port and a PortIOException.
/// </summary>
public abstract class BPort : IPort
{
    protected const int READ_TIMEOUT_MS = 20;

    private int _open;
    private ILoggerFactory _loggerFactory;
    protected ILogger _logger;

    public abstract string Id { get; }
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
        OpenLink();
        _open = 1;
        _logger?.LogDebug($"{Id} open");
    }

    /// <summary>Opens the link or throws PortIOException.</summary>
    protected abstract void OpenLink();
    protected abstract void CloseLink();
    public abstract void Send(byte[] bytes);
    public abstract int Read(byte[] buffer, int offset, int count);
    public abstract void Clear();

    public void CheckOpen()
    {
        if (!IsOpen) throw new PortIOException($"{Id} is not open");
    }

    public void Close()
    {
        if (Interlocked.Exchange(ref _open, 0) == 0) return;
        CloseLink();
        _logger?.LogDebug($"{Id} closed");
        Closed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The link failed: the port closes, and the error to throw is returned.</summary>
    protected PortIOException Lost(Exception e)
    {
        Close();
        return new PortIOException($"{Id}: {e.Message}", e);
    }

    public void Dispose() => Close();
}
