/*
 * Base description of a bus register parameter. Its byte and register lengths come from its
 * DataType converter, and ToString prints a fixed-width row of address, register count, type, name
 * and description.
 */
using Lorlelia.Bus.AL.DataTypes;

namespace Lorlelia.Bus.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Param
	{
		public string Name{ get; set; }
		public string Description { get; set; }
        public virtual byte? Func { get; set; }
		public ushort? RegAdress { get; set; }
		public byte[] Args { get; set; }
		public string Unit { get; set; }
		public short Scale { get; set; }

		/// <summary>
		/// Both length properties read DataType, so it must be set before either is used.
		/// </summary>
		public virtual ushort Length { get => DataType.Length8; }
		public virtual ushort LengthRegs { get => DataType.Length16; }
		public IBusTypeConverter DataType { get; set; }


        public override string ToString()
        {
            return $"{RegAdress, 3} {LengthRegs, 3} {DataType,-10} {Name}  {Description}";
		}

        protected static IEnumerable<T> AsEnumerable<T>(T t)
        {
            return Enumerable.Repeat(t, 1);
        }
	}
}
