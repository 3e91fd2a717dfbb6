/*
 * Holds a wireless network name and password as plain settable strings.
 */
namespace Lorlelia.Bus.Models.Settings;

public class ElfinWFSettings
{
    public string Ssid { get; set; } 
    public string Pass { get; set; }

}
