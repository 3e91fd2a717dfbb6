/*
 * Data holder linking a named, scaled string value and its channel to a Device; Description can be
 * set only within this assembly.
 */
namespace Lorlelia.Bus.Models
{
    public class Indication
    {
        public Device Device { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public short Scale { get; set; }
        public string Value { get; set; }
        public int Chanel { get; set; }

        public object Description { get; internal set; }
    }
}
