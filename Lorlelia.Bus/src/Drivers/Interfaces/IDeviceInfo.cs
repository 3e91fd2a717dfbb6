/*
 * Read-only identity and status of a device, without its port or parameters.
 */
namespace Lorlelia.Bus.Drivers.Interfaces;

public interface IDeviceInfo
{
    string Id { get; }
    int Address { get; }
    string DriverName { get; }
    string DeviceType { get; }
    string DeviceSystem { get; }
    string Version { get; }
    string Status { get; }
}
