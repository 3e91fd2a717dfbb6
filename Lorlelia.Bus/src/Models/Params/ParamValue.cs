using Lorlelia.Bus.Drivers.Interfaces;
using System.Globalization;

namespace Lorlelia.Bus.Models.Params;

/// <summary>
/// Value renders ValueT through Format with invariant culture; setting Value parses back with
/// Convert.ChangeType, also with invariant culture.
/// </summary>
internal class ParamValue<T> : IParamValue
{
    public string Id { get; set; }
    public string Value
    {
        get => string.Format(CultureInfo.InvariantCulture, "{0:" + Format + "}", ValueT);
        set => ValueT = Parse(value);
    }
    public string? Format { get;  set; }

    private T Parse(string value)
    {
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public T ValueT { get; set; }

    internal static ParamValue<T> GetParamValue(string id, T value, string format = null)
    {
        return new ParamValue<T>()
        {
            Id = id,
            ValueT = value,
            Format = format
        };
    }
}

public class ParamValue : IParamValue
{
    public string Id { get; set; }
    public string Value { get ; set ; }
}
