/*
 * Base for scheduled tasks. It keeps a repeat count and an interval, and after each run CalcNext
 * decides whether the task stays and when it is next due.
 */
using TaskManager.Interfaces;

namespace TaskManager;

internal abstract class BTaskItem : ITaskItem
{
    protected int _repeat;
    protected int _interval;

    public DateTime NextTime { get; private set; } = DateTime.Now;

    public abstract Task Run();

    protected BTaskItem(int repeat, int interval)
    {
        _repeat = repeat;
        // A negative interval is clamped to zero, so the task is due again right away.
        _interval = interval > 0 ? interval : 0;
    }

    public string Id { get; protected set; }

    public string AgregateId { get; protected set; }

    public int Rank { get; internal set; }

    public int Order { get; set; }

    /// <summary>
    /// With repeat 3 the task runs three times: the count drops to 2, then 1, then 0, and CalcNext
    /// returns false. A repeat of 0 gives a single run, and a negative repeat is never decremented,
    /// so the task repeats forever.
    /// </summary>
    public bool CalcNext()
    {
        if (_repeat > 0)
            _repeat--;
        if (_repeat == 0)
            return false;

        var now = DateTime.Now;

        // Schedules from the planned time, not the finish time. Due 10:00:00, finished
        // 10:00:00.050, interval 1000 gives 10:00:01. If finished at 10:00:05 it gives now, so the
        // task is due at once.
        NextTime = Max(Min(NextTime, now).AddMilliseconds(_interval), now);

        return true;
    }

    protected static DateTime Min(DateTime dt1, DateTime dt2) => dt1 < dt2 ? dt1 : dt2;
    protected static DateTime Max(DateTime dt1, DateTime dt2) => dt1 > dt2 ? dt1 : dt2;
}
