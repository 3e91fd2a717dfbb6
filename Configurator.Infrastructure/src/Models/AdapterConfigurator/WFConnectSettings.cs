/*
 * Wi-Fi network name, password and connection state of the RS485 adapter.
 */
using Configurator.Infrastructure.Enums;

namespace Configurator.Infrastructure.Models.AdapterConfigurator;

public class WFConnectSettings
{
    public AdapterStatus Status { get; set; }
    public string Ssid { get; set; }
    public string Password { get; set; }
}
