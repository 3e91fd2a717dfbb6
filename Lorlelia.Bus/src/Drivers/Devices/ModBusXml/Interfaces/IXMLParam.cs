/*
 * Read-only shapes of a device description. A parameter pairs a group with a channel, and the
 * channel carries its id, types, name, Pnu, unit, whether it is writable, Min and Max, and how it
 * is polled. A channel configuration pairs a converter with settings per channel id.
 */
namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;

public interface IXMLParam
{
    IXMLGroup Group { get; }
    IXMLChanel Chanel { get; }
}

public interface IXMLGroup
{
    string GroupName { get; }
}

public interface IXMLChanel
{
    string Id { get; }
    string ParameterType { get; }
    string ChannelType { get; }
    string Name { get; }
    ushort Pnu { get; }
    string Unit { get; }
    bool Writable { get; }
    decimal Min { get; }
    decimal Max { get; }
    string ValueDescription { get; }
    PollerTypes PollerType { get; }
}

public interface IXMLChannelsConf
{
    IXMLChannelConverter Converter { get; }
    IXMLChannelConf Channel { get; }
}

public interface IXMLChannelConf
{
    string Id { get; }
    /// <summary>
    /// Default is nullable, so a channel may have no default at all.
    /// </summary>
    decimal? Default { get; }
    string IsImport { get; }
    string IsIO { get; }
    string IsMnemo { get; }
}

public interface IXMLChannelConverter
{
    string Type { get; }
    string VersionFrom { get; }
}

/// <summary>
/// How a channel is polled: cyclically, or as an event when its value changes (alarms).
/// </summary>
public enum PollerTypes
{
    Poller,
    Eventerbydelta
}
