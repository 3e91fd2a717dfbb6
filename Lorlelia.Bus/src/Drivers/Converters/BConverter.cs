/*
 * Base for bus converters that each own one port. It passes logging to the port and to the global
 * BusFactory, opens the port in Initialize, and builds ports from key=value connection settings.
 * Port must be set by a derived constructor or by the caller before Initialize runs.
 */
using Microsoft.Extensions.Logging;

using Lorlelia.Bus.Drivers.Exceptions;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Models.Enum;
using Lorlelia.Bus.TL;

namespace Lorlelia.Bus.Drivers.Converters;

public abstract class BConverter : IConverter
{
    protected ILogger _logger;
    protected ILoggerFactory _loggerFactory;
    public ILoggerFactory LoggerFactory
    {
        get { return _loggerFactory; }
        // This also replaces BusFactory.Singleton's factory, so the converter that sets it last
        // decides it for every user of that singleton; null clears the logger.
        set {
            _loggerFactory = value; 
            _logger = _loggerFactory?.CreateLogger(GetType());
            BusFactory.Singleton.LoggerFactory = _loggerFactory;
        }
    }
    public IConverter SetLogerFactory(ILoggerFactory loggerFactory)
    {
        LoggerFactory = loggerFactory;
        return this;
    }


    public virtual IPort Port { get; set; }
    public virtual void Dispose()
    {
        Port?.Dispose();
    }

    /// <summary>
    /// Throws DriverException when Port is null, passes the logger factory on only if one was set,
    /// and reports success through Port.IsOpen after Open.
    /// </summary>
    public virtual bool Initialize()
    {
        if (Port == null) { throw new DriverException(); }
        if (_loggerFactory != null) { Port.LoggerFactory = _loggerFactory; }
        Port.Open();
        return Port.IsOpen;
    }

    public abstract IEnumerable<IDevice> Discovery(int start = 1, int count = 248, CancellationToken? token = null);

    public virtual event EventHandler<Events.StartScanArgs> StartScanEvent;
    public virtual event EventHandler<Events.ScanResaultArgs> ScanResaultEvent;


    static char[] PairSeparators = new char[] { ';' };
    static char[] KeySeparators = new char[] { '=' };


    protected static IPort GetPort(string conectionString)
    {
        return GetPort(ParseConnectionString(conectionString));
    }

    /// <summary>
    /// "Host=a;Port=5000;Echo" gives Host=a, Port=5000 and Echo=true. A value may itself contain
    /// '=', keys are case-sensitive, and a repeated key makes ToDictionary throw.
    /// </summary>
    protected static IDictionary<string, string> ParseConnectionString(string conectionString)
    {
        return conectionString.Split(PairSeparators, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Split(KeySeparators, 2, StringSplitOptions.RemoveEmptyEntries))
            .Select(s => new { key = s[0], val = s.Length == 2 ? s[1] : "true" })
            .ToDictionary(o => o.key, o => o.val);
    }

    protected static IPort GetPort(IDictionary<string, string> variables)
    {
        if (!variables.ContainsKey("PortType"))
        {
            throw new Exception("Config parametr 'PortType' not found");
        }
        // PortType is matched case-insensitively. A missing Host, Port or ComPortName key throws
        // KeyNotFoundException, and a non-numeric Port makes int.Parse throw.
        switch (variables["PortType"].ToLower())
        {
            case "tcp":
                return new TcpPort(new SocketArgs()
                {
                    Host = variables["Host"],
                    Port = int.Parse(variables["Port"])
                });
            case "udp":
                return new UdpPort(new SocketArgs()
                {
                    Host = variables["Host"],
                    Port = int.Parse(variables["Port"])
                });
            case "serial":
                // Apart from the port name, serial settings are fixed at 9600 baud, 8 data bits,
                // no parity and one stop bit.
                return new SerialPort(new SerialArgs()
                {
                    PortName = variables["ComPortName"],
                    BaudRate = 9600,
                    Parity = Parity.None,
                    DataBits = 8,
                    StopBits = StopBits.One
                });
            default:
                throw new Exception("Config parametr 'PortType' has unknown value; Please use one of this: 'serial','tcp','udp'");
        }
    }
}
