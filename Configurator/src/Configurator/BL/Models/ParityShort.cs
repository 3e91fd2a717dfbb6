/*
 * Pairs a short parity string with a parity, data-bit count and stop bits.
 */
using Lorlelia.Bus.Models.Enum;

namespace Configurator.BL.Models;
internal class ParityShort {
    public string ParityShortVal { get; set; }
    public Parity Parity { get; set; }
    public int DataBits { get; set; }
    public StopBits StopBits { get; set; }
}
