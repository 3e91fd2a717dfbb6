namespace Configurator.Infrastructure.Models.Alarms;

/// <summary>An alarm parameter that is set: its id, name, value and the time it was read.</summary>
public class AlarmView
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
    public string Time { get; set; }
}

public class AlarmEventArgs : EventArgs
{
    public string Device { get; set; }
    public AlarmView[] Alarms { get; set; }
}
