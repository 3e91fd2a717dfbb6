/*
 * Manages one bus connection at a time and runs device discovery, parameter metadata, reads,
 * writes and device functions over it. SetPort builds a port from client arguments and wraps it in
 * a converter and a TaskOrder queue. GetInfoDevices scans addresses and keeps the found devices,
 * which DeviceById later looks up. Reads, writes and device functions are queued as commands and
 * awaited by polling a completion flag every 500 ms. Value mapping depends on the metadata stored
 * by the last GetMetaParams call. When reads keep coming back empty, or the port closes,
 * PortClosed tears down the queue and clears the device list.
 */
using Configurator.BL.Models;
using Configurator.BL.Services.TaskManager;
using Configurator.BL.XMLStorage.XML.Conf;
using Configurator.BL.XMLStorage.XML.Master;
using Configurator.Infrastructure.Enums;
using Configurator.Infrastructure.Exceptions;
using Configurator.Infrastructure.Helpers;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models;
using Configurator.Infrastructure.Models.Port;
using Configurator.Infrastructure.Models.TypeMeta;
using Lorlelia.Bus.Drivers.Converters;
using Lorlelia.Bus.Drivers.Converters.Events;
using Lorlelia.Bus.Drivers.Converters.RS485;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Models;
using Lorlelia.Bus.Models.Enum;
using Lorlelia.Bus.Models.Params;
using Lorlelia.Bus.TL;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Text.Json.Serialization;
using TaskManager;
using Parity = Lorlelia.Bus.Models.Enum.Parity;
using StopBits = Lorlelia.Bus.Models.Enum.StopBits;
using SerialPort = Lorlelia.Bus.TL.SerialPort;
using ElfinPortArgs = Configurator.Infrastructure.Models.Port.ElfinPortArgs;

namespace Configurator.BL.Services
{
    /// <summary>
    /// Holds the current port, converter, task queue and discovered devices as instance state, so
    /// each SetPort call replaces the connection that every other method uses.
    /// </summary>
    public class DeviceService : IDeviceService
    {

        /// <summary>
        /// Parity shorthand is data bits, parity letter and stop bits, as in "8N1". The list is
        /// static and is shared by all instances; GetParityShort appends newly parsed codes to it.
        /// </summary>
        private static List<ParityShort> _parityShorts = new List<ParityShort>()
        {
            new ParityShort(){ParityShortVal= "8N1", Parity=Parity.None, StopBits=StopBits.One, DataBits=8},
            new ParityShort(){ParityShortVal= "8O1", Parity=Parity.Odd, StopBits=StopBits.One, DataBits=8},
            new ParityShort(){ParityShortVal= "8E1", Parity=Parity.Even, StopBits=StopBits.One, DataBits=8}
        };

        private const int ORDER_CICLE = 1000;
        /// <summary>
        /// CheckRead closes the port once consecutive empty reads exceed this count, which happens
        /// on the fourth empty read.
        /// </summary>
        private const int MAX_FAIL_TRIES = 3;

        /// <summary>
        /// Set by SetPort and closed when a new port replaces it.
        /// </summary>
        private IPort? _port;
        private BRS485Converter? _converter;
        /// <summary>
        /// Filled by GetInfoDevices and set to null by PortClosed and Dispose, so DeviceById fails
        /// until a new scan runs.
        /// </summary>
        private List<IDevice?>? _devices;
        /// <summary>
        /// Metadata from the most recent GetMetaParams call; MapParamValues joins read values
        /// against it.
        /// </summary>
        private List<MetaParam>? _params;
        private CancellationTokenSource _cts;

        private ILoggerFactory _loggerFactory;
        private ILogger _logger;

