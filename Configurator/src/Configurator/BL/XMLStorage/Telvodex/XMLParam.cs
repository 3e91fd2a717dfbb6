/*
 * Pairs a group and a channel as the driver library's IXMLParam.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;

namespace Configurator.BL.XMLStorage.Telvodex;

class XMLParam : IXMLParam
{
    public IXMLGroup Group { get; set; }

    public IXMLChanel Chanel { get; set; }
}
