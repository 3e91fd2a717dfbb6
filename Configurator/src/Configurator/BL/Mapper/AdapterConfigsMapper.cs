/*
 * Converts a network adapter's SSID and password between ElfinWFSettings and WFConnectSettings in
 * both directions, renaming Pass to Password; the status exists only on WFConnectSettings.
 */
using Configurator.Infrastructure.Enums;
using Configurator.Infrastructure.Models.AdapterConfigurator;
using Lorlelia.Bus.Models.Enum;
using Lorlelia.Bus.Models.Settings;

namespace Configurator.BL.Mapper;
internal static class AdapterConfigsMapper {
    /// <summary>
    /// The status is not part of ElfinWFSettings, so the caller must supply it.
    /// </summary>
    internal static WFConnectSettings Map(this ElfinWFSettings sets, AdapterStatus status) {
        return new WFConnectSettings() {
            Status = status,
            Ssid = sets.Ssid,
            Password = sets.Pass
        };
    }
    /// <summary>
    /// The reverse map drops Status, so mapping there and back keeps only SSID and password.
    /// </summary>
    internal static ElfinWFSettings Map(this WFConnectSettings sets) {
        return new ElfinWFSettings() {
            Ssid = sets.Ssid,
            Pass = sets.Password
        };
    }
}
