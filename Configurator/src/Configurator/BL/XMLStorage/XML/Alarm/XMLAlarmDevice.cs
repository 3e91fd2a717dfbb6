/*
 * Root of the _alarm part: an element named Root with no namespace. DeviceSystem is a child
 * element, and each Alarms element adds one group.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Configurator.BL.XMLStorage.XML.Alarm;

[System.Serializable]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.Xml.Serialization.XmlRootAttribute(ElementName = "Root", Namespace = "", IsNullable = false)]
[DesignerCategory("code")]
public class XMLAlarmDevice
{
    public string DeviceSystem { get; set; }
    [System.Xml.Serialization.XmlElementAttribute("Alarms")]
    public XMLAlarms[] Alarms { get; set; }
}
