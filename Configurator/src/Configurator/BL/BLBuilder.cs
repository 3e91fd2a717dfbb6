/*
 * Registers the configurator's business services as singletons in a dependency-injection container
 * and offers two startup paths on the built provider. UseInitBL starts a background sequence on
 * the secure service that ends the process once it completes or fails. UseConfiguratorBL creates
 * the archive directory, moves the global archive to local storage, and passes the driver store's
 * files to the ModBus XML factory. It repeats that last step whenever the store reports a change.
 * The Add methods must run before either Use method, because both resolve services from the
 * provider.
 */
using Configurator.BL.Services;
using Configurator.Infrastructure.Consts;
using Configurator.Infrastructure.Interfaces;
using Lorlelia.Bus.Drivers.Devices;
using Microsoft.Extensions.DependencyInjection;


namespace Configurator.BL;

public static class BLBuilder
{
    /// <summary>
    /// Chains the eight Add methods on one collection, so a single call registers every business
    /// service.
    /// </summary>
    public static IServiceCollection AddConfiguratorBL(this IServiceCollection services) =>
        AddStore(
            services)
            .AddDeviceService()
            .AddAlarmService()
            .AddSecureService()
            .AddMasterService()
            .AddFileService()
            .AddIOService()
            .AddAdapterConfigurator()
            ;

    public static IServiceCollection AddStore(this IServiceCollection services) =>
        services.AddSingleton<IDriverStoreService, DriverStoreService>();

    public static IServiceCollection AddDeviceService(this IServiceCollection services) =>
        services.AddSingleton<IDeviceService, DeviceService>();
    
    public static IServiceCollection AddAlarmService(this IServiceCollection services) =>
        services.AddSingleton<IAlarmService, AlarmService>();   
    
    public static IServiceCollection AddSecureService(this IServiceCollection services) =>
        services.AddSingleton<ISecureService, SecureService>();

    public static IServiceCollection AddFileService(this IServiceCollection services) =>
        services.AddSingleton<IFileService, FileService>();

    public static IServiceCollection AddMasterService(this IServiceCollection services) =>
        services.AddSingleton<IMasterService, MasterService>();

    public static IServiceCollection AddIOService(this IServiceCollection services) =>
        services.AddSingleton<IIOService, IOService>();

    public static IServiceCollection AddAdapterConfigurator(this IServiceCollection services) =>
        services.AddSingleton<IAdapterConfigurator, AdapterConfigService>();


    public static IServiceProvider UseInitBL(this IServiceProvider services, string lines)
    {
        // InitActions is not awaited. This continuation runs only when it faults: it prints the
        // base exception to standard error and exits with code 1. If ISecureService was never
        // registered, the null passed in makes the first await fault, which also ends in exit code
        // 1.
        InitActions(services.GetService<ISecureService>(), lines)
            .ContinueWith(t => { Console.Error.WriteLine(t.Exception?.GetBaseException()); Environment.Exit(1); }, TaskContinuationOptions.OnlyOnFaulted);

        return services;
    }

    /// <summary>
    /// Runs the key setup, archive move and optional download in this order, then exits the process
    /// with code 0; it is started without awaiting, so UseInitBL returns before it finishes. A
    /// failure is printed and exits with code 1.
    /// </summary>
    private static async Task InitActions(ISecureService secureStore, string lines)
    {
        await secureStore.CreateKeyAsync();
        await secureStore.ExchangeKeysAsync();
        await secureStore.MoveGlobalArchiveToLocal();

        if(!string.IsNullOrEmpty(lines))
            await secureStore.DownloadArchivesAsync(lines);

        Environment.Exit(0);
    }



    public static IServiceProvider UseConfiguratorBL(this IServiceProvider services)
    {
        // The default archive directory is created if missing before the archive move and the
        // store registration run.
        var arcDir = DefaultSettings.GetDefaultArcDir();
        if (!Directory.Exists(arcDir))
            Directory.CreateDirectory(arcDir);

        var store = services.GetService<IDriverStoreService>();
        var secureStore = services.GetService<ISecureService>();
        if (store == null)
            throw new Exception("store not configure");

        // Blocks the calling thread until the global archive move finishes, so registration below
        // runs only after it.
        secureStore.MoveGlobalArchiveToLocal().GetAwaiter().GetResult();

        RegisterStores(store);

        // Every store change re-runs the registration, using the sender cast back to the driver
        // store.
        store.OnChangeStore += (o, args) =>
        {
            RegisterStores((IDriverStoreService)o);
        };

        return services;
    }

    /// <summary>
    /// Only the "ECL-3R" entry is handled: when the store has it, its files go to the shared
    /// ModBusXMLFactory instance with the flag set to true.
    /// </summary>
    public static void RegisterStores(IDriverStoreService store)
    {
        if (store.Has("ECL-3R"))
            ModBusXMLFactory.Instance.AddECL3(store.GetFiles("ECL-3R"), true);
    }
}


public class PlatformClass1 { }
