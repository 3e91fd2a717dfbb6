/*
 * Root of the _conf part. It shares the element name Root with the alarm part, so the type is
 * chosen by which part is read. ShowAddress stays as text, and LazyXML compares it with "yes".
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Configurator.BL.XMLStorage.XML.Conf;

[System.Serializable]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(ElementName = "Root", Namespace = "", IsNullable = false)]
public class XMLConfDevice
{
    public string DeviceSystem { get; set; }
    public string ShowAddress { get; set; }
    [System.Xml.Serialization.XmlElementAttribute("Channels")]
    public XMLChannelsConf[] Channels { get; set; }
}
