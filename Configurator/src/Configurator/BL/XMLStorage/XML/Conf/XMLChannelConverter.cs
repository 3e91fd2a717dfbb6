/*
 * A channel's converter in the _conf part. With no attributes marked, Type and VersionFrom are
 * read as child elements.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Configurator.BL.XMLStorage.XML.Conf;

[Serializable]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class XMLChannelConverter : IXMLChannelConverter
{
    public string Type { get; set; }
    public string VersionFrom { get; set; }
}
