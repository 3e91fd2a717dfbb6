/*
 * Four states of an XML-described device, one being a missing description.
 */
namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Models;

public enum XMLDeviceStatus
{
    Online,
    Offline,
    NoXMLFile,
    Error
}
