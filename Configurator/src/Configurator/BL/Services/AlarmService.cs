/*
 * Tracks alarms for one device at a time. StartAlarm picks the device, loads its alarm parameters
 * once and starts a read named AlarmSub, with UpdateParams as the callback. Each callback replaces
 * that device's stored alarms and raises OnUpdateAlarms. StopAlarm ends the read, ClearAlarms
 * forgets the device and its alarms, and GetAlarms flattens the stored alarms into views. Because
 * _current and _alarmParams are shared by all of these, another device is refused until the first
 * one is cleared.
 */
using Configurator.Infrastructure.Enums;
using Configurator.BL.Models;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models;
using Configurator.Infrastructure.Models.Alarms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Configurator.BL.Services;

class AlarmService : IAlarmService
{
    IDeviceService _deviceService;
    IDriverStoreService _driverStore;

    /// <summary>
    /// The device being watched, where null means none. It stays set after StopAlarm.
    /// </summary>
    string _current;
    MetaParam[] _alarmParams;

    const string AlarmSub = "AlarmSub";

    Dictionary<string, List<Alarm>> AlarmStore = new ();
    public AlarmService(IDeviceService deviceService, IDriverStoreService driverStore)
    {
        _driverStore = driverStore;
        _deviceService = deviceService;
    }
    public string CurrentDevice() => _current;


    public async Task<bool> ClearAlarms(string devid)
    {
        // An empty devid clears whatever is stored; otherwise devid must match the current device.
        // StopRead is not called here.
        if(!string.IsNullOrEmpty(devid))
        {
            if (_current != null && _current != devid)
                return false;
        }
        AlarmStore.Clear();
        _current = null;
        return true;
    }

    public async Task<AlarmView[]> GetAlarms()
    {
        return AlarmStore.Values.SelectMany(l => l, (l, a) => AlarmsMapper.Map(a)).ToArray();
    }

    public async Task<bool> StartAlarm(string devid)
    {
        if(string.IsNullOrEmpty(devid))
            return false;

        if (_current != null)
            if (_current != devid)
                return false;

        // Parameters are loaded only when no device is current. Calling StartAlarm("A") twice
        // loads them once, and a later StartAlarm("B") returns false.
        if (_current == null)
            if (!await SetAlarmParams(devid))
                return false;

        _current = devid;
        await _deviceService.StartRead(AlarmSub, _current, _alarmParams.Select(p => p.Id).ToArray(), -1, UpdateParams);
        return true;
    }

    /// <summary>
    /// The alarm parameters read as other than "0" become the current device's alarms, replacing
    /// the earlier ones.
    /// </summary>
    internal void UpdateParams(string subName, IEnumerable<ValueParam> values, long time)
    {
        // _current is read once, so a callback arriving after ClearAlarms, when _current is null,
        // is dropped rather than stored under a null key.
        var device = _current;
        if (device == null)
            return;
        AlarmStore[device] = values
            .Where(v => v.Value != "0")
            .Select(v => new Alarm { Id = v.Id, Name = _alarmParams.FirstOrDefault(p => p.Id == v.Id)?.BrowseName, Value = v.Value, Time = v.Last_changed })
            .ToList();
        OnUpdateAlarms?.Invoke(this, new AlarmEventArgs { Device = device, Alarms = AlarmStore[device].Select(AlarmsMapper.Map).ToArray() });
    }




    private async Task<bool> SetAlarmParams(string devid)
    {
        // An unknown device id passes a null system on, and a null metadata result makes
        // StartAlarm fail.
        var metaParams = await _deviceService.GetMetaParams(_deviceService.GetDeviceById(devid)?.DeviceSystem);
        if (metaParams == null)
            return false;
        _alarmParams = metaParams
            .Select(p => p as MetaParam)
            .Where(p => p.IsAlarm)
            .ToArray();
        return true;
    }

    public async Task<bool> StopAlarm(string devid)
    {
        if(!string.IsNullOrEmpty(devid))
            if (_current != null && _current != devid)
                return false;

        await _deviceService.StopRead(AlarmSub);
        return true;
    }
    public event EventHandler<AlarmEventArgs> OnUpdateAlarms;
}
