// Stand-in for MAUI's Preferences (the MAUI package throws on plain .NET): the values are read from
// preferences.json in the configurator's data folder (<local data folder>/Configurator), a JSON
// object of string values; a key that is absent gives the default.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class Preferences
{
    public static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "Configurator", "preferences.json");

    public static string Get(string key, string defaultValue)
    {
        if (!File.Exists(FilePath)) return defaultValue;
        var values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
        return values != null && values.TryGetValue(key, out var value) ? value : defaultValue;
    }
}
