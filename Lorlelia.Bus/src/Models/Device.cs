/*
 * Plain data holder for a bus device's identity strings, primary address and 64-bit status value,
 * with no behaviour of its own.
 */
namespace Lorlelia.Bus.Models
{
    using System;

    public class Device
    {
        public byte PrimaryAdress { get; set; }
        public string SerialNumber { get; set; }
        public string DevType { get; set; }
        public string DevSystem { get; set; }
        public string Manufact { get; set; }
        public string Version { get; set; }
        public ulong Status { get; set; }
    }
}
