/*
 * Converts DateTime values by handing both directions to a parser chosen once in the constructor,
 * and Name reports that parser's class.
 */
using Lorlelia.Bus.AL.DataTypes.Internal;

namespace Lorlelia.Bus.AL.DataTypes;
public class BusDate : BBusTypeConverter<DateTime>
{
    private readonly IBusDateTimeParser _dateParser;

    public BusDate() : this(0, DateType.UnixTime) { }
    /// <summary>
    /// The date type overrides the base length: UnixTime always uses 4 bytes and WistDate uses 6,
    /// so len matters only for OctetDate, where it sets both the field length and the parser's
    /// length.
    /// </summary>
    public BusDate(ushort len, DateType dateType) : base(len)
    {
        switch (dateType)
        {
            case DateType.UnixTime:
                SetBaseLen(4);
                _dateParser = new BusUnixTimeParser();
                break;
            case DateType.OctetDate:
                SetBaseLen(len);
                _dateParser = new BusOctetDateParser(len, 16);
                break;
            case DateType.WistDate:
                SetBaseLen(6);
                _dateParser = new BusWistDateParser();
                break;
        }
    }

    public override Span<byte> ToBytes(DateTime tval)
    {
        return _dateParser.ToBytes(tval);
    }

    public override DateTime ToType(byte[] bytes, int offset, int length)
    {
        return _dateParser.ParseToType(bytes, offset, length);
    }

    public override string Name => "DateTime<" + _dateParser.GetType().Name + ">";
}
