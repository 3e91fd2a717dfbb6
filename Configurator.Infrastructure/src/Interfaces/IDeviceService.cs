/*
 * Most results are awaited returns, but scan progress and loss of the line arrive through the two
 * events, and repeated reads arrive through a callback; devices are named by a devid string and
 * parameters by pid strings.
 */
using Configurator.Infrastructure.Enums;
using Configurator.Infrastructure.Models;
using Configurator.Infrastructure.Models.Port;

namespace Configurator.Infrastructure.Interfaces;

/// <summary>
/// The line and its controllers: port, scan, descriptions, values, subscriptions and functions.
/// </summary>
public interface IDeviceService
{
    event EventHandler DisconnectEvent;
    event EventHandler<ScanEventArgs> ScanEvent;
    Task<List<object>?> GetPortOptions();
    Task SetPort(PortModel<SerialPortArgs> model);
    Task SetPort(PortModel<ElfinPortArgs> model);
    Task SetPort(PortModel<NetPortArgs> model);
    /// <summary>
    /// Queries the controllers at the addresses from start to end; the token lets the caller cancel
    /// the scan.
    /// </summary>
    Task<IList<DeviceInfoModel>?> GetInfoDevices(int start, int end, CancellationToken token);
    DeviceInfoModel? GetDeviceById(string devid);
    Task<IList<DeviceSystemInfo>?> GetDeviceSystemInfo(EnumStatus status);
    Task<IList<IMetaParam>?> GetMetaParams(string deviceSystem);
    Task<IList<ValueParam>?> GetValueParams(string devid, string[] pids);
    Task<bool> SetParamValue(string devid, ValueParam value);
    /// <summary>
    /// subName names the subscription so StopRead can end it; each read of the pids is passed to
    /// callback as a string, the values and a long.
    /// </summary>
    Task StartRead(string subName, string devid, string[] pids, int interval, Action<string, IEnumerable<ValueParam>, long> callback);
    Task StopRead(string subName);
    Task<IEnumerable<string>> GetFuncList(string devid);
    Task<DeviceTaskReply> ResetAlarms(string devid);
    Task<DeviceTaskReply> ResetToDefault(string devid);
    Task<DeviceTaskReply> SyncTime(string devid);
}
