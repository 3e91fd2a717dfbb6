/*
 * Keeps an in-memory index of the archive folder: the constructor loads each store folder present,
 * and each store maps to its archive files wrapped as LazyXML. Lookups read only this index.
 * UpdateStore rescans one folder, swaps in the new list and raises OnChangeStore. The overload
 * that takes delete results rescans each store where a delete succeeded.
 */
using Configurator.BL.XMLStorage.FileStore;
using Configurator.Infrastructure.Consts;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using System.Collections.Concurrent;

namespace Configurator.BL.Services;

/// <summary>
/// The description sets in the local archive folder: each folder is a store, each archive a lazily
/// read description set (".zip", or ".zip.lbin" encrypted for the local key).
/// </summary>
public class DriverStoreService : IDriverStoreService
{
    private readonly ISecureSettings _settings;
    /// <summary>
    /// Each Load replaces a store's list whole, so a list already handed out by GetFiles is never
    /// changed afterwards.
    /// </summary>
    private readonly ConcurrentDictionary<string, List<IXMLFile>> _stores = new();

    public event EventHandler<ChangeStoreArgs> OnChangeStore;

    public DriverStoreService(ISecureSettings settings)
    {
        _settings = settings;
        var arcDir = DefaultSettings.GetDefaultArcDir();
        if (Directory.Exists(arcDir))
            foreach (var dir in Directory.GetDirectories(arcDir))
                Load(Path.GetFileName(dir));
    }

    private void Load(string storeName)
    {
        var dir = Path.Combine(DefaultSettings.GetDefaultArcDir(), storeName);
        // A missing folder maps to an empty list, so Has reports false. Other extensions map to
        // null and are dropped: A.zip.lbin decrypts, A.zip opens plain and A.txt is skipped.
        // LocalPr is read at load time, so a new key takes effect only on the next UpdateStore.
        _stores[storeName] = !Directory.Exists(dir) ? new List<IXMLFile>() : Directory.GetFiles(dir)
            .OrderBy(f => f)
            .Select(f => f.EndsWith(".zip.lbin")
                ? new LazyXML(new DecryptArchiveStrategy(new ArchiveStrategy(), _settings.LocalPr, null), f)
                : f.EndsWith(".zip") ? (IXMLFile)new LazyXML(new ArchiveStrategy(), f) : null)
            .Where(f => f != null)
            .ToList();
    }

    public KeyValuePair<string, List<IXMLFile>>[] GetFiles() => _stores.ToArray();

    public List<IXMLFile> GetFiles(string storeName) =>
        _stores.TryGetValue(storeName, out var files) ? files : new List<IXMLFile>();

    /// <summary>
    /// Searches every store; when a device system is in two stores, which one is returned is not
    /// fixed.
    /// </summary>
    public Task<IXMLFile> GetByDeviceSystem(string deviceSystem) =>
        Task.FromResult(_stores.Values.SelectMany(f => f).FirstOrDefault(f => f.DeviceSystem == deviceSystem));

    public bool UpdateStore(string storeName, string deviceSystem = null)
    {
        Load(storeName);
        OnChangeStore?.Invoke(this, new ChangeStoreArgs { StoreName = storeName });
        return true;
    }

    public bool UpdateStore(List<FileDeleteResult> results)
    {
        foreach (var store in results.Where(r => r.IsDelete).Select(r => r.StoreName).Distinct())
            UpdateStore(store);
        return true;
    }

    public bool Has(string storeName) => GetFiles(storeName).Count > 0;
}
