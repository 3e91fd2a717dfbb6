/*
 * Describes one parameter whose sizes and value type come from its bus type converter. Values are
 * read from bus data only when the converter can parse them; writing turns the text value into
 * bytes, through a custom converter or by first converting the text to the converter's internal
 * type.
 */
using Lorlelia.Bus.AL.DataTypes;
using Lorlelia.Bus.Drivers._Interfaces;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Models.Params;
using System.Globalization;

namespace Lorlelia.Bus.Models;

public class SimpleParam : IParam, IMBParamWithValue
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public ushort? PNU { get; set; }


    public string ValueType => TypeConverter.GetInternalType().Name;

    public bool IsWriteble { get; set; }

    public IBusTypeConverter TypeConverter { get; set; }

    public ushort Length => TypeConverter.Length8;

    public ushort LengthRegs => TypeConverter.Length16;

    IEnumerable<IParamValue> IMBParamWithValue.GetValues(Converters.RS485.MbData data)
    {
        // Null data, or a converter that is not a parser, yields an empty sequence rather than an
        // error.
        if (data == null) yield break;

        if (TypeConverter is IValueParser parser) yield return parser.GetParamValue(Id, data);
    }

    bool? IMBParamWithValue.GetValueAsBool(IParamValue pval)
    {
        // A typed bool is used directly; otherwise all-digit text maps non-zero to true, so "2" is
        // true and "0" false.
        if (pval is ParamValue<bool> p) return p.ValueT;

        var val = pval.Value.Trim();

        if (val.Length > 0 && char.IsDigit(val[0]))
        {
            // Text such as "1a" gives null, as do digit strings too large for int.
            if (!val.All(c => char.IsDigit(c))) return null; //error
            if (!int.TryParse(val, out var valInt)) return null; //error
            return valInt != 0;
        }
        // Text not starting with a digit must parse as true or false, ignoring case; "-1" gives
        // null.
        if (!bool.TryParse(val, out var valBool)) return null; //error
        return valBool;
    }

    byte[] IMBParamWithValue.GetValueAsBytes(IParamValue paramValue)
    {
        if (TypeConverter is ICustomConverter custom)
        {
            return custom.AsBytes(paramValue.Value);
        }
        // The text is parsed with invariant culture, so the decimal separator is a dot regardless
        // of machine settings.
        return TypeConverter.ToBytes(Convert.ChangeType(paramValue.Value, TypeConverter.GetInternalType(), CultureInfo.InvariantCulture)).ToArray();
    }
}
