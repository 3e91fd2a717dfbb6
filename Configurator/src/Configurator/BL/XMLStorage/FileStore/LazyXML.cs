/*
 * Describes one device from XML that is loaded on first use through a FileStoreBase, using five
 * parts of the same file: the main part and the _conf, _master, _alarm and _IOtable parts. Every
 * public property except DeviceSystem goes through a private getter that calls LoadIfNeed, so the
 * first access reads and parses all parts at once. LoadOnRequest marks the data stale, and the
 * next access loads everything again. Until a load happens, DeviceSystem comes from the file name,
 * so listing devices needs no parsing.
 */
using Configurator.BL.XMLStorage.Telvodex;
using Configurator.BL.XMLStorage.XML.Alarm;
using Configurator.BL.XMLStorage.XML.Conf;
using Configurator.BL.XMLStorage.XML.IO;
using Configurator.BL.XMLStorage.XML.Master;
using Lorlelia.Bus.Drivers.Devices.ModBusXml.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Configurator.BL.XMLStorage.FileStore;

class LazyXML : IXMLFile
{
    private readonly FileStoreBase _store;
    private readonly string _file;
    private readonly string _path;
    private XMLDevice _device;
    private XMLConfDevice _conf;
    private XMLMaster _master;
    private XMLAlarmDevice _alarm;
    private XMLIODevice _IO;

    /// <summary>
    /// True until the first load, and true again after LoadOnRequest.
    /// </summary>
    private bool _noLoad = true;

    public LazyXML(FileStoreBase store, string file)
    {
        _store = store;
        _file = Path.GetFileName(file);
        _path = Path.GetDirectoryName(file);
    }

    public string DeviceType => Device?.DeviceType;

    public string DeviceSystem 
    { 
        get
        {
            // For example, "ABC.zip" gives "ABC" without the file being read.
            if(_noLoad)
                return GetSystem(_file);//Вытаскиваем систему из имени файла
            else
                return Device?.DeviceSystem;
        }
    
    }
    string GetSystem(string file) => file.Split(".")[0];

    public string DeviceTypeName => Device?.DeviceTypeName;

    public string DeviceGroupType => Device?.DeviceGroupType.ToString();

    public string DeviceGenericName => Device?.DeviceGenericName;
    public string DeviceClass => Device?.DeviceClass;

    /// <summary>
    /// The comparison is case-insensitive, so "Yes" and "YES" also count. A missing conf part or
    /// attribute gives false.
    /// </summary>
    public bool ShowAddress => Conf?.ShowAddress?.ToLower() == "yes";
    /// <summary>
    /// Flattens the groups into one array, pairing each channel with its group. A group without
    /// channels adds nothing.
    /// </summary>
    public IXMLParam[] Chanels => Device?.Group?.SelectMany(g=> g.Channel ?? Array.Empty<Telvodex.XMLChannel>(), (g,c) => new XMLParam() { Chanel = c, Group = g }).ToArray();

    /// <summary>
    /// A conf part with no Channels element gives null.
    /// </summary>
    public IXMLChannelsConf[] ChannelsConf => Conf?.Channels?.SelectMany(s=>s.Channel ?? Array.Empty<XMLChannelConf>(), (s,c)=> new XMLConf() { Channel = c, Converter = c.Converter }).ToArray();

    public List<XMLSection> MasterSection => Master?.Sections;

    public XMLAlarms[] Alarms => Alarm?.Alarms;

    public XMLIO[] IOs => IO?.IOs.IO;


    private XMLDevice Device
    {
        get { LoadIfNeed(); return _device; }
    }
    private XMLConfDevice Conf
    {
        get { LoadIfNeed(); return _conf; }
    }
    private XMLMaster Master
    {
        get { LoadIfNeed(); return _master; }
    }
    private XMLAlarmDevice Alarm { get { LoadIfNeed(); return _alarm; } }
    private XMLIODevice IO { get { LoadIfNeed(); return _IO; } }

    XMLDevice LoadIfNeed(bool force = false)
    {
        // force reloads even when the data is already loaded.
        if(_noLoad || force)
        {
            Load();
            _noLoad = false;
        }
        return _device;
    }

    private void Load()
    {
        // "." selects the main part. With ArchiveStrategy and file "ABC.zip", that is the entry
        // whose name contains "ABC.".
        var stream = _store.GetXmlFileStreamByName(Path.Combine(_path, _file), ".");
        var stream_conf = _store.GetXmlFileStreamByName(Path.Combine(_path, _file), "_conf");
        var stream_master = _store.GetXmlFileStreamByName(Path.Combine(_path, _file), "_master");
        var stream_alarm = _store.GetXmlFileStreamByName(Path.Combine(_path, _file), "_alarm");
        var stream_IOs = _store.GetXmlFileStreamByName(Path.Combine(_path, _file), "_IOtable");
        _device = ReadXml<XMLDevice>(stream);
        // Parts with no stream are skipped, and their fields keep whatever they held before.
        if (stream_conf != null)
            _conf = ReadXml<XMLConfDevice>(stream_conf);
        if (stream_master != null)
            _master = ReadXml<XMLMaster>(stream_master);
        if (stream_alarm != null)
            _alarm = ReadXml<XMLAlarmDevice>(stream_alarm);
        if (stream_IOs != null)
            _IO = ReadXml<XMLIODevice>(stream_IOs);
    }

    /// <summary>
    /// Parse errors give default(T). The stream is closed either way.
    /// </summary>
    private static T ReadXml<T>(Stream stream)
    {
        try
        {
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(stream);
        }
        catch (System.Exception)
        {
            return default;
        }
        finally
        {
            stream?.Close();
        }
    }

    public void LoadOnRequest()
    {
        _noLoad = true;
    }
}
