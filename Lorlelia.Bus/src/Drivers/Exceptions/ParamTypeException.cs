/*
 * Exception whose only constructor requires a message.
 */
namespace Lorlelia.Bus.Drivers.Exceptions;

public class ParamTypeException : Exception
{
    public ParamTypeException(string message) : base(message) { }
}
