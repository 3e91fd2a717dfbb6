/*
 * Detects one Modbus controller family on a port and then reads, writes and runs service functions
 * on it. Scan reads a type string, an application code and a version from fixed registers, accepts
 * the device only when the type equals Name, and builds an XMLDevice whose parameters come from
 * the matching XML description in _xml. Reads and writes go through ModBusProtocol.Execute with up
 * to four attempts, and the Modbus function code is chosen from the parameter's value type and
 * writability. ReadList merges adjacent registers into pools before passing them to the base
 * class. SyncTime, ResetAlarms and ResetToDefault find parameters by fixed ids and send single
 * writes through the same write path.
 */
using Lorlelia.Bus.AL.DataTypes;
using Lorlelia.Bus.AL.DataTypes.Internal;
using Lorlelia.Bus.Converters.RS485;
using Lorlelia.Bus.Drivers._Interfaces;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Models;
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Helpers;
using Lorlelia.Bus.Models;
using Lorlelia.Bus.Models.Params;
using Lorlelia.Bus.Protocol.Exceptions;
using Lorlelia.Bus.Protocol.Models;
using Lorlelia.Bus.TL;

namespace Lorlelia.Bus.Drivers.Devices.ModBusXml.Discovery;


/// <summary>
/// The static parameter definitions below are shared by all instances and are used only by Scan
/// (type, code, version) and as RTC fallbacks in SyncTime.
/// </summary>
internal class ECL3Family : BDevFamily
{
    /// <summary>
    /// Scan compares the string read from this register with Name, so its value decides whether the
    /// family claims a device.
    /// </summary>
    private static readonly IParam _pnuType = new SimpleParam()
    {
        Id = "pnuType",
        PNU = 2030,
        TypeConverter = new BusString(16),
        Name = "Controller type",
        IsWriteble = false
    };