        private IDriverStoreService _driverStoreService;
        /// <summary>
        /// One queue per port. PortClosed sets it to null, which the wait loops in ReadValues and
        /// RunDeviceFunc check so they can stop.
        /// </summary>
        private TaskOrder? _portOrder;
        public event EventHandler DisconnectEvent;
        public event EventHandler<ScanEventArgs> ScanEvent;
        /// <summary>
        /// Maps upper-cased channel types without an underscore to the array type names put in
        /// MetaParam.Type. For example, "IntArray" becomes "INTARRAY" and then "INT_ARRAY". Types
        /// not listed pass through upper-cased.
        /// </summary>
        private Dictionary<string, string> _type = new Dictionary<string, string>()
        {
            {"BOOLARRAY", "BOOL_ARRAY"},
            {"BOOLEANARRAY", "BOOL_ARRAY"},
            {"DOUBLEARRAY", "DOUBLE_ARRAY"},
            {"ENUMARRAY", "ENUM_ARRAY"},
            {"INTARRAY", "INT_ARRAY"},
            {"FLOATARRAY", "FLOAT_ARRAY"},
            {"STRINGARRAY", "STRING_ARRAY"},
        };
        /// <summary>
        /// Counts consecutive empty reads. It is reset to zero by any non-empty read and by
        /// PortClosed.
        /// </summary>
        private volatile int _failTries = 0;

        public DeviceService(ILoggerFactory loggerFactory, IDriverStoreService ds)
        {
            _loggerFactory = loggerFactory;
            _driverStoreService = ds;
            _logger = loggerFactory.CreateLogger<DeviceService>();
        }

        /// <summary>
        /// Describes three connection kinds for the client. Only the serial entry lists the OS
        /// serial port names, sorted alphabetically.
        /// </summary>
        public async Task<List<object>?> GetPortOptions()
        {
            return new List<object>()
            {
                new
                {
                    key = "serial",
                    port = System.IO.Ports.SerialPort.GetPortNames().OrderBy(s=>s),
                    baudrate= new int[] { 38400, 2400, 4800, 9600, 19200, 57600, 115200 },
                    parity = new string[]{"8E1", "8N1", "8O1"},
                },
                new {
                    key = "connect",
                    baudrate= new int[] { 38400, 2400, 4800, 9600, 19200, 57600, 115200 },
                    parity = new string[]{"8E1", "8N1", "8O1"}
                },
                new {
                    key = "net",
                    type = "string",
                    port = 0
                }
            };
        }




        /// <summary>
        /// Known codes are returned from the shared list. Any other code is parsed from its first
        /// three characters: a digit for data bits, a letter matched to the first Parity member
        /// whose name starts with it, and a digit used as an index into the StopBits values. For
        /// example, "7E2" gives 7 data bits, the Parity member starting with 'E', and the StopBits
        /// value at index 2. An unmatched letter yields the default Parity, while a code shorter
        /// than three characters or with a non-digit throws.
        /// </summary>
        ParityShort GetParityShort(string parity)
        {
            var p = _parityShorts.FirstOrDefault(p => p.ParityShortVal == parity);
            if (p != null)
            {
                return p;
            }

            var ps = new ParityShort()
            {
                ParityShortVal = parity,
                Parity = Enum.GetValues(typeof(Parity)).Cast<Parity>().FirstOrDefault(f => f.ToString().StartsWith(parity[1])),
                DataBits = Convert.ToInt32(parity[0].ToString()),
                StopBits = (StopBits)Enum.GetValues(typeof(StopBits)).GetValue(Convert.ToInt32(parity[2].ToString()))
            };

            // Caches the parsed code so a later call with the same string reuses this entry.
            _parityShorts.Add(ps);
            return ps;
        }

        /// <summary>
        /// Each overload builds the matching IPort from the model arguments and delegates to
        /// SetPort(IPort).
        /// </summary>
        public async Task SetPort(PortModel<SerialPortArgs> model)
        {
            await SetPort(CreatePortSerial(model.args));
        }

        public async Task SetPort(PortModel<ElfinPortArgs> model)
        {
            await SetPort(CreatePortElfin(model.args));
        }
        
        public async Task SetPort(PortModel<NetPortArgs> model)
        {
            await SetPort(CreatePortNet(model.args));
        }


