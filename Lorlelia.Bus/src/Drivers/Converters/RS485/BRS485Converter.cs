/*
 * Scans Modbus addresses for device types loaded once in the constructor, raising an event before
 * and after each address.
 */
using Lorlelia.Bus.Drivers.Converters.Events;
using Lorlelia.Bus.Drivers.Devices;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.TL;

namespace Lorlelia.Bus.Drivers.Converters.RS485;

public class BRS485Converter : BConverter
{
    readonly IDeviceType[] DevTypes;
    private const int MODBUS_MAX_ADRESS = 248;

    public BRS485Converter() : base()
    {
        DevTypes = ModBusXMLFactory.XMLDiscovery.ToArray();
    }


    /// <summary>
    /// The scan is lazy, so nothing is probed until the result is enumerated, and each enumeration
    /// probes again. Addresses are cast to byte, so 256 wraps to 0, and after cancellation the
    /// remaining addresses are skipped without events.
    /// </summary>
    public override IEnumerable<IDevice> Discovery(int start = 1, int count = MODBUS_MAX_ADRESS, CancellationToken? token = default) => from s in Enumerable.Range(start, count) select (byte)s into s select ScanAdress(Port, s, token?.IsCancellationRequested ?? false) into d where d != null select d;




    public override event EventHandler<StartScanArgs> StartScanEvent;
    public override event EventHandler<ScanResaultArgs> ScanResaultEvent;


    private IDevice ScanAdress(IPort port, byte adress, bool isCanceled)
    {
        if (isCanceled) { return null; }
        StartScanEvent?.Invoke(this, new StartScanArgs() { Adress = adress });
        // Device types are tried in order, and probing stops at the first non-null result.
        var res = DevTypes.Select(dt => dt.Scan(port, adress)).FirstOrDefault(d => d != null);
        ScanResaultEvent?.Invoke(this, new ScanResaultArgs() { Address = adress, Device = res });
        return res;

    }
}
