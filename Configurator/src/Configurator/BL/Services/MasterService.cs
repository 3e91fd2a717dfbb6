/*
 * Looks up the description set of a device system in the driver store and maps its master sections
 * into a wizard model; a missing set, a set that is not a LazyXML, or one without sections gives
 * null.
 */
using Configurator.BL.Mapper;
using Configurator.BL.XMLStorage.FileStore;
using Configurator.BL.XMLStorage.XML.Master;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models;

namespace Configurator.BL.Services;

/// <summary>
/// The setup wizard from the "_master" part of a device system's description set.
/// </summary>
class MasterService : IMasterService
{
    private readonly IDriverStoreService _store;

    public MasterService(IDriverStoreService store)
    {
        _store = store;
    }

    public async Task<MasterXmlModel> GetMaster(string deviceSystem)
    {
        var sections = (await _store.GetByDeviceSystem(deviceSystem) as LazyXML)?.MasterSection;
        return sections == null ? null : MasterMapper.Map(new XMLMaster { DeviceSystem = deviceSystem, Sections = sections });
    }
}
