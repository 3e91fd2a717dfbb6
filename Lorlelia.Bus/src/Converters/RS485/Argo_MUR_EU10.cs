/*
 * Sets up an RS485 converter reached over TCP, using a fixed socket endpoint by default.
 */
using Lorlelia.Bus.Drivers.Converters.RS485;
using Lorlelia.Bus.TL;

namespace Lorlelia.Bus.Converters.RS485;

public class Argo_MUR_EU10 :BRS485Converter
{
    public Argo_MUR_EU10():base()
    {
        Port = new TcpPort(new SocketArgs()
        {
            Host = "192.168.1.199",
            Port = 5000
        });
    }

    public Argo_MUR_EU10(string conectionString) : base()
    {
        // If the string also holds a PortType, prepending this one yields a duplicate key, and
        // ParseConnectionString's ToDictionary throws.
        Port = GetPort("PortType=TCP;"+conectionString);
    }
    public Argo_MUR_EU10(IDictionary<string, string> variables) : base()
    {
        variables["PortType"] = "TCP";
        Port = GetPort(variables);
    }
}
