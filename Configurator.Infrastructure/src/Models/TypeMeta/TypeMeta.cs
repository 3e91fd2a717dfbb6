/*
 * Type detail of a parameter: a number's unit, range and precision kept as text, an empty class
 * for booleans, and an enum's minimum with its choices of integer value and name.
 */
namespace Configurator.Infrastructure.Models.TypeMeta;

public class DeviceMetaNumber
{
    public string Unit { get; set; }
    public string Min { get; set; }
    public string Max { get; set; }
    public string Precision { get; set; }
}

public class DeviceMetaBool
{
}

public class DeviceMetaEnum
{
    public string Min { get; set; }
    /// <summary>
    /// Uses the same Item type as the JSON choices in DeviceMetaSelectParameter.
    /// </summary>
    public List<DeviceMetaSelectParameter.Item> Selects { get; set; }
}

/// <summary>An enum channel's choices, as JSON in its ValueDescription.</summary>
public class DeviceMetaSelectParameter
{
    public Choices Parameter { get; set; }

    public class Choices
    {
        public List<Item> Items { get; set; }
    }

    public class Item
    {
        public int Value { get; set; }
        public string Name { get; set; }
    }
}
