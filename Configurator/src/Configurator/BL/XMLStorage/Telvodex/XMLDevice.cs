/*
 * Root element of a device description, named Root with no namespace. The device fields are child
 * elements, and each Group child element is read into the array of groups from this namespace,
 * whose channels carry the enum poller type.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;

using System.ComponentModel;
using System.Xml.Serialization;


namespace Configurator.BL.XMLStorage.Telvodex;

[Serializable]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
[XmlRoot(ElementName = "Root", Namespace = "", IsNullable = false)]
public class XMLDevice
{
    public string DeviceType { get; set; }

    public string DeviceSystem { get; set; }


    public string DeviceTypeName { get; set; }

    public byte DeviceGroupType { get; set; }

    public string DeviceGenericName { get; set; }

    public string DeviceClass { get; set; }

    [XmlElement("Group")]
    public XMLGroup[] Group { get; set; }
}
