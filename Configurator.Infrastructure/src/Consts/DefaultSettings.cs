namespace Configurator.Infrastructure.Consts;

public static class DefaultSettings
{
    /// <summary>The configurator's data folder, under the user's local data folder.</summary>
    public static string GetDataDir() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Configurator");

    /// <summary>The local archive folder: one folder per store.</summary>
    public static string GetDefaultArcDir() => Path.Combine(GetDataDir(), "Archive");

    /// <summary>The store server used when the StoreSettings preference names none.</summary>
    public static string StoreServer() => "localhost";
}

public static class DeviceConsts
{
    /// <summary>ECL-3R application code (first two digits) to type name.</summary>
    public static readonly Dictionary<string, string> deviceType = new()
    {
        { "01", "Heating" }
    };
}
