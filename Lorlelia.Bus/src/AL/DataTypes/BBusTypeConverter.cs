using Lorlelia.Bus.Converters.RS485;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Models.Params;

namespace Lorlelia.Bus.AL.DataTypes;

/// <summary>
/// Base of the typed converters; the length is in bytes, Length16 in registers rounded up.
/// </summary>
public abstract class BBusTypeConverter<T> : IBusTypeConverter, IValueParser
{
    private ushort _len;

    protected BBusTypeConverter(ushort len)
    {
        _len = len;
    }

    protected void SetBaseLen(ushort len) => _len = len;

    public abstract string Name { get; }
    public ushort Length8 => _len;
    public ushort Length16 => (ushort)((_len + 1) / 2);

    public Type GetInternalType() => typeof(T);

    public abstract Span<byte> ToBytes(T tval);
    public abstract T ToType(byte[] bytes, int offset, int length);

    Span<byte> IBusTypeConverter.ToBytes(object val) => ToBytes((T)val);

    protected virtual string ValueFormat => null;

    IParamValue IValueParser.GetParamValue(string id, MbData data) =>
        ParamValue<T>.GetParamValue(id, ToType(data.Data, data.Offset, data.Length), ValueFormat);

    public override string ToString() => Name;
}

/// <summary>
/// Builds a typed parameter value from reply data.
/// </summary>
internal interface IValueParser
{
    IParamValue GetParamValue(string id, MbData data);
}
