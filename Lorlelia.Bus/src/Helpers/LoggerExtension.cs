/*
 * Logs an error through an optional logger when a predicate holds for a value, then returns the
 * value unchanged so the check can sit inside call chains.
 */
using Microsoft.Extensions.Logging;

namespace Lorlelia.Bus.Helpers;

public static class LoggerExtension
{
    public static IEnumerable<T> LogErrorIfNull<T>(this IEnumerable<T> e, Func<T, bool> func, ILogger? logger, Func<T, string> msgFunc)
    {
        // Lazy: nothing is logged until the sequence is enumerated, and logging repeats on each
        // enumeration.
        return e.Select(s => s.LogErrorIfNull(func, logger, msgFunc));
    }

    public static T LogErrorIfNull<T>(this T e, Func<T, bool> func, ILogger? logger, Func<T, string> msgFunc)
    {
        if (func(e) && logger != null) logger.LogError(msgFunc(e));
        return e;
    }
}
