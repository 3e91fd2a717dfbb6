/*
 * Builds the configurator's services the way the app does, but over a temp data folder private to
 * this test process. Reset wipes that folder and writes preferences that point the store at a
 * given loopback port. PutArchive drops a zipped description set wherever a test wants it.
 */
using System.Runtime.CompilerServices;
using Configurator;
using Configurator.BL;
using Configurator.Infrastructure.Consts;
using Configurator.Infrastructure.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;

/// <summary>The configurator composed as Program composes it, over a data folder of the test run's own.</summary>
static class App
{
    public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "cfgtests-" + Environment.ProcessId);
    public const string Sys = "ECL-3R-010203_0105";
    public static string SetDir => Path.Combine(AppContext.BaseDirectory, "Data", "ecl", Sys);

    /// <summary>
    /// Runs when the test assembly loads, before any test. From then on, the local application data
    /// folder that .NET resolves on Linux from XDG_DATA_HOME lies under DataHome.
    /// </summary>
    [ModuleInitializer]
    internal static void Init() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);

    /// <summary>An empty data folder whose preferences point at the store stand-in's port.</summary>
    public static void Reset(int storePort = 1)
    {
        if (Directory.Exists(DataHome)) Directory.Delete(DataHome, true);
        Directory.CreateDirectory(DefaultSettings.GetDataDir());
        File.WriteAllText(Path.Combine(DefaultSettings.GetDataDir(), "preferences.json"),
            $"{{\"StoreSettings\": \"{{\\\"Server\\\":\\\"127.0.0.1:{storePort}\\\"}}\"}}");
    }

    public static ServiceProvider Compose() => new ServiceCollection()
        .AddLogging()
        .AddHttpClient()
        .AddSingleton<ISecureSettings, SecureSettings>()
        .AddConfiguratorBL()
        .BuildServiceProvider();

    public static string PutArchive(string dir)
    {
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, Sys + ".zip");
        File.WriteAllBytes(path, StoreServer.Server.Zip(SetDir));
        return path;
    }
}
