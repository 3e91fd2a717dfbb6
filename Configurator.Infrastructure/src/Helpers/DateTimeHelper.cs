/*
 * Extension that turns a DateTime into Unix seconds; Unspecified kinds count as local.
 */
namespace Configurator.Infrastructure.Helpers;

public static class DateTimeHelper
{
    /// <summary>Seconds since 1970-01-01 UTC.</summary>
    public static long ToUnixTime(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeSeconds();
}
