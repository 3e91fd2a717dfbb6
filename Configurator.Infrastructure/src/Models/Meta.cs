/*
 * Parameter descriptions and values: IMetaParam gives a parameter's id, group, type and
 * writability, with type detail as an untyped object and options that include an Enable rule;
 * ValueParam carries one value read from or written to a device.
 */
namespace Configurator.Infrastructure.Models;

/// <summary>A parameter's description for the user interface.</summary>
public interface IMetaParam
{
    string Id { get; }
    string Circuit { get; }
    string BrowseName { get; }
    string GroupNumber { get; }
    string Type { get; }
    string Writeable { get; }
    object TypeMeta { get; }
    IParamOption Options { get; }
    bool IsAlarm { get; }
}

public interface IParamOption
{
    string Pnu { get; }
    string DefaultValue { get; }
    bool IsImport { get; }
    bool IsIO { get; }
    bool IsMnemo { get; }
    IEnable Enable { get; }
}

/// <summary>When a parameter, step or section is enabled: an expression over variables.</summary>
public interface IEnable
{
    string Expression { get; }
    List<string> Vars { get; }
}

public class Enable : IEnable
{
    public string Expression { get; set; }
    public List<string> Vars { get; set; }
}

public class ValueParam
{
    public string Id { get; set; }
    public string Value { get; set; }
    public string Last_changed { get; set; }
    /// <summary>
    /// Program's write command fills only Id and Value, leaving Last_changed and Ts unset.
    /// </summary>
    public long Ts { get; set; }
}
