/*
 * Raised when a port fails to open or its link fails; the cause is kept as the inner exception.
 */
namespace Lorlelia.Bus.TL.Exceptions;

public class PortIOException : Exception
{
    public PortIOException(string message) : base(message) { }
    public PortIOException(string message, Exception inner) : base(message, inner) { }
}
