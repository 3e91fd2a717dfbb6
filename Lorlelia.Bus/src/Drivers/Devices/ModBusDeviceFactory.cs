/*
 * Declares an internal class with no members or behaviour.
 */
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Protocol;
using Lorlelia.Bus.TL;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.Drivers.Devices;
internal class ModBusDeviceFactory
{
}
