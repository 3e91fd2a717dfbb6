/*
 * Counts whole seconds since the Unix epoch, truncating any fraction and ignoring the value's
 * Kind.
 */
namespace Lorlelia.Bus.Helpers;

public static class TypeConverter
{
    public static long DateTime2UnixTime(this DateTime dt)
    {
        return (long)(dt - new DateTime(1970, 1, 1)).TotalSeconds;
    }
}