    /// <summary>
    /// The three code registers 2021 to 2023 are read as one pool of length 3 in a single request;
    /// each value is formatted with d2, which gives the two-digit parts seen in the example key
    /// 010203.
    /// </summary>
    private static readonly IParam _pnuCode = new ParamPool()
    {
        Id = "pnuCode",
        Params = new IParam[]
        {
            new SimpleParam()
            {
                Id = "pnuCode1",
                PNU = 2021,
                TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding)
                {
                    Format = "d2"
                },
                Name = "AppCode1",
                IsWriteble = false
            },
            new SimpleParam()
            {
                Id = "pnuCode2",
                PNU = 2022,
                TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding)
                {
                    Format = "d2"
                },
                Name = "AppCode2",
                IsWriteble = false
            },
            new SimpleParam()
            {
                Id = "pnuCode3",
                PNU = 2023,
                TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding)
                {
                    Format = "d2"
                },
                Name = "AppCode3",
                IsWriteble = false
            }
        }
    }.SetLengthRegs(3);

    /// <summary>
    /// The parameter is read-only, so GetReadRequest reads it as an input register with function 4.
    /// </summary>
    private static readonly IParam _pnuVersion = new SimpleParam()
    {
        Id = "pnuVersion",
        PNU = 2002,
        TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding),
        Name = "Version",
        IsWriteble = false
    };

    /// <summary>
    /// These ids are matched against the Id of parameters loaded from the device's XML description,
    /// and GetFuncList and the service functions depend on them.
    /// </summary>
    private static readonly string RESET_ALARMS_ID = "0_0_ResetAlarms";
    private static readonly string RESET_TO_DEFAULT_ID = "0_0_SetDefault";
    private static readonly string START_ID = "0_0_Start";
    private static readonly string RTC_YEAR_ID = "0_0_RTC-Year";
    private static readonly string RTC_MONTH_ID = "0_0_RTC-Month";
    private static readonly string RTC_DAY_ID = "0_0_RTC-Day";
    private static readonly string RTC_HOURS_ID = "0_0_RTC-Hours";
    private static readonly string RTC_MIN_ID = "0_0_RTC-Min";
    private static readonly string RTC_SEC_ID = "0_0_RTC-Sec";

    /// <summary>
    /// These RTC definitions are used by GetParam only when the device's own parameters contain no
    /// entry with the matching RTC id; being writable, they are written with function 16.
    /// </summary>
    private static readonly IParam _pnuRTCYearDef = new SimpleParam()
    {
        Id = "RTCYearDef",
        PNU = 65512,
        TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding),
        Name = "Controller type",
        IsWriteble = true
    };

    private static readonly IParam _pnuRTCMonthDef = new SimpleParam()
    {
        Id = "RTCMonthDef",
        PNU = 65513,
        TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding),
        Name = "Controller type",
        IsWriteble = true
    };

    private static readonly IParam _pnuRTCDayDef = new SimpleParam()
    {
        Id = "RTCDayDef",
        PNU = 65514,
        TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding),
        Name = "Controller type",
        IsWriteble = true
    };

    private static readonly IParam _pnuRTCHoursDef = new SimpleParam()
    {
        Id = "RTCHoursDef",
        PNU = 65516,
        TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding),
        Name = "Controller type",
        IsWriteble = true
    };

    private static readonly IParam _pnuRTCMinDef = new SimpleParam()
    {
        Id = "RTCMinDef",
        PNU = 65517,
        TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding),
        Name = "Controller type",
        IsWriteble = true
    };

    private static readonly IParam _pnuRTCSecDef = new SimpleParam()
    {
        Id = "RTCSecDef",
        PNU = 65518,
        TypeConverter = new BusInt<ushort>(ByteOrder.LittelEnding),
        Name = "Controller type",
        IsWriteble = true
    };

    /// <summary>
    /// Name is also the exact, case-sensitive type string that Scan expects to read from the
    /// device.
    /// </summary>
    public override string Name => "ECL-3R";

    /// <summary>
    /// The type is read first so that an address with a different controller is rejected before the
    /// code and version registers are queried.
    /// </summary>
    public override IDevice? Scan(IPort port, int adress)
    {

        var type = ReadSingle(port, adress, _pnuType).AsString();

        if (type != this.Name) return null;

        var code = ReadSingle(port, adress, _pnuCode);
        var version = ReadSingle(port, adress, _pnuVersion);

        // Builds the key that selects the description file, for example type "ECL-3R", code
        // "010203" and version "0105" give "ECL-3R-010203_0105". The exact text depends on
        // AsString and AsVersionString.
        var deviceSystem = $"{type}-{code.AsString()}_{version.AsVersionString()}";

        // When several descriptions share the key, the first in _xml wins; when none match, the
        // device is still returned, with XMLStatus NoXMLFile and null Params.
        var file = _xml.Where(f => f.DeviceSystem == deviceSystem).FirstOrDefault();

        // The Id joins the address and the key, for example address 5 gives
        // "5:ECL-3R-010203_0105".
        return new XMLDevice()
        {
            Id = $"{adress}:{deviceSystem}",
            DevFamily = this,
            Port = port,
            Address = adress,
            File = file,
            Params = GetParams(file?.Chanels),
            DeviceSystem = deviceSystem,
            Driver = this.Name,
            Version = version.AsString(),
            XMLStatus = file == null
                ? XMLDeviceStatus.NoXMLFile
                : XMLDeviceStatus.Online
        };
    }

    private IDevice? GetTestDevice(IPort port, int adress) => new XMLDevice()
    {
        Id = "247:test",
        DevFamily = this,
        Port = port,
        Address = adress,
        File = null,
        Params = new List<IParam>()
        {
            new SimpleParam() { Id = "t1", PNU = 1, Name = "t1", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t2", PNU = 2, Name = "t2", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t3", PNU = 3, Name = "t3", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t4", PNU = 4, Name = "t4", TypeConverter = new BusBool(), IsWriteble = false },
            new SimpleParam() { Id = "t5", PNU = 5, Name = "t5", TypeConverter = new BusBool(), IsWriteble = false },
            new SimpleParam() { Id = "t6", PNU = 6, Name = "t6", TypeConverter = new BusBool(), IsWriteble = false },
            new SimpleParam() { Id = "t7", PNU = 7, Name = "t7", TypeConverter = new BusBool(), IsWriteble = false },
            new SimpleParam() { Id = "t8", PNU = 8, Name = "t8", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t9", PNU = 9, Name = "t9", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t10", PNU = 10, Name = "t10", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t11", PNU = 11, Name = "t11", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t12", PNU = 12, Name = "t12", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t13", PNU = 13, Name = "t13", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t14", PNU = 14, Name = "t14", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t15", PNU = 15, Name = "t15", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t16", PNU = 16, Name = "t16", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t17", PNU = 17, Name = "t17", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t18", PNU = 18, Name = "t18", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t19", PNU = 19, Name = "t19", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t20", PNU = 20, Name = "t20", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t21", PNU = 21, Name = "t21", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t22", PNU = 22, Name = "t22", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t23", PNU = 23, Name = "t23", TypeConverter = new BusBool(), IsWriteble = true },
            new SimpleParam() { Id = "t24", PNU = 24, Name = "t24", TypeConverter = new BusBool(), IsWriteble = true }
        },
        DeviceSystem = "test",
        Driver = this.Name,
        Version = "test",
        XMLStatus = XMLDeviceStatus.Online,
    };


    /// <summary>
    /// A null channel array stays null instead of becoming an empty collection, so a device without
    /// a description has no parameter list.
    /// </summary>
    private ICollection<IParam>? GetParams(IXMLParam[]? chanels)
    {
        if (chanels == null) return null;
        return chanels.Select(c => (IParam)new XMLSimpleParam(c)).ToArray();
    }

    /// <summary>
    /// Null and error responses count as failed attempts and are retried like timeouts; after ntry
    /// failures the caller gets an empty sequence. Exceptions other than the protocol timeout
    /// propagate at once.
    /// </summary>
    private IEnumerable<IParamValue> ReadSingle(IPort port, int adress, IParam param, int ntry = 4)
    {
        // The request is built once and resent on every attempt; in an unchecked context an
        // address above 255 wraps when cast to byte, for example 256 becomes 0.
        var req = GetReadRequest((byte)adress, param);

        for(var i = 0; i < ntry; i++)
        {
            try
            {
                var resp = ModBusProtocol.Execute(port, req, MODBUS_READ_TIMEOUT);

                if (resp != null && resp.IsError == false) return GetReadResponse(param, resp);
                
            }
            catch (Lorlelia.Bus.Protocol.Exceptions.TimeoutException) { }
        }

        return Enumerable.Empty<IParamValue>();
    }

    private ModbusRequest GetReadRequest(byte adress, IParam param)
    {
        if (param == null) throw new ArgumentNullException("param is null");

        // Bool parameters are read as coils with function 1. Writable registers are holding
        // registers (function 3) and read-only ones input registers (function 4).
        var func = param.ValueType == typeof(bool).Name
            ? (byte)1
            : (byte)(3 + (param.IsWriteble == true ? 0 : 1));

        // Reads carry no payload, so no data bytes are passed.
        return ModBusAppLayer.GetParamRequest(adress, func, param, null);
    }

    private IEnumerable<IParamValue>? GetReadResponse(IParam param, ModbusResponse resp)
    {
        var rawData = ModBusAppLayer.GetData(resp);
        // Only parameters that implement IMBParamWithValue can decode raw data; any other
        // parameter yields an empty sequence even when the device answered.
        if (param is IMBParamWithValue mbp) return mbp.GetValues(rawData);
        return Enumerable.Empty<IParamValue>();
    }

    /// <summary>
    /// The public overload delegates to the retrying reader with its default of four attempts.
    /// </summary>
    public override IEnumerable<IParamValue>? ReadSingle(IDevice dev, IParam param) => ReadSingle(dev.Port, dev.Address, param);

    /// <summary>
    /// When pids is null, every Optimize call gets null and yields nothing, so the base class
    /// receives an empty list.
    /// </summary>
    public override IEnumerable<IParamValue>? ReadList(IDevice dev, ICollection<IParam>? pids)
    {
        var list = new List<IParam>();

        // Coils, holding and input registers go into separate pools because they are read with
        // different function codes. Each group is sorted by PNU first, as Optimize requires.
        list.AddRange(Optimize<CoilParamPool>((t) => { t.ValueType = typeof(bool).Name; return t; }, pids?.Where(p => p.ValueType == typeof(bool).Name).OrderBy(p => p.PNU)?.ToList()));
        list.AddRange(Optimize<ParamPool>(t => { t.IsWriteble = true; return t; }, pids?.Where(p => p.ValueType != typeof(bool).Name && p.IsWriteble).OrderBy(p => p.PNU)?.ToList()));
        list.AddRange(Optimize<ParamPool>(t => t, pids?.Where(p => p.ValueType != typeof(bool).Name && !p.IsWriteble).OrderBy(p => p.PNU)?.ToList()));

        return base.ReadList(dev, list).ToList();
    }

    /// <summary>
    /// Walks a PNU-sorted list and groups runs where each parameter starts exactly where the
    /// previous one ends and the whole run spans fewer than 126 registers. For example PNUs 10
    /// (length 1), 11 (length 2), 13 (length 1) and 20 (length 1) give one pool of three spanning 4
    /// registers, then 20 on its own.
    /// </summary>
    private IEnumerable<IParam> Optimize<T>(Func<T, T> func, List<IParam>? @params) where T : class, IPool, IParam, new()
    {
        // Empty or null input yields nothing rather than an empty pool.
        if (@params == null || @params.Count == 0) yield break;

        int start = 0;
        for (int cur = 1; cur < @params.Count; cur++)
        {
            // A gap, an overlap, or a run that would reach 126 registers ends the current group;
            // two entries with the same PNU and nonzero length therefore always land in separate
            // groups.
            if (@params[cur].PNU == @params[cur - 1].PNU + @params[cur - 1].LengthRegs
                && @params[cur].PNU + @params[cur].LengthRegs - @params[start].PNU < 126) continue;

            // A run of one is returned as the original parameter, unwrapped, so no pool is created
            // for a single register.
            if (cur - start == 1) yield return @params[start];
            else yield return func(new T()
            {
                Params = @params.GetRange(start, cur - start).ToArray()
            });

            start = cur;
        }

        // The last run is flushed after the loop; with a one-element list the loop never runs and
        // that element is returned as it is.
        if (@params.Count - start == 1) yield return @params[start];
        else yield return func(new T()
        {
            Params = @params.GetRange(start, @params.Count - start).ToArray()
        });
    }

    /// <summary>
    /// An Id that matches no device parameter gives a null param, which the private overload turns
    /// into false without sending anything.
    /// </summary>
    public override bool WriteSingle(IDevice dev, IParamValue pval)
    {
        var param = dev.Params.FirstOrDefault(p => p.Id == pval.Id);
        return WriteSingle(dev.Port, dev.Address, param, pval);
    }

    /// <summary>
    /// Only timeouts are retried; the first response received ends the loop, and the method returns
    /// true only when that response is not an error.
    /// </summary>
    private bool WriteSingle(IPort port, int address, IParam? param, IParamValue pval, int ntry = 4)
    {
        if (param == null || !param.IsWriteble) return false;

        var req = GetWriteRequest((byte)address, param, pval);
        if (req == null) return false;

        // The request bytes are printed in hex once per call, before any attempt is made.
        Console.WriteLine(HexHelper.ByteArrayToString(req.Bytes));

        for(int i = 0; i < ntry; i ++)
        {
            try
            {
                var resp = ModBusProtocol.Execute(port, req, MODBUS_READ_TIMEOUT);
                return resp?.IsError == false;
            }
            catch (Lorlelia.Bus.Protocol.Exceptions.TimeoutException) { }
        }

        return false;
    }

    private ModbusRequest? GetWriteRequest(byte adress, IParam param, IParamValue pval)
    {
        if (param == null) throw new ArgumentNullException("param is null");
        // Read-only parameters produce no request, so a write to them returns false.
        if (!param.IsWriteble) return null;

        // Bool parameters are written as a single coil with function 5; everything else is written
        // as registers with function 16.
        if (param.ValueType == typeof(bool).Name) return GetCoilWriteRequest(adress, param, pval);
        return GetRegWriteRequest(adress, param, pval);
    }

    private ModbusRequest? GetCoilWriteRequest(byte adress, IParam param, IParamValue pval)
    {
        if (param.ValueType != typeof(bool).Name) return null;
        if (param is not IMBParamWithValue mbp) return null;

        // A value that cannot be converted to a bool yields no request instead of a default coil
        // state.
        var v = mbp.GetValueAsBool(pval);
        if (v == null) return null;

        // The coil state is passed as one byte, 1 or 0, and the framing for function 5 is left to
        // GetParamRequest.
        return ModBusAppLayer.GetParamRequest(adress, 5, param, new byte[] { (byte)(v == true ? 0x1 : 0x0) });
    }

    private ModbusRequest? GetRegWriteRequest(byte adress, IParam param, IParamValue pval)
    {
        if (!param.IsWriteble) return null;
        if (param is not IMBParamWithValue mbp) return null;

        var v = mbp.GetValueAsBytes(pval);

        // Function 16 writes multiple registers, and it is used even for parameters that occupy a
        // single register.
        return ModBusAppLayer.GetParamRequest(adress, 16, param, v);
    }

    public override IEnumerable<string> GetFuncList(IDevice device)
    {
        var ret = new List<string>();

        // SyncTime is always offered because it has fallback RTC definitions; the other functions
        // appear only when the device's parameters contain their ids.
        ret.Add(nameof(SyncTime));

        if (device.Params?.Any(p => p.Id == RESET_TO_DEFAULT_ID) == true)
            ret.Add(nameof(ResetToDefault));

        if (device.Params?.Any(p => p.Id == RESET_ALARMS_ID) == true)
            ret.Add(nameof(ResetAlarms));

        return ret;
    }


    /// <summary>
    /// Status is -1 when the device has no reset-alarms parameter, 0 when the write of "1" succeeds
    /// and 1 when it fails.
    /// </summary>
    public override DeviceFuncResault ResetAlarms(IDevice dev)
    {
        var (p, v) = GetParam(dev.Params, RESET_ALARMS_ID, null, "1");

        if (p == null) return new DeviceFuncResault() { Status = -1 };

        var resp = WriteSingle(dev.Port, dev.Address, p, v!);

        return new DeviceFuncResault() { Status = resp ? 0 : 1 };
    }

    public override DeviceFuncResault ResetToDefault(IDevice dev)
    {
        var (p, v) = GetParam(dev.Params, RESET_TO_DEFAULT_ID, null, "1");
        // Only the start parameter itself is used here; the "0" value built for it is discarded.
        var (startParam, _) = GetParam(dev.Params, START_ID, null, "0");

        if (p == null) return new DeviceFuncResault() { Status = -1 };

        if (startParam != null)
        {
            // If the start state cannot be read, ReadSingle returns an empty sequence, startValue
            // is null and the reset goes ahead.
            var startValue = ReadSingle(dev, startParam)?.FirstOrDefault();
            // Any start value other than "0" blocks the reset with status 2 and a message asking
            // to stop the module first.
            if (startValue != null && startValue.Value != "0") return new DeviceFuncResault()
                {
                    Status = 2,
                    Message = "Для сброса на заводские необходимо остановить работу модуля (Старт = НЕТ)"
                };
        }

        var resp = WriteSingle(dev.Port, dev.Address, p, v!);

        return new DeviceFuncResault() { Status = resp ? 0 : 1 };
    }

    /// <summary>
    /// The time defaults to local DateTime.Now. The year is sent as two digits, so 2024 gives "24",
    /// while the other fields are unpadded, so March gives "3".
    /// </summary>
    public override DeviceFuncResault SyncTime(IDevice dev, DateTime? dateTime = null)
    {
        var dt = dateTime ?? DateTime.Now;

        var rtcParams = new List<(IParam?, IParamValue?)>()
        {
            GetParam(dev.Params, RTC_YEAR_ID, _pnuRTCYearDef, dt.ToString("yy")),
            GetParam(dev.Params, RTC_MONTH_ID, _pnuRTCMonthDef, dt.Month.ToString()),
            GetParam(dev.Params, RTC_DAY_ID, _pnuRTCDayDef, dt.Day.ToString()),
            GetParam(dev.Params, RTC_HOURS_ID, _pnuRTCHoursDef, dt.Hour.ToString()),
            GetParam(dev.Params, RTC_MIN_ID, _pnuRTCMinDef, dt.Minute.ToString()),
            GetParam(dev.Params, RTC_SEC_ID, _pnuRTCSecDef, dt.Second.ToString())
        };

        if (rtcParams.Any(dp => dp.Item1 == null)) return new DeviceFuncResault() { Status = -1 };

        bool status = true;
        // Because of && short-circuiting, the writes stop at the first failure, and the fields
        // after it (in order year, month, day, hours, minutes, seconds) are not written.
        foreach (var rtc in rtcParams)
            status = status && WriteSingle(dev.Port, dev.Address, rtc.Item1!, rtc.Item2!);

        return new DeviceFuncResault() { Status = status ? 0 : 1 };
    }

    /// <summary>
    /// Looks up a parameter by Id, falls back to def, and builds the value under the Id of the
    /// parameter it found; with a fallback that is def's Id, for example "RTCYearDef", not the
    /// requested name.
    /// </summary>
    private (IParam?, IParamValue?) GetParam(IEnumerable<IParam> prs, string name, IParam? def, string val)
    {
        // A null parameter collection is treated like a missing match and falls through to def.
        var p = prs?.FirstOrDefault(p => p.Id == name) ?? def;
        
        if (p == null) return (null, null);

        var v = new ParamValue()
        {
            Id = p.Id,
            Value = val
        };

        return (p, v);
    }
}
