/*
 * Broad kinds of device; Unknown is first, so it is the default value.
 */
namespace Lorlelia.Bus.Models;

public enum DevGlobalTypes
{
    Unknown,
    Meter,
    Controller
}
