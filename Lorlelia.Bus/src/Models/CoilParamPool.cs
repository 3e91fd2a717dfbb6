/*
 * Groups coil parameters at consecutive addresses and splits one packed bit reply into their
 * values. Each member's bit index is its PNU minus the pool's PNU, which defaults to the first
 * member's PNU. GetValues extracts that bit and passes it, wrapped in a one-byte MbData, to the
 * member's own GetValues.
 */
using System.Collections.Generic;
using System.Linq;
using Lorlelia.Bus.Converters.RS485;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Drivers._Interfaces;

namespace Lorlelia.Bus.Models
{
	public class CoilParamPool : IParam, IMBParamWithValue, IPool
	{
		private ushort? _len;
		private ushort? _lenRegs;
		private ushort? _pnu;

		public ushort? PNU
		{
			get
			{
				_pnu ??= Params.First().PNU;
				return _pnu.Value;
			}
			set
			{
				_pnu = value;
			}
		}


		public string Id { get; set; } = nameof(CoilParamPool);
		public string Name { get; set; } = nameof(CoilParamPool);
		public string ValueType { get; set; } = nameof(CoilParamPool);
		public bool IsWriteble { get; set; }


		public virtual ushort Length
		{
			get
			{
				if (_len == null)
				{
					_len = (ushort)Params.Count();
				}

				return (ushort)_len;
			}
		}

		public virtual ushort LengthRegs => (ushort)((Length + 1) / 2);
		public IEnumerable<IParam> Params { get; set; }

		IEnumerable<IParamValue> IMBParamWithValue.GetValues(MbData data)
		{
			return Params.Select(p => (p, mb: p as IMBParamWithValue)).Where(p => p.mb != null).Select(p =>
				{
					var offset = ((int?)p.p.PNU - (int?)PNU);
					return (offset: (ushort)offset!, mb: p.mb!, p: p.p);
				}).SelectMany(p =>
				{
					var mb = p.mb;

					MbData bit = new MbData();
					// Bits are packed low bit first: offset 11 reads byte Offset+1, bit 3, and
					// yields 0 or 1.
					bit.Data = new byte[] { (byte)((data.Data[data.Offset + p.offset / 8] >> p.offset % 8) & 1) };
					bit.Offset = 0;
					bit.Length = 1;

					return mb.GetValues(bit);
				});
		}
	}
}
