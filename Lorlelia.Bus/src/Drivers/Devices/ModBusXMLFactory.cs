/*
 * Keeps one shared list of device types built from XML files and exposes it through XMLDiscovery.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Discovery;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Lorlelia.Bus.Drivers.Interfaces;

namespace Lorlelia.Bus.Drivers.Devices;
public class ModBusXMLFactory
{
    private List<ModBusXML> deviceTypes = new List<ModBusXML>();

    public static ModBusXMLFactory Instance { get; } = new ModBusXMLFactory();
    public static IEnumerable<IDeviceType> XMLDiscovery => Instance.deviceTypes;

    public ModBusXMLFactory AddECL3(List<IXMLFile> files, bool force = false)
    {
        // A second add is skipped while a type named ECL-3R is present, unless force is set; force
        // clears every registered type, not only ECL-3R, before rebuilding from files. Returns
        // Instance, so chained calls go to the shared factory.
        if (deviceTypes.Any(dt => dt.Name == "ECL-3R") && !force) return Instance;

        if (force) deviceTypes.Clear();

        deviceTypes.Add(new ModBusXML(new ECL3Family().RegisterXML(files)));

        return Instance;
    }
}
