/*
 * Exception for driver failures, raised with or without a message.
 */
namespace Lorlelia.Bus.Drivers.Exceptions;

public class DriverException : Exception
{
    public DriverException() { }
    public DriverException(string message) : base(message) { }
}
