/*
 * Abstract base for device families that talk Modbus and are described by registered XML files.
 * Derived classes supply scanning, single-parameter read and write, and device functions. The base
 * builds list and whole-device reads and list writes by repeating those single operations. It also
 * fetches the shared ModBusProtocol lazily on first use.
 */
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Models;
using Lorlelia.Bus.Protocol.ModBus;


namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Discovery
{

    internal abstract class BDevFamily:IDevFamily, IDeviceType
    {
        private ModBusProtocol? _modBusProtocol;
        protected const int MODBUS_READ_TIMEOUT = 400;

        public abstract IDevice? Scan(TL.IPort port,int adress);
        public abstract IEnumerable<IParamValue>? ReadSingle(IDevice device, IParam pid);
        public abstract bool WriteSingle(IDevice dev, IParamValue pval);
        public virtual string Name => GetType().Name;

        protected ModBusProtocol ModBusProtocol
        {
            get
            {
                // Obtained from BusFactory on the first access and cached, so later accesses reuse
                // the same instance.
                return (_modBusProtocol ??= BusFactory.Singleton.GetProtocol<ModBusProtocol>());
            }
        }
        protected readonly List<IXMLFile> _xml = new();

        
        public IXMLFile[] Files => _xml.ToArray();

        public virtual IDevFamily RegisterXML(IXMLFile xml)
        {
            if (xml is null)
                return this;
            // A null file is ignored. A file whose DeviceSystem is already registered is skipped.
            // Both overloads return this so calls can be chained.
            if (_xml.Find(x => x.DeviceSystem == xml.DeviceSystem) is null)
                _xml.Add(xml);
            return this;
        }
        public virtual IDevFamily RegisterXML(IEnumerable<IXMLFile> xmls)
        {
            // Unlike the single overload, this adds every file without checking DeviceSystem, so
            // duplicates can enter the list.
            if (xmls != null)
                _xml.AddRange(xmls);
            return this;
        }

        public virtual IEnumerable<IParamValue>? ReadList(IDevice dev, ICollection<IParam> pids)
        => pids?.SelectMany(p=>ReadSingle(dev, p) ?? Enumerable.Empty<IParamValue>());

        public virtual IEnumerable<IParamValue>? ReadAll(IDevice dev)
        => ReadList(dev, dev.Params);

        public virtual IEnumerable<bool>? WriteList(IDevice dev, ICollection<IParamValue> pvals)
        => pvals.Select(p=>WriteSingle(dev,p));
        public abstract IEnumerable<string>? GetFuncList(IDevice device);
        public abstract DeviceFuncResault ResetAlarms(IDevice device);
        public abstract DeviceFuncResault ResetToDefault(IDevice device);
        public abstract DeviceFuncResault SyncTime(IDevice device, DateTime? dateTime = null);
    }
}
