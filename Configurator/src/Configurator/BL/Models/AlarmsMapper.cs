using Configurator.Infrastructure.Models.Alarms;

namespace Configurator.BL.Models;
internal static class AlarmsMapper {
    internal static AlarmView Map(this  Alarm alarm) {
        return new AlarmView() {
            Id = alarm.Id,
            Name = alarm.Name,
            Value = alarm.Value,
            Time = alarm.Time
        };
    }
}

/// <summary>
/// An alarm parameter of the watched device that reads as other than "0".
/// </summary>
internal class Alarm {
    public string Id { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
    public string Time { get; set; }
}
