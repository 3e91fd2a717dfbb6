using Lorlelia.Bus.Drivers.Interfaces;

namespace Lorlelia.Bus.Drivers._Interfaces;

/// <summary>
/// Adjacent parameters read with one request.
/// </summary>
public interface IPool
{
    IEnumerable<IParam> Params { get; set; }
}
