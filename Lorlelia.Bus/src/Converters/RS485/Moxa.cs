/*
 * Builds an RS485 converter on a TCP port, using a fixed socket endpoint unless connection
 * settings are given.
 */
using Lorlelia.Bus.Drivers.Converters.RS485;
using Lorlelia.Bus.TL;

namespace Lorlelia.Bus.Converters.RS485;

public class Moxa : BRS485Converter
{
    public Moxa()
    {
        Port = new TcpPort(new SocketArgs()
        {
            Host = "192.168.1.199",
            Port = 5000
        });
    }

    public Moxa(string conectionString) : base()
    {
        Port = GetPort("PortType=TCP;"+conectionString);
    }
    public Moxa(IDictionary<string, string> variables) : base()
    {
        // This writes into the caller's dictionary and replaces any PortType it held.
        variables["PortType"] = "TCP";
        Port = GetPort(variables);
    }
}
