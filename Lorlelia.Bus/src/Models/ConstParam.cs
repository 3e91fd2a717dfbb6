/*
 * Describes a parameter with a fixed string value: Func always reads null and ignores assignment.
 */
namespace Lorlelia.Bus.Models
{
    using System;

    public class ConstParam : Param
    {
        public override byte? Func { get => null; set {} }
        public string ConstValue { get; set; }

        public override string ToString()
        {
            return $"{RegAdress, 3} {LengthRegs, 3} {DataType,-10} {Name}  {Description}";
		}
    }
}
