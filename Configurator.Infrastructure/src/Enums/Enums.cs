namespace Configurator.Infrastructure.Enums;

public enum AdapterStatus
{
    Connect,
    NoConnect
}

public enum ScanStatus
{
    Start,
    Add
}

/// <summary>Which device systems to list: all stored ones, or those of the controllers found.</summary>
public enum EnumStatus
{
    All,
    Found
}

/// <summary>Store state; a local and a server state are combined with |, Success being none.</summary>
[Flags]
public enum StoreUpdateStatus
{
    Success = 0,
    PartialSuccess = 1,
    NotFound = 2,
    InvalidToken = 4
}

public enum FileStates
{
    Local,
    Update,
    NotLoaded
}

public enum GetFileState
{
    Local,
    Cache
}
