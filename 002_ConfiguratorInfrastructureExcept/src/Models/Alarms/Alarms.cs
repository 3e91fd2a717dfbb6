namespace Configurator.Infrastructure.Models.Alarms;

public class AlarmView
{
}

public class AlarmEventArgs : EventArgs
{
    public string Device { get; set; }
    public AlarmView[] Alarms { get; set; }
}
