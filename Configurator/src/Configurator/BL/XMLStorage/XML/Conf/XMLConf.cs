/*
 * Pairs a conf channel with its converter. LazyXML builds these for ChannelsConf.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;

namespace Configurator.BL.XMLStorage.XML.Conf;

class XMLConf : IXMLChannelsConf
{
    public IXMLChannelConverter Converter { get; set; }
    public IXMLChannelConf Channel { get; set; }
}
