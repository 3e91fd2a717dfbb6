using Lorlelia.Bus.Drivers.Converters.Events;
using Lorlelia.Bus.TL;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.Drivers.Interfaces;

/// <summary>
/// A bus converter (gateway) with its port: opens the link and discovers devices behind it.
/// </summary>
public interface IConverter : IDisposable
{
    ILoggerFactory LoggerFactory { get; set; }
    IConverter SetLogerFactory(ILoggerFactory loggerFactory);
    IPort Port { get; set; }
    bool Initialize();
    IEnumerable<IDevice> Discovery(int start = 1, int count = 248, CancellationToken? token = null);
    event EventHandler<StartScanArgs> StartScanEvent;
    event EventHandler<ScanResaultArgs> ScanResaultEvent;
}