        /// <summary>
        /// Closes any previous port before switching. A null port leaves the service without a new
        /// converter or queue. Otherwise the converter must initialize, or an exception is thrown
        /// and no new queue is created.
        /// </summary>
        public Task SetPort(IPort port)
        {
            _port?.Close();
            _port = port;
            if (_port == null)
            {
                return Task.CompletedTask;
            }
            // Subscribing here makes a port closure tear down the queue and device list through
            // PortClosed.
            _port.Closed += PortClosed;

            _converter = new BRS485Converter()
            {
                Port = _port,
                LoggerFactory = _loggerFactory
            };
            if (!_converter.Initialize())
            {
                throw new Exception("Port not init");
            }

            // A fresh queue per port, with ReadAggregation set on it.
            _portOrder = new TaskOrder(ORDER_CICLE);
            _portOrder.SetAgregator(new ReadAggregation(), true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises DisconnectEvent first, then disposes the queue and sets it to null so pending
        /// wait loops exit. Clearing _devices forces a rescan. CheckRead also calls this method
        /// when too many reads fail.
        /// </summary>
        private void PortClosed(object? sender, EventArgs e)
        {
            DisconnectEvent?.Invoke(this, EventArgs.Empty);
            _portOrder?.Dispose();
            _portOrder = null;
            _failTries = 0;
            _port?.Close();
            _converter?.Dispose();
            _devices = null;
        }

        /// <summary>
        /// Returns null when no port is set. Scan progress is forwarded as ScanEvent only if
        /// someone is subscribed, and the handlers are always detached in finally, even when the
        /// scan is cancelled or throws. For example, start 1 and end 10 scans 10 addresses.
        /// </summary>
        public async Task<IList<DeviceInfoModel>?> GetInfoDevices(int start, int end, CancellationToken token)
        {
            if (_converter == null) return null;

            // Maps each device system to a driver file, keeping the first file when several share
            // a system.
            var files = _driverStoreService.GetFiles()
                .SelectMany(s => s.Value)
                .Where(w => w.DeviceSystem != null)
                .GroupBy(k => k.DeviceSystem)
                .ToDictionary(k => k.Key, v => v.First());

            EventHandler<StartScanArgs> onStart = (e, a) =>
            {
                ScanEvent.Invoke(this, new ScanEventArgs()
                {
                    Status = ScanStatus.Start,
                    Address = a.Adress,
                });
            };
            EventHandler<ScanResaultArgs> onResult = (e, a) =>
            {
                ScanEvent.Invoke(this, new ScanEventArgs()
                {
                    Status = ScanStatus.Add,
                    Address = a.Address,
                    Device = GetDeviceInfo(a.Device, files),
                });
            };
            if (ScanEvent != null)
            {
                _converter.StartScanEvent += onStart;
                _converter.ScanResaultEvent += onResult;
            }

            try
            {
                // Runs the blocking Discovery off the caller and stores its result for later
                // DeviceById lookups.
                await Task.Run(() => _devices = _converter?.Discovery(start, end - start + 1, token).ToList(), token);
            }
            finally
            {
                _converter.StartScanEvent -= onStart;
                _converter.ScanResaultEvent -= onResult;
            }

            // Null devices map to null entries, so the returned list may contain nulls.
            return _devices.Select(d => GetDeviceInfo(d, files)).ToList();
        }

        /// <summary>
        /// EnablePNU is true only when a file map is given, it contains the device's system, and
        /// that file has ShowAddress set. GetDeviceById passes null, so it always gets false.
        /// </summary>
        DeviceInfoModel? GetDeviceInfo(IDevice? device, Dictionary<string, IXMLFile>? files)
        {
            if (device == null)
            {
                return null;
            }

            var showAddress = files?.TryGetValue(device.DeviceInfo.DeviceSystem, out var file) == true && file.ShowAddress;

            return new DeviceInfoModel
            {
                DeviceSystem = device.DeviceInfo.DeviceSystem,
                DeviceType = device.DeviceInfo.DeviceType,
                SerialNumber = device.DeviceInfo.Id,
                NetworkAddress = device.DeviceInfo.Address.ToString(),
                Driver = device.DeviceInfo.DriverName,
                Resource = _port?.Id,
                IsOnline = GetStatus(device.Status),
                Version = GetVersionFromSystem(device.DeviceInfo.DeviceSystem),
                Options = new DeviceOptions
                {
                    EnablePNU = showAddress,
                }
            };
        }


        /// <summary>
        /// Converts the driver status text into the numeric code sent to clients; any unrecognized
        /// status reports "0", the same as Offline.
        /// </summary>
        private string GetStatus(string status)
        {
            return status switch
            {
                "Online" => "1",
                "Error" => "4",
                "NoXMLFile" => "3",
                "Offline" => "0",
                _ => "0",
            };
        }


        /// <summary>
        /// Returns null when the driver store has no entry for the system. Each channel is paired
        /// with the configuration of the same channel id. Channels without an XMLChannelConf become
        /// null entries, which stay in the list and are skipped by MapParamValues.
        /// </summary>
        public async Task<IList<IMetaParam>?> GetMetaParams(string deviceSystem)
        {
            var device = await _driverStoreService.GetByDeviceSystem(deviceSystem);
            if (device == null)
            {
                return null;
            }

            var metaData = device.Chanels.Select(s =>
            {
                var conf = device.ChannelsConf?.FirstOrDefault(f => f.Channel.Id == s.Chanel.Id);
                if (conf?.Channel is not XMLChannelConf c)
                {
                    return null;
                }
                // Lookup uses the upper-cased type, so "boolarray" and "BoolArray" both map to
                // "BOOL_ARRAY".
                var p = s.Chanel.ParameterType.ToUpper();
                var t = _type.ContainsKey(p) ? _type[p] : p;
                return new MetaParam()
                {
                    Id = s.Chanel.Id,
                    BrowseName = s.Chanel.Name,
                    GroupNumber = s.Group.GroupName,
                    Type = t,
                    Writeable = (s.Chanel.Writable) ? "1" : "0",
                    TypeMeta = GetTypeMeta(s),
                    ChannelType = s.Chanel.ChannelType,

                    Options = new ParamOption()
                    {
                        DefaultValue = conf?.Channel.Default?.ToString(),
                        Pnu = s.Chanel.Pnu.ToString(),
                        IsImport = Convert.ToBoolean(conf?.Channel.IsImport),
                        IsIO = Convert.ToBoolean(conf?.Channel.IsIO),
                        IsMnemo = Convert.ToBoolean(conf?.Channel.IsMnemo),
                        Enable = GetEnable(c?.Enable)
                    },
                    IsAlarm = s.Chanel.PollerType == Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces.PollerTypes.Eventerbydelta
                };


            }).ToList();

            // Replaces the previous metadata, so only the most recently requested device system is
            // used for value mapping.
            _params = metaData;
            return metaData.Select(p => p as IMetaParam).ToList();
        }

        string? GetDefaultValue(string? v)
        {
            if( v == "BOOL" || v == "BOOL_ARRAY")
            {
                return "false";
            }
            if( v== "STRING" || v == "STRING_ARRAY")
            {
                return null;
            }
            return "0";
        }

        /// <summary>
        /// Compares ParameterType case-sensitively: "INT" and "FLOAT" get number metadata with
        /// precision "0" or "2", "Bool" and "Enum" get their own shapes, and anything else returns
        /// null.
        /// </summary>
        object? GetTypeMeta (IXMLParam param)
        {
            var type = param.Chanel.ParameterType;
            if(type == "INT" || type == "FLOAT")
            {
                return new DeviceMetaNumber() {
                    Unit = param.Chanel.Unit,
                    Max = param.Chanel.Max.ToString(),
                    Min = param.Chanel.Min.ToString(),
                    Precision = type == "INT"? "0": type == "FLOAT"? "2": null
                };
            }
            if(type == "Bool")
            {
                return new DeviceMetaBool();
            }
            if (type == "Enum")
            {
                // ValueDescription is JSON. AllowReadingFromString lets quoted numbers such as "1"
                // deserialize into numeric fields.
                var meta =  JsonSerializer.Deserialize<DeviceMetaSelectParameter?>(param.Chanel.ValueDescription, new JsonSerializerOptions() { NumberHandling = JsonNumberHandling.AllowReadingFromString });
                return new DeviceMetaEnum()
                {
                    Min=param.Chanel.Min.ToString(),
                    Selects = meta.Parameter.Items
                };
            }
            return null;
        }


        /// <summary>
        /// A missing enable condition becomes the always-true "(1==1)" with no variables. Vars is
        /// split on exactly ", ", so "a, b" gives two names but "a,b" gives one.
        /// </summary>
        public IEnable? GetEnable(XMLEnable? e)
        {
            if(e == null)
            {
                return new Enable
                {
                    Expression = "(1==1)",
                    Vars = new List<string>()
                };
            }

            return new Enable()
            {
                Expression = e.Expression??"(1==1)",
                Vars = e.Vars.Split(", ").ToList()
            };
        }

        /// <summary>
        /// Performs a one-shot read and timestamps all values with the time the read finished.
        /// </summary>
        public async Task<IList<ValueParam>?> GetValueParams(string devid, string[] pids)
        {
            var device = DeviceById(devid);
            var resault = await ReadValues(device, pids);

            var lastTime = DateTime.Now;
            return MapParamValues(resault, lastTime);
        }

        /// <summary>
        /// The inner join drops values whose id has no metadata in _params, so GetMetaParams must
        /// have run first. BOOL and BOOLEAN channels are reported as "1" or "0"; other values pass
        /// through unchanged.
        /// </summary>
        List<ValueParam> MapParamValues(IEnumerable<IParamValue> paramValues, DateTime lastDate)
        {
            var lastStr = lastDate.ToString("dd.MM.yyyy HH:mm:ss");
            var lastTS = lastDate.ToUnixTime();
            return paramValues.Join(_params.Where(pt => pt != null), p => p.Id, pt => pt.Id, (p, pt) => new { p, pt })
                .Select(s =>
            {
                var val = s.pt.ChannelType switch
                {
                    "BOOL" => Convert.ToBoolean(s.p.Value) == true ? "1" : "0",
                    "BOOLEAN" => Convert.ToBoolean(s.p.Value) == true ? "1" : "0",
                    _ => s.p.Value
                };
                return new ValueParam()
                {
                    Id = s.p.Id,
                    Value = val,
                    Last_changed = lastStr,
                    Ts = lastTS
                };
            }).ToList();

        }

        /// <summary>
        /// An empty or null id list reads every parameter of the device. The one-shot
        /// subscription's callback stores the values and sets the flag that ends the polling loop.
        /// </summary>
        private async Task<List<IParamValue>?> ReadValues(IDevice? device, string[] pids)
        {
            if (pids == null || pids.Length == 0)
            {
                pids = device.Params.Select(p => p.Id).ToArray();
            }
            var syncFlag = false;
            List<IParamValue> resault = null;

            var cmd = new SubscriptionReadCmd("Read" + device.Id, 1)
            {
                Rank = 5,
                Device = device,
                Subs = new List<SubscriptionRead>()
                    {
                        new SubscriptionRead()
                        {

                            ReadParams = pids.ToList(),
                            Callback = (vals, interval) =>
                            {
                                resault = vals == null ? null : vals.ToList();
                                syncFlag = true;
                            }
                        }
                    }
            };

            _portOrder.SetTask(cmd, true);
            do
            {
                // Polls every 500 ms. If the port closes, the queue becomes null and whatever was
                // captured, usually null, is returned without a failure check.
                await Task.Delay(500);
                if (_portOrder == null)
                {
                    return resault;
                }
                // Starts the queue only when it is idle and the result has not arrived yet.
                if (!_portOrder.IsActive && !syncFlag)
                {
                    await _portOrder.Run();
                }
            }
            while (!syncFlag);
            // Only completed reads count toward the consecutive-failure limit.
            CheckRead(resault);
            return resault;
        }

        public async Task<bool> SetParamValue(string devid, ValueParam value)
        {

            var device = DeviceById(devid);
            return await WriteValue(device, new ParamValue() { Id = value.Id, Value = value.Value });
        }

        /// <summary>
        /// The task name combines the device id and parameter id, in the form
        /// "Write&lt;device&gt;::&lt;param&gt;".
        /// </summary>
        private Task<bool> WriteValue(IDevice? device, ParamValue value)
        {
            return RunDeviceFunc("Write" + device.Id + "::" + value.Id, () =>
            {
                return device.WriteSingle(value);
            });
        }

        /// <summary>
        /// Wraps the function in an ActionCmd on the queue and waits for it by polling. Exceptions
        /// are swallowed and yield default(T), for example false for bool or null for
        /// DeviceFuncResault. The flag is set in finally so the loop always ends, and a closed port
        /// breaks out with the current result.
        /// </summary>
        private async Task<T?> RunDeviceFunc<T>(string taskName, Func<T> func)
        {
            if (func == null)
            {
                return default;
            }

            var syncFlag = false;
            T? resault = default;

            Func<Task> action = () =>
            {
                try
                {
                    resault = func.Invoke();
                }
                catch (Exception)
                {
                    resault = default;
                }
                finally
                {
                    syncFlag = true;
                }
                return Task.CompletedTask;
            };
            _portOrder.SetTask(new ActionCmd(taskName, action, 1), false);
            do
            {
                await Task.Delay(500);
                if (_portOrder == null)
                {
                    break;
                }
                if (!_portOrder.IsActive && !syncFlag)
                {
                    await _portOrder.Run();
                }
            }
            while (!syncFlag);
            return resault;
        }

        private IPort CreatePortSerial(SerialPortArgs argsSerial)
        {
            var p = GetParityShort(argsSerial.parity);

            var args = new SerialArgs()
            {
                PortName = argsSerial.port,
                BaudRate = argsSerial.baudrate,
                Parity = p.Parity,
                DataBits = p.DataBits,
                StopBits = p.StopBits
            };
            return new SerialPort(args);
        }

        /// <summary>
        /// The Elfin port gets only line settings; the argument model's port name is not passed.
        /// </summary>
        private IPort CreatePortElfin(ElfinPortArgs argsElfin)
        {
            var p = GetParityShort(argsElfin.parity);
            var args = new Lorlelia.Bus.TL.ElfinPortArgs()
            {
                BaudRate = argsElfin.baudrate,
                Parity = p.Parity,
                DataBits = p.DataBits,
                StopBits = p.StopBits
            };
            return new ElfinPort(args);
        }

        private IPort CreatePortNet(NetPortArgs argsNet)
        {
            var args = new SocketArgs
            {
                Host = argsNet.host,
                Port = argsNet.port
            };
            return new TcpPort(args);
        }

        /// <summary>
        /// Queues a recurring subscription under subName with the given interval; StopRead removes
        /// it by that name. An empty or null id list subscribes to every parameter of the device.
        /// </summary>
        public Task StartRead(string subName, string devid, string[] pids, int interval, Action<string, IEnumerable<ValueParam>, long> callback)
        {
            var device = DeviceById(devid);

            if (pids == null || pids.Length == 0)
            {
                pids = device.Params.Select(p => p.Id).ToArray();
            }
            var cmd = new SubscriptionReadCmd(subName, -1, interval)
            {
                Rank = 3,
                Device = device,
                Subs = new List<SubscriptionRead>()
                {
                    new SubscriptionRead()
                    {

                        ReadParams = pids.ToList(),
                        Callback = (vals, a) =>
                        {
                            var now = DateTime.Now;
                            var res = MapParamValues(vals, now);
                            // May close the port from inside this callback when failures exceed
                            // the limit.
                            CheckRead(vals);
                            // The client callback fires only when the queue supplies the second
                            // value, which is forwarded as its third argument.
                            if (a.HasValue)
                            {
                                callback(subName, res, a.Value);
                            }
                        }
                    }
                }
            };
            _portOrder.SetTask(cmd, true);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Null or empty results count as failures. For example, three empty reads leave the
        /// counter at 3, which is not above the limit; the fourth makes it 4 and calls PortClosed.
        /// </summary>
        private void CheckRead(IEnumerable<IParamValue> vals)
        {
            if (vals?.Any() == true)
            {
                _failTries = 0;
            }
            else
            {
                _failTries++;
            }
            if (_failTries > MAX_FAIL_TRIES)
            {
                PortClosed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A blank name clears every queued task; otherwise only tasks with that name are removed.
        /// </summary>
        public Task StopRead(string subName)
        {
            if (string.IsNullOrWhiteSpace(subName))
            {
                _portOrder?.RemoveTasks();
            }
            else
            {
                _portOrder?.RemoveTask(subName);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The default status lists every driver file with a non-empty device system. Any other
        /// status lists only systems of discovered devices, joined with the driver files, so a
        /// system matched by several files appears once per file.
        /// </summary>
        public async Task<IList<DeviceSystemInfo>?> GetDeviceSystemInfo(EnumStatus status)
        {
            var files = _driverStoreService.GetFiles()
                .SelectMany(s => s.Value);
            if (status == default(EnumStatus))
            {
                return files
                    .Select(s => new DeviceSystemInfo()
                    {
                        DeviceSystem = s.DeviceSystem,
                        DeviceType = s.DeviceType,
                        Version = GetVersionFromSystem(s.DeviceSystem),
                        Options = new DeviceOptions()
                        {
                            EnablePNU = s.ShowAddress,
                        }
                    })
                    .Where(w => !string.IsNullOrEmpty(w.DeviceSystem))
                    .ToList();
            }
            return (_devices ?? new List<IDevice?>())
                .Join(files, d => d.DeviceInfo.DeviceSystem, f => f.DeviceSystem, (d, f) => new { d, f })
                .Select(s => new DeviceSystemInfo()
                {
                    DeviceType = s.d.DeviceInfo.DeviceType,
                    DeviceSystem = s.d.DeviceInfo.DeviceSystem,
                    Version = GetVersionFromSystem(s.d.DeviceInfo.DeviceSystem),
                    Options = new DeviceOptions()
                    {
                        EnablePNU = s.f.ShowAddress,
                    }
                }).ToList();
        }


        /// <summary>
        /// Error always throws, so this returns only a found device. An empty list and an unknown
        /// id both raise DeviceNotExistExeption after logging.
        /// </summary>
        internal IDevice? DeviceById(string devid)
        {
            if (_devices == null)
            {
                Error(new DeviceNotExistExeption("Devicelist is empty"));
            }
            var device = _devices?.FirstOrDefault(f => f.Id == devid);
            if (device == null)
            {
                Error(new DeviceNotExistExeption(devid + " not found"));
            }
            return device;
        }

        public DeviceInfoModel? GetDeviceById(string devid)
        {
            return GetDeviceInfo(DeviceById(devid), null);
        }

        /// <summary>
        /// Logs the message before rethrowing the same exception to the caller.
        /// </summary>
        private void Error(Exception e)
        {
            _logger?.LogError(e.Message);
            throw e;
        }

        /// <summary>
        /// Takes the last '_' segment and inserts a dot after two characters, then drops one
        /// leading zero. For example, "X_0105" gives "01.05" and then "1.05", while "X_1203" gives
        /// "12.03". A segment shorter than two characters throws.
        /// </summary>
        private string GetVersionFromSystem(string deviceSystem)
        {
            if (string.IsNullOrEmpty(deviceSystem))
            {
                return null;
            }
            var ver = deviceSystem.Split('_').Last().Insert(2,".");
            if (ver[0] == '0')
            {
                return ver.Substring(1);
            }
            return ver;
        }

        /// <summary>
        /// Releases the queue, converter and port without raising DisconnectEvent.
        /// </summary>
        public void Dispose()
        {
            _devices = null;
            _portOrder?.Dispose();
            _converter?.Dispose();
            _port?.Dispose();
        }

        public async Task<IEnumerable<string>> GetFuncList(string devid)
        {
            return DeviceById(devid).GetFuncList();
        }
        public Task<DeviceTaskReply> ResetAlarms(string devid)
        {
            var device = DeviceById(devid);

            // Runs through the queue like writes, so device functions are serialized with reads;
            // MapResault turns the outcome into a reply.
            return MapResault(RunDeviceFunc ("ResetAlarms ("+devid+")", () => device.ResetAlarms()));
        }

        public Task<DeviceTaskReply> ResetToDefault(string devid)
        {
            var device = DeviceById(devid);

            return MapResault(RunDeviceFunc("ResetToDefault (" + devid + ")", () => device.ResetToDefault()));
        }

        public Task<DeviceTaskReply> SyncTime(string devid)
        {
            var device = DeviceById(devid);

            return MapResault(RunDeviceFunc("SyncTime (" + devid + ")", () => device.SyncTime(null)));
        }

        /// <summary>
        /// A null result, which also covers an exception thrown inside RunDeviceFunc, becomes a
        /// failed reply. Otherwise Status is true only when the device reports status 0.
        /// </summary>
        private async Task<DeviceTaskReply> MapResault(Task<DeviceFuncResault?> task)
        {
            var r = await task;

            if(r == null)
            {
                return new DeviceTaskReply()
                {
                    Status = false,
                    Message = "func resault is null"
                };
            }
            return new DeviceTaskReply()
            {
                Status = r.Status == 0,
                Message = r.Message
            };
        }
    }
}
