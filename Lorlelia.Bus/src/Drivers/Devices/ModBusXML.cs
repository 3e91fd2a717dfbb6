/*
 * Adapts a device family to the device-type interface: the name and scanning go to the wrapped
 * family, with the address narrowed to a byte before each scan. The read and write members all
 * throw NotSupportedException.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.TL;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.Drivers.Devices;
internal class ModBusXML : IDeviceType
{
    /// <summary>
    /// Set once in the constructor; Name and every scan go through it.
    /// </summary>
    private readonly IDevFamily _devFamily;

    public string Name => _devFamily.Name;

    public ModBusXML(IDevFamily devFamily)
    {
        _devFamily = devFamily;
    }

    public IDeviceType Identity(IPort port, int adress)
    {
        // The cast keeps only the low 8 bits, so address 257 scans address 1; callers should stay
        // within 0 to 255.
        var res = _devFamily.Scan(port, (byte)adress);
        // A scan that finds nothing gives a null identity.
        if (res == null) return null;
        return AsDevType(res);
    }

    private IDeviceType AsDevType(IDevice device)
    {
        return null;
    }

    public IDevice Scan(IPort port, int adress)
    {
        return _devFamily.Scan(port, (byte)adress);
    }

    public IEnumerable<IParamValue> ReadSingle(IDevice device, IParam pid)
    {
        throw new NotSupportedException();
    }

    public IEnumerable<IParamValue> ReadList(IDevice dev, ICollection<IParam> pids)
    {
        throw new NotSupportedException();
    }

    public IEnumerable<IParamValue> ReadAll(IDevice dev)
    {
        throw new NotSupportedException();
    }

    public bool WriteSingle(IDevice dev, IParamValue pval)
    {
        throw new NotSupportedException();
    }

    public IEnumerable<bool> WriteList(IDevice dev, ICollection<IParamValue> pvals)
    {
        throw new NotSupportedException();
    }
}
