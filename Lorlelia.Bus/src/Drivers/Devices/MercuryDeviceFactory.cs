/*
 * Exposes a static array of Mercury device types that is created with length zero, so it stays
 * empty.
 */
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Helpers;
using Lorlelia.Bus.Models;
using Lorlelia.Bus.TL;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.Drivers.Devices;

internal class MercuryDeviceFactory
{
    public static IDeviceType[] KnownDevices { get; } = new IDeviceType[0];
}
