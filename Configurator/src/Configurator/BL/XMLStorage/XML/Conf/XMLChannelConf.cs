using Configurator.BL.XMLStorage.XML.Master;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Configurator.BL.XMLStorage.XML.Conf;

/// <summary>
/// Channel entry of a device's "_conf" description. The flag attributes are kept as raw strings, so
/// their meaning is left to the reader of this type.
/// </summary>
[Serializable]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class XMLChannelConf : IXMLChannelConf
{
    [XmlElement]
    public XMLChannelConverter Converter { get; set; }
    [XmlElement("Enable")]
    public XMLEnable Enable { get; set; }
    [XmlAttribute]
    public string Id { get; set; }
    [XmlAttribute]
    public string IsMnemo { get; set; }
    [XmlAttribute]
    public string IsIO { get; set; }
    [XmlAttribute]
    public string IsAlarm { get; set; }
    [XmlIgnore]
    public decimal? Default { get; set; }
    /// <summary>
    /// Serializer-facing form of Default. Reading it while Default is null throws, so
    /// DefaultSerializableSpecified is false whenever Default is unset.
    /// </summary>
    [XmlAttribute("Default")]
    public decimal DefaultSerializable
    {
        get { return (decimal)Default; }
        set { Default = value; }
    }
    /// <summary>
    /// XmlSerializer writes "Default" only when this is true, that is when Default is set.
    /// </summary>
    [XmlIgnore]
    public bool DefaultSerializableSpecified => Default != null;
    [XmlAttribute]
    public string IsImport { get; set; }
    [XmlAttribute]
    public string Tooltip { get; set; }
}
