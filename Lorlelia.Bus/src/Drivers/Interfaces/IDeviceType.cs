using Lorlelia.Bus.TL;

namespace Lorlelia.Bus.Drivers.Interfaces;

/// <summary>
/// A kind of device that a converter can find at an address and read or write.
/// </summary>
public interface IDeviceType
{
    string Name { get; }
    IDevice Scan(IPort port, int adress);
    IEnumerable<IParamValue> ReadSingle(IDevice device, IParam pid);
    IEnumerable<IParamValue> ReadList(IDevice dev, ICollection<IParam> pids);
    IEnumerable<IParamValue> ReadAll(IDevice dev);
    bool WriteSingle(IDevice dev, IParamValue pval);
    IEnumerable<bool> WriteList(IDevice dev, ICollection<IParamValue> pvals);
}
