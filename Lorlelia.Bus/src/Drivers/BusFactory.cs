/*
 * Finds converter classes in its own assembly by reflection, builds them by name, and caches one
 * protocol object per type. GetInstanse must run before any GetConverter call, because only it
 * fills the converter type list; Singleton just creates the shared factory. Each converter and
 * protocol it creates gets the logger factory current at that moment, and failed converter lookups
 * are logged through a logger built from it.
 */
using Lorlelia.Bus.Drivers.Interfaces;
using Lorlelia.Bus.Helpers;
using Lorlelia.Bus.Protocol;
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.Drivers;
public class BusFactory
{
    public ILoggerFactory LoggerFactory
    {
        get => _loggerFactory;
        set
        {
            _loggerFactory = value;
            // The logger is rebuilt on each set so ConverterNotFound reports through the new
            // factory; a null factory leaves no logger, and lookup errors then go unlogged.
            _logger = _loggerFactory?.CreateLogger(typeof(BusFactory));
        }
    }

    private ILoggerFactory _loggerFactory;
    private ILogger _logger;
    private static BusFactory? _factory { get; set; }
    /// <summary>
    /// Creates and stores the shared factory on first use but does not fill Converters.
    /// </summary>
    public static BusFactory Singleton => _factory ?? (_factory = new BusFactory());
    /// <summary>
    /// The first call fills Converters, also when Singleton created the factory before. The type
    /// argument C is not used.
    /// </summary>
    public static BusFactory GetInstanse<C>() where C : IConverter
    {
        if (_factory?.Converters != null) return _factory;
        _factory ??= new BusFactory();

        var converterType = typeof(IConverter);
        // Takes every class type in this assembly that is assignable to IConverter; GetConverter
        // later picks among them by name.
        _factory.Converters = typeof(BusFactory).Assembly.GetTypes().Where(w => w.IsClass && converterType.IsAssignableFrom(w)).ToList();
        return _factory;
    }

    IEnumerable<Type> Converters;

    public IConverter? GetConverter(string driverName)
    {
        // The type name is compared ignoring case, so driver "abc" matches a class named Abc. No
        // matching type and no public parameterless constructor both end in ConverterNotFound,
        // which logs and returns null.
        return ((IConverter?)Converters.FirstOrDefault(f => f.Name.ToLower() == driverName.ToLower())
                         ?.GetConstructor(Type.EmptyTypes)?.Invoke(new object[] { }))
                         ?.SetLogerFactory(LoggerFactory) ?? (ConverterNotFound(driverName));
    }

    public IConverter? GetConverter(string driverName, string conectionString)
    {
        // Same lookup, but the class needs a public constructor taking one string, which receives
        // the connection string.
        return ((IConverter?)Converters.FirstOrDefault(f => f.Name.ToLower() == driverName.ToLower())
                         ?.GetConstructor(new[] { typeof(string) })?.Invoke(new object[] { conectionString }))
                         ?.SetLogerFactory(LoggerFactory) ?? (ConverterNotFound(driverName));
    }

    public IConverter? GetConverter(string driverName, IDictionary<string, string> variables)
    {
        // Same lookup, with a constructor taking the variables dictionary.
        return ((IConverter?)Converters.FirstOrDefault(f => f.Name.ToLower() == driverName.ToLower())
                         ?.GetConstructor(new[] { typeof(IDictionary<string, string>) })?.Invoke(new object[] { variables }))
                         ?.SetLogerFactory(LoggerFactory) ?? (ConverterNotFound(driverName));
    }

    public IEnumerable<Type> GetConverters()
    {
        return Converters;
    }

    private IConverter? ConverterNotFound(string driverName)
    {
        _logger?.LogError("MBus converter with DriverName " + driverName + " not found");
        return null;
    }

    private IList<IProtocol> _protocols = new List<IProtocol>(1);

    internal T GetProtocol<T>() where T : IProtocol, new()
    {
        // A cached protocol is found only when its Name equals the type's simple name; otherwise
        // InitProtocol creates and adds another one.
        return (T)(_protocols.Where(w => w.Name == typeof(T).Name).FirstOrDefault() ?? InitProtocol<T>());
    }

    private T InitProtocol<T>() where T : IProtocol, new()
    {
        var res = new T();
        // The logger factory is captured here, so setting LoggerFactory later does not reach
        // protocols already cached.
        res.LoggerFactory = LoggerFactory;
        _protocols.Add(res);
        return res;
    }
}
