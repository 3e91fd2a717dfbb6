namespace Lorlelia.Bus.Models.Enum;

/// <summary>Members in System.IO.Ports' order.</summary>
public enum Parity
{
    None,
    Odd,
    Even,
    Mark,
    Space
}

/// <summary>Members in System.IO.Ports' order: the index picks the stop bits.</summary>
public enum StopBits
{
    None,
    One,
    Two,
    OnePointFive
}
