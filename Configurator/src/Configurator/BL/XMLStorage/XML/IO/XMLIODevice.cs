using Configurator.BL.XMLStorage.XML.Master;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Configurator.BL.XMLStorage.XML.IO;

/// <summary>
/// Root of the "_IOtable" document: the device's inputs and outputs under "IOs".
/// </summary>
[Serializable]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
[XmlRoot(ElementName = "Root", Namespace = "", IsNullable = false)]
public class XMLIODevice
{
    public string DeviceSystem { get; set; }
    public IOList IOs { get; set; }

    public class IOList
    {
        [XmlElement("IO")]
        public XMLIO[] IO { get; set; }
    }
}

/// <summary>
/// One input or output: its terminal, signal and the parameter it is bound to.
/// </summary>
[Serializable]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class XMLIO
{
    [XmlAttribute]
    public string Name { get; set; }
    [XmlAttribute]
    public string Description { get; set; }
    [XmlAttribute]
    public string Port { get; set; }
    [XmlAttribute]
    public string PortType { get; set; }
    [XmlAttribute]
    public string SignalType { get; set; }
    [XmlAttribute]
    public string Parameter { get; set; }
    [XmlAttribute]
    public string SchemaName { get; set; }
    [XmlAttribute]
    public string Tooltip { get; set; }
    [XmlElement]
    public string[] ParameterTags { get; set; }
    [XmlElement("Enable")]
    public XMLEnable Enable { get; set; }
}
