/*
 * Keeps all settings as one flat JSON object of string keys and values. Every get reads the file
 * again, and every set reads, changes and rewrites the whole file under a lock. Each named
 * property is stored under a key equal to its name, and the async methods complete at once.
 */
using Configurator.Infrastructure.Consts;
using Configurator.Infrastructure.Interfaces;
using System.Text.Json;

namespace Configurator;

/// <summary>
/// The program's settings: string values kept in settings.json in the configurator's data folder.
/// </summary>
public class SecureSettings : ISecureSettings
{
    /// <summary>
    /// Set creates the folder on the first write; before that, no file exists and every key reads
    /// as null.
    /// </summary>
    private readonly string _path = Path.Combine(DefaultSettings.GetDataDir(), "settings.json");
    private readonly object _lock = new();

    public string LocalPr { get => Get(nameof(LocalPr)); set => Set(nameof(LocalPr), value); }
    public string LocalPub { get => Get(nameof(LocalPub)); set => Set(nameof(LocalPub), value); }
    public string UniversalPr { get => Get(nameof(UniversalPr)); set => Set(nameof(UniversalPr), value); }
    public string Word { get => Get(nameof(Word)); set => Set(nameof(Word), value); }
    public string State { get => Get(nameof(State)); set => Set(nameof(State), value); }
    public string Id { get => Get(nameof(Id)); set => Set(nameof(Id), value); }

    public Task<string> GetAsync(string key) => Task.FromResult(Get(key));

    public Task SetAsync(string key, string value)
    {
        Set(key, value);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A missing file reads as empty, but a file with invalid JSON makes the call throw.
    /// </summary>
    private Dictionary<string, string> Read() => File.Exists(_path)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path))
        : new Dictionary<string, string>();

    private string Get(string key)
    {
        // An absent key and a key stored as null both give null.
        lock (_lock) return Read().TryGetValue(key, out var value) ? value : null;
    }

    private void Set(string key, string value)
    {
        // The lock covers both the read and the write, so two sets in this process cannot drop
        // each other's key.
        lock (_lock)
        {
            var values = Read();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonSerializer.Serialize(values));
        }
    }
}
