using Configurator.Infrastructure.Enums;
using Configurator.Infrastructure.Models;
using Configurator.Infrastructure.Models.AdapterConfigurator;
using Configurator.Infrastructure.Models.Alarms;

namespace Configurator.Infrastructure.Interfaces;

/// <summary>Watches the alarm parameters of one controller at a time.</summary>
public interface IAlarmService
{
    event EventHandler<AlarmEventArgs> OnUpdateAlarms;
    string CurrentDevice();
    Task<bool> StartAlarm(string devid);
    Task<bool> StopAlarm(string devid);
    Task<bool> ClearAlarms(string devid);
    Task<AlarmView[]> GetAlarms();
}

/// <summary>Keys, the driver-file store server and the local archive.</summary>
public interface ISecureService
{
    Task<StoreUpdateStatus> CheckStorageStatusAsync();
    Task CreateKeyAsync();
    Task ExchangeKeysAsync();
    Task MoveGlobalArchiveToLocal();
    Task<DeviceStoreModel> GetArchiveDataAsync(string line);
    Task<DeviceStoreModel> GetActualStoreList(string line, string updateLine);
    Task<StoreUpdateStatus> DownloadArchivesAsync(string line);
    Task<StoreUpdateStatus> DownloadArchiveAsync(string line, string deviceSystem);
    Task<List<FileDeleteResult>> DeleteArchives(string deviceSystem = null);
}

/// <summary>Values kept by the program between runs: keys, store state, and named settings.</summary>
public interface ISecureSettings
{
    string LocalPr { get; set; }
    string LocalPub { get; set; }
    string UniversalPr { get; set; }
    string Word { get; set; }
    string State { get; set; }
    string Id { get; set; }
    Task<string> GetAsync(string key);
    Task SetAsync(string key, string value);
}

/// <summary>The archive files in the local archive folder.</summary>
public interface IFileService
{
    /// <summary>Local: the device systems of the archives; Cache: the archive files' paths.</summary>
    List<string> GetFiles(GetFileState state);
    /// <summary>Deletes the archives of one store ("" for all) and one device system (null for all).</summary>
    List<FileDeleteResult> DeleteFiles(string storeName, string deviceSystem);
}

/// <summary>The setup wizard of a device system.</summary>
public interface IMasterService
{
    Task<MasterXmlModel> GetMaster(string deviceSystem);
}

/// <summary>The IO table of a device system.</summary>
public interface IIOService
{
    Task<List<IODevice>> GetIOs(string deviceSystem);
}

/// <summary>The Wi-Fi settings of the RS485 adapter.</summary>
public interface IAdapterConfigurator
{
    Task<WFConnectSettings> GetWFSettings();
    Task<WFConnectSettings> SetWFSettings(WFConnectSettings sets);
}
