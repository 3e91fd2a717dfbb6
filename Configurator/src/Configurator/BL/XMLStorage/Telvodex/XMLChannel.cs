/*
 * Binds one channel element of a device XML and exposes it through the driver library's IXMLChanel
 * interface. It has the same attributes as the Models channel, except that Min is a decimal and
 * PollerType is held as a PollerTypes enum. XmlSerializer reads and writes that enum through the
 * string property PollerTypeStr.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;


namespace Configurator.BL.XMLStorage.Telvodex;

[Serializable]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class XMLChannel : IXMLChanel
{
    public string ValueDescription { get; set; }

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

    [XmlAttribute()]
    public decimal Min { get; set; }

    [XmlAttribute()]
    public decimal Max { get; set; }

    [XmlAttribute()]
    public byte Scale { get; set; }

    /// <summary>
    /// Excluded from serialization, so the PollerType attribute comes only from PollerTypeStr.
    /// </summary>
    [XmlIgnore]
    public PollerTypes PollerType { get; set; }

    [XmlAttribute("PollerType")]
    public string PollerTypeStr
    {
        get => PollerType.ToString();
        set
        {
            // A missing or empty attribute gives the enum's default value. Any other text must
            // match a member name with exact case, because ignoreCase is false, or Enum.Parse
            // throws.
            if (String.IsNullOrEmpty(value))
                PollerType = default;
            else
                PollerType = (PollerTypes)Enum.Parse(typeof(PollerTypes), value, false);
        }
    }
}
