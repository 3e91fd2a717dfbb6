/*
 * Defines an exception type that adds no fields or behavior and only forwards the standard
 * Exception constructors to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Configurator.Infrastructure.Exceptions
{
    public class DeviceNotExistExeption : Exception
    {
        public DeviceNotExistExeption() { }
        public DeviceNotExistExeption(string message) : base(message) { }
        public DeviceNotExistExeption(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Serialization constructor; the base restores all state because this type adds no fields.
        /// </summary>
        protected DeviceNotExistExeption(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
