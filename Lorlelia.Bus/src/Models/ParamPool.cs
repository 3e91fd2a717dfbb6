/*
 * Treats a group of parameters as one block of registers. LengthRegs spans from the lowest PNU to
 * the end of the highest param, and GetValues cuts the block's data into one window per param by
 * its PNU offset and gathers each param's values.
 */
using Lorlelia.Bus.Converters.RS485;
using Lorlelia.Bus.Drivers._Interfaces;
using Lorlelia.Bus.Drivers.Interfaces;

namespace Lorlelia.Bus.Models;

public class ParamPool : IParam, IMBParamWithValue, IPool
{
    public string Id { get; set; } = "ParamPool";
    public string Name { get; set; } = "ParamPool";
    private ushort? _pnu;
    private ushort? _len;
    private ushort? _lenRegs;

    /// <summary>
    /// Caches the first param's PNU on first read; GetValues measures each param's offset from it.
    /// </summary>
    public ushort? PNU { get => (ushort)(_pnu ?? (_pnu = Params.First().PNU)); set => _pnu = value; }

    public string ValueType => typeof(ParamPool).Name;

    public bool IsWriteble { get; set; }

    /// <summary>
    /// Reads only the cached register count, so it is 0 until LengthRegs has been read or
    /// SetLengthRegs was called.
    /// </summary>
    public virtual ushort Length => (ushort)((_lenRegs ?? 0) * 2);

    public virtual ushort LengthRegs => (ushort)(_lenRegs ?? (_lenRegs = GetLenRegs()));

    private ushort GetLenRegs()
    {
        if (Params == null || Params.Count() == 0) return 0;
        var o = Params.OrderBy(o => o.PNU);
        var first = o.First();
        var last = o.Last();

        // Gaps count: params at PNU 10 with 2 registers and PNU 14 with 1 register give 14 + 1 -
        // 10 = 5 registers.
        return (ushort)(last.PNU + last.LengthRegs - first.PNU);
    }

    public ParamPool SetLengthRegs(ushort? lenRegs)
    {
        // Overrides the computed span; passing null makes the next LengthRegs read compute it
        // again.
        _lenRegs = lenRegs;
        return this;
    }

    public IEnumerable<IParam> Params { get; set; }

    IEnumerable<IParamValue> IMBParamWithValue.GetValues(MbData data)
    {
        // Params without IMBParamWithValue are skipped. Example: pool PNU 10, param PNU 14 with 2
        // registers and data.Offset 3 give offset 3 + 4 * 2 = 11 and length 4 bytes.
        return Params.Select(p => (p, (p as IMBParamWithValue)))
            .Where(p => p.Item2 != null)
            .SelectMany(p => p.Item2.GetValues(
                new MbData()
                {
                    Data = data.Data,
                    Offset = (ushort)(data.Offset + (p.p.PNU - PNU) * 2),
                    Length = (ushort)(p.p.LengthRegs * 2)
                }));
    }

    /// <summary>
    /// A pool has no single value, so both conversions throw.
    /// </summary>
    public bool? GetValueAsBool(IParamValue paramValue)
    {
        throw new NotSupportedException();
    }

    public byte[] GetValueAsBytes(IParamValue paramValue)
    {
        throw new NotSupportedException();
    }
}
