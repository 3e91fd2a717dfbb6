/*
 * A device that has been found, bound to a port and a bus address. It exposes its identity, status
 * and parameters, reads and writes parameters by id, and runs device functions. ReadSingle returns
 * a sequence, so one id may give several values.
 */
using Lorlelia.Bus.Models;
using Lorlelia.Bus.TL;

namespace Lorlelia.Bus.Drivers.Interfaces;

public interface IDevice
{
    string Id { get; }
    IPort Port { get; }
    int Address { get; }
    string Driver { get; }
    string DeviceSystem { get; }
    string Version { get; }
    string Status { get; }
    IDeviceInfo DeviceInfo { get; }
    ICollection<IParam> Params { get; }
    IDevice Check();
    IEnumerable<IParamValue> ReadAll();
    IEnumerable<IParamValue> ReadList(ICollection<string> pids);
    IEnumerable<IParamValue> ReadSingle(string pid);
    IEnumerable<bool> WriteList(ICollection<IParamValue> pvals);
    bool WriteSingle(IParamValue pval);
    IEnumerable<string> GetFuncList();
    DeviceFuncResault ResetAlarms();
    DeviceFuncResault ResetToDefault();
    DeviceFuncResault SyncTime(DateTime? dateTime = default);
}
