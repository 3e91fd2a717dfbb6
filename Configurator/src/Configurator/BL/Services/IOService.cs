using Configurator.BL.Mapper;
using Configurator.BL.XMLStorage.FileStore;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models;

namespace Configurator.BL.Services;

/// <summary>
/// The IO table from the "_IOtable" part of a device system's description set.
/// </summary>
class IOService : IIOService
{
    private readonly IDriverStoreService _store;

    public IOService(IDriverStoreService store)
    {
        _store = store;
    }

    public async Task<List<IODevice>> GetIOs(string deviceSystem) =>
        (await _store.GetByDeviceSystem(deviceSystem) as LazyXML)?.IOs?.Select(MasterMapper.Map).ToList();
}
