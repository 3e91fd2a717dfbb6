using Lorlelia.Bus.Protocol.Models;
using Lorlelia.Bus.TL;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.Protocol;

/// <summary>
/// A request and reply exchange over a port.
/// </summary>
public interface IProtocol
{
    string Name { get; }
    ILoggerFactory LoggerFactory { get; set; }
    Response Execute(IPort port, Request request, int timeout_ms);
}
