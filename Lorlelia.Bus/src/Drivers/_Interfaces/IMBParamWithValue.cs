using Lorlelia.Bus.Converters.RS485;
using Lorlelia.Bus.Drivers.Interfaces;

namespace Lorlelia.Bus.Drivers._Interfaces;

/// <summary>
/// A Modbus parameter that decodes its values from reply data and encodes a value for a write.
/// </summary>
internal interface IMBParamWithValue
{
    IEnumerable<IParamValue> GetValues(MbData data);
    bool? GetValueAsBool(IParamValue paramValue) => throw new NotSupportedException();
    byte[] GetValueAsBytes(IParamValue paramValue) => throw new NotSupportedException();
}
