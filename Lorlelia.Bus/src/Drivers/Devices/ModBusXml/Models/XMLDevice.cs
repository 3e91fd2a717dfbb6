/*
 * Represents one device found on a port: it stores what the scan learned and passes each read,
 * write and device function to its family, handing itself along. Status is the enum name of
 * XMLStatus, and DeviceInfo builds an identity snapshot once and then reuses it.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Models;
using Lorlelia.Bus.TL;

namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Models;
internal class XMLDevice : IDevice
{
    public IDevFamily DevFamily { get; internal set; }
    public string Id { get; internal set; }
    public IPort Port { get; internal set; }
    public int Address { get; internal set; }
    public string Driver { get; internal set; }
    public string DeviceSystem { get; internal set; }
    public string Version { get; internal set; }
    public string Status => Enum.GetName(XMLStatus);
    public XMLDeviceStatus XMLStatus { get; internal set; }
    IDeviceInfo? _info;
    /// <summary>
    /// Built on first read and kept, so later changes to XMLStatus or other fields do not show
    /// here; Info builds a fresh snapshot on every read.
    /// </summary>
    public IDeviceInfo? DeviceInfo => _info ?? (_info = Info);

    public ICollection<IParam> Params { get; internal set; }
    public IXMLFile File { get; internal set; }

    public XMLDeviceInfo Info => new XMLDeviceInfo()
    {
        Id = Id,
        Address = Address,
        DriverName = Driver,
        DeviceType = File?.DeviceType ?? Driver,
        DeviceSystem = DeviceSystem,
        Version = Version,
        Status = Status
    };

    public IDevice Check()
    {
        // Rescans the same port and address through the family; a null or non-XMLDevice result
        // marks this device Offline, otherwise its status is copied. It returns this, not the
        // scanned object.
        var c = DevFamily.Scan(Port, Address) as XMLDevice;
        XMLStatus = c == null ? XMLDeviceStatus.Offline : c.XMLStatus;
        return this;
    }

    public IEnumerable<IParamValue> ReadAll()
    {
        return DevFamily.ReadAll(this);
    }

    public IEnumerable<IParamValue> ReadList(ICollection<string> pids)
    {
        // Unknown ids are dropped, and since the filter runs over Params, each matching param is
        // passed once even if its id repeats in pids.
        return DevFamily.ReadList(this, Params.Where(p => pids.Contains(p.Id)).ToList());
    }

    public IEnumerable<IParamValue> ReadSingle(string pid)
    {
        // An unknown pid passes null to the family.
        return DevFamily.ReadSingle(this, Params.FirstOrDefault(p => p.Id == pid));
    }

    public IEnumerable<bool> WriteList(ICollection<IParamValue> pvals)
    {
        return DevFamily.WriteList(this, pvals);
    }

    public bool WriteSingle(IParamValue pval)
    {
        return DevFamily.WriteSingle(this, pval);
    }

    public IEnumerable<string> GetFuncList()
    {
        return DevFamily.GetFuncList(this);
    }

    public DeviceFuncResault ResetAlarms()
    {
        return DevFamily.ResetAlarms(this);
    }

    public DeviceFuncResault ResetToDefault()
    {
        return DevFamily.ResetToDefault(this);
    }

    public DeviceFuncResault SyncTime(DateTime? dateTime = default)
    {
        return DevFamily.SyncTime(this, dateTime);
    }
}
