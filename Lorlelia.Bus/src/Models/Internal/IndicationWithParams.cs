/*
 * Pairs one Param with one Indication in a plain internal holder.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;

namespace Lorlelia.Bus.Models.Internal
{
    internal class IndicationWithParams
    {
        public Param Param { get; set; }
        public Indication Indication { get; set; }
    }
}
