/*
 * Holds one named, numbered group of channels, with each Channel child element becoming one array
 * entry and no wrapping element around them.
 */
using System.ComponentModel;
using System.Xml.Serialization;


namespace Configurator.BL.XMLStorage.Models;

[Serializable]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class XMLGroup
{
    [XmlElement("Channel")]
    public XMLChannel[] Channel { get; set; }

    [XmlAttribute()]
    public string GroupName { get; set; }

    [XmlAttribute()]
    public byte GroupNo {get;set;}
}
