using Configurator.Infrastructure.Models.Alarms;

namespace Configurator.BL.Models;
internal static class AlarmsMapper {
    /// <summary>
    /// Returns an empty view; nothing is copied from the alarm.
    /// </summary>
    internal static AlarmView Map(this  Alarm alarm) {
        return new AlarmView();
    }
}

internal class Alarm {
}
