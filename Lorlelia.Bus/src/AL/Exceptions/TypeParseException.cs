/*
 * An exception type whose four constructors only forward an optional message and inner exception
 * to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Lorlelia.Bus.AL.Exceptions
{
    public class TypeParseException : Exception
    {
        public TypeParseException() { }
        public TypeParseException(string message) : base(message) { }
        public TypeParseException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores the exception from serialized data; the base class does the work.
        /// </summary>
        protected TypeParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
