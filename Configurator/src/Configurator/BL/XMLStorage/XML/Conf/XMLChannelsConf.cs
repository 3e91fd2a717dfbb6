/*
 * One Channels element of the _conf part, where each Channel child adds one channel setting.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Configurator.BL.XMLStorage.XML.Conf;

[Serializable]
[DesignerCategory("code")]
[XmlType(AnonymousType = true)]
public class XMLChannelsConf
{
    [XmlElement("Channel")]
    public XMLChannelConf[] Channel { get; set; }
}
