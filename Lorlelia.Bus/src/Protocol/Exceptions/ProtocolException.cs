namespace Lorlelia.Bus.Protocol.Exceptions;

public class ProtocolException : Exception
{
    public ProtocolException(string message) : base(message) { }
}

/// <summary>No complete reply within the timeout.</summary>
public class TimeoutException : ProtocolException
{
    public TimeoutException(string message) : base(message) { }
}

public class CRCException : ProtocolException
{
    public CRCException(string message) : base(message) { }
}

/// <summary>A request of a type the protocol does not take.</summary>
public class RequestException : ProtocolException
{
    public RequestException(string message) : base(message) { }
}
