/*
 * Declares an internal class that has no members.
 */
namespace Configurator.BL.Services.TaskManager {
    internal class ComandManager {
    }
}
