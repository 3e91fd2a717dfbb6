/*
 * Assigns a value to a ref target only when it is not null and reports whether the assignment
 * happened.
 */
namespace Lorlelia.Bus.Helpers;

internal static class SetHelper
{
    public static bool SetIfNotNull<T>(T? val, ref T target) where T : class
    {
        if (val == null) return false;
        target = val;
        return true;
    }
}
