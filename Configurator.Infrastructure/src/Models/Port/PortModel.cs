/*
 * Port settings wrapped in args, with one argument class per SetPort overload: a serial port,
 * ElfinPortArgs, or a network host and port.
 */
namespace Configurator.Infrastructure.Models.Port;

public class PortModel<T>
{
    public T args { get; set; }
}

public class SerialPortArgs
{
    public string port { get; set; }
    public int baudrate { get; set; }
    /// <summary>Data bits, parity letter, stop bits: "8E1".</summary>
    public string parity { get; set; }
}

public class ElfinPortArgs
{
    public int baudrate { get; set; }
    public string parity { get; set; }
}

public class NetPortArgs
{
    public string host { get; set; }
    public int port { get; set; }
}
