/*
 * Reads and writes the adapter's SSID and password, and falls back to copies kept in secure
 * settings when the adapter can't be reached. GetWFSettings and SetWFSettings each try the adapter
 * first. On success they save the values to secure settings, and on failure they return the saved
 * copy, which always carries status NoConnect. Each adapter call uses a new ElfinPort, so no
 * connection is held between calls.
 */
using Configurator.BL.Mapper;
using Configurator.Infrastructure.Models.AdapterConfigurator;
using Configurator.Infrastructure.Interfaces;
using System.Threading.Tasks;
using Lorlelia.Bus.TL;
using Configurator.Infrastructure.Enums;

namespace Configurator.BL.Services;

class AdapterConfigService : IAdapterConfigurator
{
    ISecureSettings _secureSettings;
    public AdapterConfigService(ISecureSettings secureSettings)
    {
        _secureSettings = secureSettings;
    }

    public async Task<WFConnectSettings> GetWFSettings()
    {
        var onlineSets = await GetOnlineWFSettings();
        // A failed read gives NoConnect with no SSID or password, so the last saved values are
        // returned instead.
        if (onlineSets.Status == AdapterStatus.NoConnect)
            return await GetOfflineWFSettings();
        else
            await SetOfflineWFSettings(onlineSets); // сохраняем параметры
        return onlineSets;
    }

    public async Task<WFConnectSettings> SetWFSettings(WFConnectSettings sets)
    {
        // On a failed write the saved values are returned rather than sets, so the caller sees
        // what was last applied successfully.
        if (!await SetOnlineWFSettings(sets))
            return await GetOfflineWFSettings();
        await SetOfflineWFSettings(sets); // сохраняем параметры
        return sets;
    }

    private async Task<WFConnectSettings> GetOnlineWFSettings()
    {
        var adapter = new ElfinPort();
        try
        {
            return AdapterConfigsMapper.Map(await adapter.GetWFSettings(), AdapterStatus.Connect);
        }
        catch
        {
            // Any exception from the adapter or the mapper counts as no connection.
            return new WFConnectSettings()
            {
                Status = AdapterStatus.NoConnect,
            };
        }
    }

    private async Task<bool> SetOnlineWFSettings(WFConnectSettings sets)
    {
        var adapter = new ElfinPort();
        try
        {
            await adapter.SetWFSettings(AdapterConfigsMapper.Map(sets));
            return true;
        }
        catch
        {
            return false;
        }
    }

    private async Task<WFConnectSettings> GetOfflineWFSettings()
    {
        // Uses the same keys as SetOfflineWFSettings. A value never saved comes back null and is
        // replaced below by a fixed default.
        string ssid = await _secureSettings.GetAsync("WFConnect.SSID");
        string password = await _secureSettings.GetAsync("WFConnect.Password");
        return new WFConnectSettings()
        {
            Status = AdapterStatus.NoConnect,
            Ssid = ssid ?? "WF_Connect",
            Password = password ?? "WF_Connect"
        };
    }
    private async Task SetOfflineWFSettings(WFConnectSettings sets)
    {
        await _secureSettings.SetAsync("WFConnect.SSID", sets.Ssid);
        await _secureSettings.SetAsync("WFConnect.Password", sets.Password);
    }
}
