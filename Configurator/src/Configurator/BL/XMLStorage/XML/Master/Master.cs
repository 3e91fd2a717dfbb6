/*
 * Describes the layout of a master configuration. A Master root holds a DeviceSystem element and a
 * Sections list. Each section and each step has a name attribute and an Enable element with an
 * expression and its variables. XmlArray with XmlArrayItem makes each list a wrapper element, such
 * as Sections, that holds repeated item elements, such as Section. Steps list channels by Id, with
 * an IsBase flag and an alias read from the attribute spelled alliace.
 */
using System.Xml.Serialization;


namespace Configurator.BL.XMLStorage.XML.Master;

[XmlRoot("Master")]
public class XMLMaster
{
    [XmlElement("DeviceSystem")]
    public string DeviceSystem { get;set; }

    [XmlArray("Sections"),XmlArrayItem("Section")]
    public List<XMLSection> Sections { get;set; }

}

public class XMLSection
{

    [XmlAttribute("name")]
    public string Name { get;set; }

    [XmlElement("Enable")]
    public XMLEnable Enable { get; set; }

    [XmlArray("Steps"), XmlArrayItem("Step")]
    public List<XMLStep> Steps { get; set; }
}

public class XMLEnable
{
    [XmlAttribute("expression")]
    public string Expression { get; set; }

    [XmlIgnore]
    public List<string> VarsArray { get; set; }

    [XmlAttribute("vars")]
    public string Vars
    {
        // An unset VarsArray is written as an empty list.
        get => string.Join(", ", VarsArray ?? new List<string>());
        // Splits only on a comma followed by a space, so "a, b" gives two entries while "a,b"
        // stays one; empty pieces are dropped.
        set => VarsArray = value.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }
}

public class XMLStep
{

    [XmlAttribute("name")]
    public string Name { get;set; }

    [XmlElement("Enable")]
    public XMLEnable Enable { get; set; }
    
    [XmlArray("Channels"), XmlArrayItem("Channel")]
    public List<XMLChannel> Channels { get; set; }
}

public class XMLChannel
{
    [XmlAttribute("Id")]
    public string Id { get; set; }

    [XmlAttribute("IsBase")]
    public bool IsBase { get; set; }

    [XmlAttribute("alliace")]
    public string Alias { get; set; }
}
