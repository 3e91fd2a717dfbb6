/*
 * Turns the deserialized XML master configuration into domain models, walking the tree top-down:
 * master to sections, each section to its steps, and each step's channels to parameters. Every
 * level calls an overload of Map, and Select(Map) picks the overload from the element type. Enable
 * conditions fall back to an always-true expression when absent. IO device descriptions are copied
 * field by field, with their Enable mapped the same way.
 */
using Configurator.Infrastructure.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Configurator.BL.Mapper;

public static class MasterMapper {
    public static MasterParam Map(Configurator.BL.XMLStorage.XML.Master.XMLChannel xmlChannel) => new MasterParam() {
        Id = xmlChannel.Id,
        Alias = xmlChannel.Alias,
        IsBase = xmlChannel.IsBase,
    };

    public static MasterSection Map(Configurator.BL.XMLStorage.XML.Master.XMLSection xmlSection) => new MasterSection() {
        Name = xmlSection.Name,
        Enable = Map(xmlSection.Enable),
        Steps = xmlSection.Steps.Select(Map).ToList()
    };

    public static MasterStep Map(Configurator.BL.XMLStorage.XML.Master.XMLStep xmlStep) => new MasterStep() {
        Name = xmlStep.Name,
        Enable = Map(xmlStep.Enable),
        Params = xmlStep.Channels.Select(Map).ToList()
    };
    public static MasterXmlModel Map(Configurator.BL.XMLStorage.XML.Master.XMLMaster xmlMaster) {
        return new MasterXmlModel() {
            Sections = xmlMaster.Sections.Select(Map).ToList()
        };
    }

    /// <summary>
    /// A null Enable, or one with a null Expression, yields "(1==1)", which is always true, so an
    /// element with no condition counts as enabled; missing vars become an empty list.
    /// </summary>
    public static Enable Map(Configurator.BL.XMLStorage.XML.Master.XMLEnable xmlEnable) {
        if (xmlEnable == null) {
            return new Enable {
                Expression = "(1==1)",
                Vars = new List<string>()
            };
        }
        return new Enable() {
            Expression = xmlEnable.Expression ?? "(1==1)",
            Vars = xmlEnable.VarsArray ?? new List<String>()
        };
    }

    public static IODevice Map(Configurator.BL.XMLStorage.XML.IO.XMLIO io) {
        return new IODevice() {
            description = io.Description,
            enable = MasterMapper.Map(io.Enable),
            name = io.Name,
            parameter = io.Parameter,
            port = io.Port,
            portType = io.PortType,
            schemaName = io.SchemaName,
            signalType = io.SignalType,
            parameterTags = io.ParameterTags,
            tooltip = io.Tooltip,
        };
    }
}
