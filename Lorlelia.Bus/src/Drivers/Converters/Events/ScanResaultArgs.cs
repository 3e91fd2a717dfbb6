/*
 * Carry the address before each probe, then the device found there, or null, afterwards.
 */
using Lorlelia.Bus.Drivers.Interfaces;

namespace Lorlelia.Bus.Drivers.Converters.Events;

public class ScanResaultArgs: EventArgs
{
    public int Address { get; set; }
    public IDevice Device { get; set; }
}

public class StartScanArgs: EventArgs
{
    public int Adress { get; set; }
}
