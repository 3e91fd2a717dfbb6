/*
 * One alarm as read by XmlSerializer. Name and Tooltip are attributes, and each ParameterTags
 * child element adds one string to the array.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Configurator.BL.XMLStorage.XML.Alarm;

[System.Serializable]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[DesignerCategory("code")]
public class XMLAlarm
{
    [XmlElement]
    public string[] ParameterTags { get; set; }
    [XmlAttribute]
    public string Name { get; set; }
    [XmlAttribute]
    public string Tooltip { get; set; }
}
