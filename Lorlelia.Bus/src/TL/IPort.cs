using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.TL;

/// <summary>
/// A byte link to the bus. Read returns what has arrived, waiting no longer than a short read
/// timeout, so the protocol keeps its own timeout. Closed is raised once when an open port closes
/// or its link is lost.
/// </summary>
public interface IPort : IDisposable
{
    string Id { get; }
    bool IsOpen { get; }
    ILoggerFactory LoggerFactory { get; set; }
    event EventHandler Closed;
    void Open();
    void Close();
    void Send(byte[] bytes);
    int Read(byte[] buffer, int offset, int count);
    void Clear();
    void CheckOpen();
}

public class SocketArgs
{
    public string Host { get; set; }
    public int Port { get; set; }
}

public class SerialArgs
{
    public string PortName { get; set; }
    public int BaudRate { get; set; }
    public Models.Enum.Parity Parity { get; set; }
    public int DataBits { get; set; }
    public Models.Enum.StopBits StopBits { get; set; }
}

/// <summary>
/// The serial settings the Wi-Fi adapter uses on its RS485 side.
/// </summary>
public class ElfinPortArgs
{
    public int BaudRate { get; set; }
    public Models.Enum.Parity Parity { get; set; }
    public int DataBits { get; set; }
    public Models.Enum.StopBits StopBits { get; set; }
}
