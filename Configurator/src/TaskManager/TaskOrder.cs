/*
 * Runs registered tasks on one background loop. SetTask adds a task and starts or wakes the loop.
 * Each pass runs the tasks due within the next tick, merges same-aggregate tasks through a
 * matching aggregator, then reschedules or drops each task. Tasks sit in a concurrent dictionary
 * keyed by Id, and aggregators sit in a plain list. A cancellation source marks the loop as active
 * and is cancelled to cut its wait short; Stop also sets a flag that ends the loop.
 */
using TaskManager.Interfaces;

namespace TaskManager;

public class TaskOrder : ITaskOrder, IDisposable
{
    /// <summary>
    /// Non-null while a loop exists; Run uses it both to tell whether a loop was started and to
    /// wake that loop from its delay.
    /// </summary>
    private volatile CancellationTokenSource _cts;
    private volatile bool _stopped;
    private IList<ITaskAggregator> _agregators = new List<ITaskAggregator>();
    private System.Collections.Concurrent.ConcurrentDictionary<string, ITaskItem> _tasks = new();

    public TaskOrder(int tickTime)
    {
        TickTime = tickTime;
    }

    public int TickTime { get; }
    public bool IsActive => _cts != null;

    public IEnumerable<ITaskItem> GetTasks()
    {
        return _tasks.Values;
    }

    public ITaskItem GetTask(string id)
    {
        _tasks.TryGetValue(id, out var task);
        return task;
    }

    public bool SetTask(ITaskItem task, bool force = false)
    {
        if (task == null)
            return false;
        // An existing Id is replaced only when force is true.
        if (_tasks.ContainsKey(task.Id))
            if (!force)
                return false;

        // Order is the task count before insertion, so among tasks of equal Rank a later one runs
        // after earlier ones.
        task.Order = _tasks.Count;
        _tasks[task.Id] = task;
        Run();

        return true;
    }

    public bool RemoveTasks()
    {
        _tasks?.Clear();
        return true;
    }

    public bool RemoveTask(string id)
    {
        // After Dispose the dictionary is null, so this returns false.
        return _tasks?.TryRemove(id, out var t) ?? false;
    }

    public IEnumerable<ITaskAggregator> GetTasksAggregators()
    {
        return _agregators;
    }

    public ITaskAggregator GetTaskAggregator(string id)
    {
        return _agregators.FirstOrDefault(a => a.Id == id);
    }

    /// <summary>
    /// An aggregator with the same Id is swapped out only when force is true.
    /// </summary>
    public bool SetAgregator(ITaskAggregator agg, bool force = false)
    {
        if (agg == null)
            return false;

        var a = GetTaskAggregator(agg.Id);
        if (a != null)
        {
            if (force)
                _agregators.Remove(a);
            else
                return false;
        }

        _agregators.Add(agg);

        return true;
    }

    public bool RemoveAgregator(string id)
    {
        var agg = GetTaskAggregator(id);
        return (agg != null) && _agregators.Remove(agg);
    }

    /// <summary>
    /// If a loop exists, cancelling its source wakes it from its delay so new tasks are considered
    /// at once. Otherwise CompareExchange installs a new source, and only the caller that wins the
    /// exchange starts the loop.
    /// </summary>
    public Task Run()
    {
        _stopped = false;
        if (_cts != null)
            _cts.Cancel();
        else if (Interlocked.CompareExchange(ref _cts, new CancellationTokenSource(), null) == null)
            Task.Run(Loop);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Run clears the stop flag right after Stop sets it, so a running loop normally wakes and
    /// keeps going rather than ending.
    /// </summary>
    public Task Reset()
    {
        Stop();
        Run();

        return Task.CompletedTask;
    }

    public Task Stop()
    {
        _stopped = true;
        _cts?.Cancel();

        return Task.CompletedTask;

    }

    /// <summary>
    /// Setting _tasks to null ends Loop at its next condition check, and the cancel cuts short any
    /// pending delay.
    /// </summary>
    public void Dispose()
    {
        _agregators = null;
        _tasks = null;
        _cts?.Cancel();
    }

    /// <summary>
    /// Tasks due before now plus TickTime count as due: with TickTime 100, a task due 60 ms from
    /// now runs in this pass. Due tasks run one at a time by Rank, then Order, and a failure is
    /// printed and the next task still runs.
    /// </summary>
    private async Task Tick(CancellationTokenSource cts)
    {
        DateTime border = DateTime.Now.AddMilliseconds(TickTime);
        List<ITaskItem> tickTasks = _tasks.Values.Where(t => t.NextTime < border).ToList();

        var subOrders = Aggregate(tickTasks).OrderBy(t => t.Rank).ThenBy(t => t.Order);

        foreach (var t in subOrders)
        {
            try
            {
                await t.Run();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }

        // Rescheduling uses the original due list, not the merged one, so each aggregated task
        // advances its own schedule or is removed.
        foreach (var t in tickTasks)
            if(!t.CalcNext())
                RemoveTask(t.Id);
    }

    private IEnumerable<ITaskItem> Aggregate(IEnumerable<ITaskItem> tickTasks)
    {
        // A group is merged only when it has more than one task and an aggregator with that Id is
        // registered; otherwise its tasks pass through unchanged.
        var groups = tickTasks.GroupBy(t => t.AgregateId, (k, v) => new { Key = k, Items = v, Aggregator = v.Count() > 1 ? GetTaskAggregator(k) : null });

        var unmerged = groups.Where(e => e.Aggregator == null).SelectMany(g => g.Items);
        var merged = groups.Where(e => e.Aggregator != null).SelectMany(e => e.Aggregator.Union(e.Items));

        // Unmerged tasks come first and null results are dropped; Tick then re-sorts the combined
        // list.
        return unmerged.Concat(merged).Where(t => t != null);
    }

    private async Task Loop()
    {
        // Dispose sets _tasks to null and Stop sets _stopped, either of which ends this loop.
        while (_tasks != null && !_stopped)
        {
            try
            {
                await Tick(_cts);
                System.Console.WriteLine(_tasks?.Count);
                int delay = GetDelay();
                if (delay > 0)
                    await Task.Delay(delay, _cts.Token);

                if (_cts.IsCancellationRequested)
                    _cts.TryReset();
            }
            catch(TaskCanceledException) 
            {
                // A cancelled delay is the normal wake-up signal; the source is reset or replaced
                // so the loop keeps going unless Stop was called.
                if(!_cts.TryReset())
                    _cts = new CancellationTokenSource();
            }
            catch(Exception e) 
            {
                System.Console.WriteLine(e.ToString());
            }
        }

        // Clearing the source after the loop ends lets a later Run start a new loop.
        _cts = null;
    }

    /// <summary>
    /// With no tasks the loop waits one TickTime. Otherwise it waits until the earliest NextTime,
    /// so a task due 250 ms from now gives 250. An overdue task gives zero or a negative value, and
    /// Loop then skips the delay.
    /// </summary>
    private int GetDelay()
    {
        if((_tasks?.Count ?? 0) == 0) return TickTime;

        DateTime now = DateTime.Now;
        TimeSpan diff = _tasks.Values.Select(t => t.NextTime).Min() - now;

        return (int)diff.TotalMilliseconds;
    }
}
