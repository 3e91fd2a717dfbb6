/*
 * A group of alarms in the _alarm part, where each Alarm child element becomes one entry.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Configurator.BL.XMLStorage.XML.Alarm;

[System.Serializable]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[DesignerCategory("code")]
public class XMLAlarms
{
    [System.Xml.Serialization.XmlElementAttribute("Alarm")]
    public XMLAlarm[] Alarm { get; set; }
}
