using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;

using System.ComponentModel;
using System.Xml.Serialization;


namespace Configurator.BL.XMLStorage.Telvodex
{
    /// <summary>
    /// Same XML shape as the other XMLGroup, but its channels are the Telvodex XMLChannel that
    /// converts PollerType to an enum.
    /// </summary>
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class XMLGroup : IXMLGroup
    {

        [XmlElement("Channel")]
        public XMLChannel[] Channel { get; set; }

        [XmlAttribute()]
        public string GroupName { get; set; }

        [XmlAttribute()]
        public byte GroupNo { get; set; }
    }
}
