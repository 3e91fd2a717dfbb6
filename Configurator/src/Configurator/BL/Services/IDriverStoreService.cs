/*
 * Contract for stores of XML driver files keyed by store name: list files for every store or one,
 * look up a file by device system asynchronously, update a store or apply deletion results, and
 * subscribe to OnChangeStore.
 */
using Configurator.BL.Models;
using Configurator.Infrastructure.Models;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Configurator.BL.Services;
public interface IDriverStoreService {
    event EventHandler<ChangeStoreArgs> OnChangeStore;
    KeyValuePair<string, List<IXMLFile>>[] GetFiles();
    List<IXMLFile> GetFiles(string storeName);
    Task<IXMLFile> GetByDeviceSystem(string deviceSystem);
    bool UpdateStore(string storeName, string deviceSystem = null);
    bool UpdateStore(List<FileDeleteResult> results);
    bool Has(string storeName);
}
