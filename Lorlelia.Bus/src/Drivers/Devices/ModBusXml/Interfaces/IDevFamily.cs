using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Models;
using Lorlelia.Bus.TL;

namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;

/// <summary>
/// A family of devices described by XML files: finds its devices and runs their reads, writes and
/// functions.
/// </summary>
public interface IDevFamily
{
    string Name { get; }
    IXMLFile[] Files { get; }
    IDevFamily RegisterXML(IXMLFile xml);
    IDevFamily RegisterXML(IEnumerable<IXMLFile> xmls);
    IDevice Scan(IPort port, int adress);
    IEnumerable<IParamValue> ReadSingle(IDevice device, IParam pid);
    IEnumerable<IParamValue> ReadList(IDevice dev, ICollection<IParam> pids);
    IEnumerable<IParamValue> ReadAll(IDevice dev);
    bool WriteSingle(IDevice dev, IParamValue pval);
    IEnumerable<bool> WriteList(IDevice dev, ICollection<IParamValue> pvals);
    IEnumerable<string> GetFuncList(IDevice device);
    DeviceFuncResault ResetAlarms(IDevice device);
    DeviceFuncResault ResetToDefault(IDevice device);
    DeviceFuncResault SyncTime(IDevice device, DateTime? dateTime = null);
}
