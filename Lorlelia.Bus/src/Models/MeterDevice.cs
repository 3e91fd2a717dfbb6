/*
 * Extends Device with a global type and a date that only this assembly can set.
 */
using System;

namespace Lorlelia.Bus.Models
{
    public class MeterDevice : Device
    {
        public DevGlobalTypes DevGlobalType { get; set; }
        public DateTime DevDate { get; internal set; }
    }
}
