using System.Diagnostics;
using Configurator.BL;
using Configurator.BL.Services;
using Configurator.Infrastructure.Consts;
using Configurator.Infrastructure.Enums;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models.Port;
using Lorlelia.Bus.Drivers.Devices;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;

public class StoreTests
{
    [Fact]
    public async Task C1_Start_MakesArchiveFolder_RegistersEcl3Descriptions_AgainOnStoreChange()
    {
        App.Reset();
        using var g = StandIn.Start(1);
        ModBusXMLFactory.Instance.AddECL3(new List<IXMLFile>(), true);
        using var sp = App.Compose().UseConfiguratorBL() as ServiceProvider;
        // Composing the BL alone creates the archive folder, before any port is set or store call
        // is made.
        Assert.True(Directory.Exists(DefaultSettings.GetDefaultArcDir()));
        var devices = sp.GetRequiredService<IDeviceService>();
        await devices.SetPort(new PortModel<NetPortArgs> { args = new() { host = "127.0.0.1", port = g.Port } });
        // With no descriptions registered yet, the controller at address 1 is not reported online.
        // IsOnline is a string, and "1" means online, as the final assertion shows.
        Assert.NotEqual("1", (await devices.GetInfoDevices(1, 1, default)).Single().IsOnline);

        // The same archive is placed in two folders and UpdateStore runs for each, so the lookup
        // below runs with that description registered from both.
        App.PutArchive(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R"));
        App.PutArchive(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R-copy"));
        sp.GetRequiredService<IDriverStoreService>().UpdateStore("ECL-3R");
        sp.GetRequiredService<IDriverStoreService>().UpdateStore("ECL-3R-copy");
        // A converter takes the registered descriptions when the port is set.
        await devices.SetPort(new PortModel<NetPortArgs> { args = new() { host = "127.0.0.1", port = g.Port } });

        var found = (await devices.GetInfoDevices(1, 1, default)).Single();
        Assert.Equal(("1", "ECL3 Heating", "1.05"), (found.IsOnline, found.DeviceType, found.Version));
    }

    [Fact]
    public async Task C2_Init_SendsKey_MovesGlobalArchive_DownloadsLine_Exits0()
    {
        using var server = new StoreServer.Server().Start();
        var calls = new List<string>();
        server.Log = calls.Add;
        App.Reset(server.Port);
        var wd = Path.Combine(App.DataHome, "wd");
        // Path.Combine returns its second argument when that is rooted. On Windows this is
        // therefore the absolute C:/temp path, while elsewhere it is a folder of that name under
        // wd, the child process's working directory.
        var global = App.PutArchive(Path.Combine(wd, "C:/temp/configurator/ECL-3R"));

        var psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Configurator.dll")}\" init ecl") { WorkingDirectory = wd };
        using var init = Process.Start(psi);
        // WaitForExit returns false after 60 seconds, which fails the test instead of leaving it
        // waiting.
        Assert.True(init.WaitForExit(60000));

        Assert.Equal(0, init.ExitCode);
        // After init, the archive at the global path must be gone. The server log must show a key
        // posted and the ecl store fetched, and a freshly composed provider must then read all 14
        // channels of App.Sys.
        Assert.False(File.Exists(global));
        Assert.Contains(calls, c => c.StartsWith("POST /SetKey/"));
        Assert.Contains(calls, c => c.StartsWith("GET /GetStore/") && c.EndsWith("/ecl/"));
        var file = await App.Compose().GetRequiredService<IDriverStoreService>().GetByDeviceSystem(App.Sys);
        Assert.Equal(14, file.Chanels.Length);
    }

    [Fact]
    public async Task C11_StoreListDownloadDelete_ThroughEncryptedArchive()
    {
        using var server = new StoreServer.Server().Start();
        App.Reset(server.Port);
        using var sp = App.Compose().UseConfiguratorBL() as ServiceProvider;
        var secure = sp.GetRequiredService<ISecureService>();
        var devices = sp.GetRequiredService<IDeviceService>();

        // The first list shows the server's single description as not yet loaded, and no meta
        // parameters exist for it locally.
        var list = await secure.GetArchiveDataAsync("ecl");
        Assert.Equal((StoreUpdateStatus.Success, App.Sys, FileStates.NotLoaded, "ECL3 Heating"), (list.Status, list.Store.Single().DeviceSystem, list.Store.Single().State, list.Store.Single().DeviceType));
        Assert.Null(await devices.GetMetaParams(App.Sys));

        // Download reports PartialSuccess rather than Success, yet it writes the archive as
        // App.Sys plus .zip.lbin under the ECL-3R folder. After that, the system's 14 meta
        // parameters are readable, exactly one of them an alarm, and the list shows it as Local.
        Assert.Equal(StoreUpdateStatus.PartialSuccess, await secure.DownloadArchiveAsync("ecl", App.Sys));
        Assert.True(File.Exists(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R", App.Sys + ".zip.lbin")));
        var meta = await devices.GetMetaParams(App.Sys);
        Assert.Equal(14, meta.Count);
        Assert.Single(meta, m => m.IsAlarm);
        Assert.Equal(FileStates.Local, (await secure.GetArchiveDataAsync("ecl")).Store.Single().State);

        // Deleting undoes the download: meta parameters are null again and the list returns to
        // NotLoaded.
        Assert.True((await secure.DeleteArchives(App.Sys)).Single().IsDelete);
        Assert.Null(await devices.GetMetaParams(App.Sys));
        Assert.Equal(FileStates.NotLoaded, (await secure.GetArchiveDataAsync("ecl")).Store.Single().State);
    }

    [Fact]
    public async Task C11_StoreList_UpdateOnlyWhereServerCopyIsNewer()
    {
        const string other = "ECL-3R-020101_0105";
        // This server serves descriptions from the data folder under DataHome, which the loop
        // fills with the same XML under two system names.
        using var server = new StoreServer.Server(Path.Combine(App.DataHome, "data")).Start();
        App.Reset(server.Port);
        foreach (var sys in new[] { App.Sys, other })
        {
            Directory.CreateDirectory(Path.Combine(App.DataHome, "data", "ecl", sys));
            File.Copy(Path.Combine(App.SetDir, App.Sys + ".xml"), Path.Combine(App.DataHome, "data", "ecl", sys, sys + ".xml"));
        }
        using var sp = App.Compose().UseConfiguratorBL() as ServiceProvider;
        var secure = sp.GetRequiredService<ISecureService>();
        // The first list makes the key, which clears the archive folder.
        await secure.GetArchiveDataAsync("ecl");
        // The local App.Sys archive is dated 2000, older than the server copy, so the list marks
        // it Update. The other system's copy is dated a day ahead, so it stays Local.
        File.SetLastWriteTimeUtc(App.PutArchive(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R")), new DateTime(2000, 1, 1));
        var newer = Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R", other + ".zip");
        File.Copy(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R", App.Sys + ".zip"), newer);
        File.SetLastWriteTimeUtc(newer, DateTime.UtcNow.AddDays(1));

        var list = await secure.GetArchiveDataAsync("ecl");
        // Ordering by DeviceSystem keeps the comparison independent of the order in which the list
        // returns its entries.
        Assert.Equal(new[] { (App.Sys, FileStates.Update), (other, FileStates.Local) }, list.Store.Select(s => (s.DeviceSystem, s.State)).OrderBy(s => s.DeviceSystem));
    }

    [Fact]
    public async Task C11_ServerDownOrUnknownId_LocalFilesStillListed()
    {
        // The server is not in a using block because the test disposes it midway, then starts a
        // new one on the same port.
        var server = new StoreServer.Server().Start();
        App.Reset(server.Port);
        using var sp = App.Compose().UseConfiguratorBL() as ServiceProvider;
        var secure = sp.GetRequiredService<ISecureService>();
        var settings = sp.GetRequiredService<ISecureSettings>();
        await secure.DownloadArchivesAsync("ecl");
        server.Dispose();

        // With the server gone, the storage check carries the InvalidToken flag, yet the list
        // still returns the downloaded file as Local along with that status.
        Assert.True((await secure.CheckStorageStatusAsync()).HasFlag(StoreUpdateStatus.InvalidToken));
        var offline = await secure.GetArchiveDataAsync("ecl");
        Assert.Equal((StoreUpdateStatus.InvalidToken, FileStates.Local), (offline.Status, offline.Store.Single().State));

        using var restarted = new StoreServer.Server().Start(server.Port);
        // Settings.State reads "3" after the failed calls and becomes "1" once a list against the
        // restarted server succeeds.
        Assert.Equal("3", settings.State);
        Assert.Equal(StoreUpdateStatus.Success, (await secure.GetArchiveDataAsync("ecl")).Status);
        Assert.Equal("1", settings.State);
    }

    [Fact]
    public async Task C13_MasterAndIOTable_FromDescriptionSet()
    {
        App.Reset();
        App.PutArchive(Path.Combine(DefaultSettings.GetDefaultArcDir(), "ECL-3R"));
        using var sp = App.Compose().UseConfiguratorBL() as ServiceProvider;

        // The master is built from the local archive alone, with no store server. It has one
        // section with two steps, where the second step is enabled by an expression over 1_1_Mode
        // and its first parameter is the base parameter 1_1_Tset with its alias.
        var master = await sp.GetRequiredService<IMasterService>().GetMaster(App.Sys);
        var section = master.Sections.Single();
        Assert.Equal(new[] { "Mode", "Temperatures" }, section.Steps.Select(s => s.Name));
        Assert.Equal(("(1_1_Mode!=0)", "1_1_Mode"), (section.Steps[1].Enable.Expression, section.Steps[1].Enable.Vars.Single()));
        Assert.Equal(("1_1_Tset", "Set point", true), (section.Steps[1].Params[0].Id, section.Steps[1].Params[0].Alias, section.Steps[1].Params[0].IsBase));

        // IO entries come back as S3 then P1, and a system with no archive yields null rather than
        // an empty list.
        var ios = await sp.GetRequiredService<IIOService>().GetIOs(App.Sys);
        Assert.Equal(new[] { "S3", "P1" }, ios.Select(i => i.name));
        Assert.Equal(new[] { "2_1_Pump", "1_1_Level" }, ios[1].parameterTags);
        Assert.Null(await sp.GetRequiredService<IIOService>().GetIOs("ECL-3R-000000_0100"));
    }
}
