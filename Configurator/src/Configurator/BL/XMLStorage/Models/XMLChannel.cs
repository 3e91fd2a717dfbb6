/*
 * Binds one channel of the device XML for XmlSerializer. ValueDescription has no attribute marker,
 * so it is read as a child element, while every other property is an attribute of the channel
 * element.
 */
using System.ComponentModel;
using System.Xml.Serialization;


namespace Configurator.BL.XMLStorage.Models;

[Serializable]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class XMLChannel
{
    public string ValueDescription {get; set;}

    [XmlAttribute()]
    public string Id { get; set; }

    [XmlAttribute()]
    public string ParameterType { get; set; }

    [XmlAttribute()]
    public string ChannelType { get; set; }

    [XmlAttribute()]
    public string InternalType { get; set; }

    [XmlAttribute()]
    public string Name { get; set; }

    [XmlAttribute()]
    public ushort Pnu { get; set; }

    [XmlAttribute()]
    public string Unit { get; set; }

    [XmlAttribute()]
    public bool Writable { get; set; }

    /// <summary>
    /// Min is an sbyte here, so only values from -128 to 127 can be read, while Max is a decimal.
    /// </summary>
    [XmlAttribute()]
    public sbyte Min { get; set; }

    [XmlAttribute()]
    public decimal Max { get; set; }

    [XmlAttribute()]
    public byte Scale { get; set; }

    [XmlAttribute()]
    public string PollerType { get; set; }
}
