/*
 * Store data: per-file delete results, the store-change event argument, a merged list of
 * description sets with its status, the server's lists and the store server setting.
 */
using Configurator.Infrastructure.Enums;

namespace Configurator.Infrastructure.Models;

public class FileDeleteResult
{
    public string StoreName { get; set; }
    public string DeviceSystem { get; set; }
    public string Path { get; set; }
    /// <summary>
    /// Stays false when the delete threw an IO or access error; DriverStoreService reloads only
    /// stores that have a true entry.
    /// </summary>
    public bool IsDelete { get; set; }
}

public class ChangeStoreArgs : EventArgs
{
    public string StoreName { get; set; }
}

public class DeviceStoreModel
{
    public StoreUpdateStatus Status { get; set; }
    public List<DeviceStoreItem> Store { get; set; }
}

public class DeviceStoreItem
{
    public string DeviceSystem { get; set; }
    public FileStates State { get; set; }
    public string Version { get; set; }
    public string DeviceType { get; set; }
}

public class KeyModel
{
    public string PublicKey { get; set; }
}

/// <summary>The store server's list of a line's description sets.</summary>
public class StoreModel
{
    public List<Item> Store { get; set; }

    public class Item
    {
        public string Name { get; set; }
        public DateTime ChangeTS { get; set; }
    }
}

/// <summary>Description sets sent by the store server, each an archive in base64.</summary>
public class ServerStoreModel
{
    public List<Item> Store { get; set; }

    public class Item
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string StoreName { get; set; }
        public string Data { get; set; }
    }
}

public class StoreSettings
{
    public string Server { get; set; }
}
