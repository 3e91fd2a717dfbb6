/*
 * Wizard model: sections hold steps, steps hold parameters, and each section and step carries its
 * own Enable rule; IODevice is one row of the IO table.
 */
namespace Configurator.Infrastructure.Models;

public class MasterParam
{
    public string Id { get; set; }
    public string Alias { get; set; }
    public bool IsBase { get; set; }
}

public class MasterStep
{
    public string Name { get; set; }
    public Enable Enable { get; set; }
    public List<MasterParam> Params { get; set; }
}

public class MasterSection
{
    public string Name { get; set; }
    public Enable Enable { get; set; }
    public List<MasterStep> Steps { get; set; }
}

/// <summary>
/// Built by MasterService through MasterMapper from a description set's master sections.
/// </summary>
public class MasterXmlModel
{
    public List<MasterSection> Sections { get; set; }
}

/// <summary>One row of a device's IO table.</summary>
public class IODevice
{
    /// <summary>
    /// Program serializes with default naming, so these JSON keys stay lower-case as written.
    /// </summary>
    public string name { get; set; }
    public string description { get; set; }
    public string port { get; set; }
    public string portType { get; set; }
    public string signalType { get; set; }
    public string parameter { get; set; }
    public string[] parameterTags { get; set; }
    public string schemaName { get; set; }
    public string tooltip { get; set; }
    public Enable enable { get; set; }
}
