/*
 * Maps type names to byte converters: the integer types use ByteOrder.LittelEnding, FLOAT gets the
 * byte-reversing float converter and BOOLEAN the one-byte bool.
 */
using Lorlelia.Bus.AL.DataTypes;

namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Discovery;

public static class ECL3ParamTypeFactory
{
    /// <summary>
    /// Entries hold factory functions, not instances, so every lookup returns a new converter. Keys
    /// use the default comparer, so "int16" does not match "INT16".
    /// </summary>
    private static readonly Dictionary<string, Func<IBusTypeConverter>> _types = new()
    {
        { "BOOLEAN", GetBoolType },
        { "INT8", GetInt8Type },
        { "UINT8", GetUInt8Type },
        { "INT16", GetInt16Type },
        { "UINT16", GetUInt16Type },
        { "INT32", GetInt32Type },
        { "UINT32", GetUInt32Type },
        { "FLOAT", GetFloatType },
    };

    private static IBusTypeConverter GetFloatType()
    {
        return new BusFloat_EEE754();
    }

    private static IBusTypeConverter GetInt8Type()
    {
        return new BusInt<sbyte>(ByteOrder.LittelEnding);
    }

    private static IBusTypeConverter GetUInt8Type()
    {
        return new BusInt<byte>(ByteOrder.LittelEnding);
    }

    private static IBusTypeConverter GetInt16Type()
    {
        return new BusInt<short>(ByteOrder.LittelEnding);
    }

    private static IBusTypeConverter GetUInt16Type()
    {
        return new BusInt<ushort>(ByteOrder.LittelEnding);
    }

    private static IBusTypeConverter GetInt32Type()
    {
        return new BusInt<int>(ByteOrder.LittelEnding);
    }

    private static IBusTypeConverter GetUInt32Type()
    {
        return new BusInt<uint>(ByteOrder.LittelEnding);
    }

    private static IBusTypeConverter GetBoolType()
    {
        return new BusBool();
    }

    /// <summary>
    /// Returns null for a name missing from the table; a null channelType makes TryGetValue throw
    /// ArgumentNullException.
    /// </summary>
    internal static IBusTypeConverter GeTypeConverter(string channelType)
    {
        if (!_types.TryGetValue(channelType, out var type))
        {
            return null;
        }
        return type();
    }
}
