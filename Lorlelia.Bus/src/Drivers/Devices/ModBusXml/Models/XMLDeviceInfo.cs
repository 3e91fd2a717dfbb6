/*
 * Holds a snapshot of a device's identity and status, settable only inside this assembly and
 * filled by XMLDevice.Info.
 */
using Lorlelia.Bus.Drivers.Interfaces;

namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Models;
internal class XMLDeviceInfo : IDeviceInfo
{
    public string Id { get; internal set; }
    public int Address { get; internal set; }
    public string DriverName { get; internal set; }
    public string DeviceType { get; internal set; }
    public string DeviceSystem { get; internal set; }
    public string Version { get; internal set; }
    public string Status { get; internal set; }
}
