/*
 * Joins parameter values into one string with no separator, showing ushort values as version
 * digits.
 */
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Models.Params;

namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Discovery;

public static class ECL3FamilyExt
{
    public static string AsString(this IEnumerable<IParamValue> paramValues)
    {
        return String.Join("", paramValues.Select(p => p.Value));
    }

    public static string AsVersionString(this IEnumerable<IParamValue> paramValues)
    {
        return String.Join("", paramValues.Select(p =>
        {
            if (p is ParamValue<ushort> pv)
                return pv.ValueT.AsVersionString();
            return p.Value;
        }
        ));
    }

    /// <summary>
    /// Each byte becomes two decimal digits, high byte first: 0x0102 gives "0102" and 0x0A0B gives
    /// "1011".
    /// </summary>
    public static string AsVersionString(this ushort pv)
    {
        return $"{(pv >> 8) & 0xff:d2}{pv & 0xff:d2}";
    }
}
