/*
 * Holds a parameter's metadata for the IMetaParam interface: identifiers, type and writable flag
 * as strings, an untyped TypeMeta, options and an alarm flag; ChannelType is internal.
 */
using Configurator.Infrastructure.Models;
using System;

namespace Configurator.BL.Models;

public class MetaParam : IMetaParam {
    public string Id { get; set; }
    public string Circuit { get; set; }
    public string BrowseName { get; set; }
    public string GroupNumber { get; set; }
    public string Type { get; set; }
    public string Writeable { get; set; }
    public object TypeMeta { get; set; }
    public IParamOption Options { get; set; }
    public bool IsAlarm { get; set; }
    internal string ChannelType { get; set; }
}
