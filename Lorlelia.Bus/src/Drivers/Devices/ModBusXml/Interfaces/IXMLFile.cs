namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;

/// <summary>
/// One device description: the device system it is for, its channels and their configuration.
/// </summary>
public interface IXMLFile
{
    string DeviceType { get; }
    string DeviceSystem { get; }
    bool ShowAddress { get; }
    IXMLParam[] Chanels { get; }
    IXMLChannelsConf[] ChannelsConf { get; }
}
