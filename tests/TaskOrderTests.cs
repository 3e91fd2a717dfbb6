/*
 * Tests of the TaskOrder scheduler using delegate-backed jobs. Job adapts a Func<Task> to
 * BTaskItem with an id, rank, optional aggregate id and repeat count. Merge claims every item
 * whose aggregate id is M and replaces the group with one rank-0 job whose id joins the sorted ids
 * with a plus sign. The first test checks run order, duplicate rejection, removal and merging; the
 * second checks that Stop halts a repeating job and Run resumes it.
 */
using System.Collections.Concurrent;
using TaskManager;
using TaskManager.Interfaces;

namespace Tests;

public class TaskOrderTests
{
    class Job : BTaskItem
    {
        private readonly Func<Task> _run;
        public Job(string id, int rank, Func<Task> run, string agg = null, int repeat = 1) : base(repeat, 0)
        {
            Id = id;
            Rank = rank;
            AgregateId = agg;
            _run = run;
        }
        public override Task Run() => _run();
    }

    class Merge : ITaskAggregator
    {
        private readonly Func<string, Func<Task>> _log;
        public Merge(Func<string, Func<Task>> log) => _log = log;
        public string Id => "M";
        public bool CheckTask(ITaskItem item) => item.AgregateId == Id;
        public IEnumerable<ITaskItem> Union(IEnumerable<ITaskItem> items)
        {
            var id = string.Join("+", items.Select(i => i.Id).OrderBy(i => i));
            // Because the merged job has rank 0, m1 and m2, both rank 5, run before every rank 1
            // task, as the single job m1+m2.
            return new[] { new Job(id, 0, _log(id)) };
        }
    }

    [Fact]
    public async Task T1_DueTasksByRankThenOrder_RepeatsEnd_AggregatorMerges_RemovedNeverRuns()
    {
        var log = new ConcurrentQueue<string>();
        Func<Task> Log(string id) => () => { log.Enqueue(id); return Task.CompletedTask; };
        var release = new TaskCompletionSource();
        using var order = new TaskOrder(100);
        order.SetAgregator(new Merge(Log), false);

        // The first task holds the loop until every other task is queued.
        order.SetTask(new Job("hold", 0, () => release.Task), false);
        order.SetTask(new Job("r2", 2, Log("r2")), false);
        order.SetTask(new Job("r1a", 1, Log("r1a")), false);
        order.SetTask(new Job("r1b", 1, Log("r1b")), false);
        order.SetTask(new Job("rep", 3, Log("rep"), repeat: 2), false);
        order.SetTask(new Job("m1", 5, Log("m1"), "M"), false);
        order.SetTask(new Job("m2", 5, Log("m2"), "M"), false);
        order.SetTask(new Job("gone", 0, Log("gone")), false);
        // A second task with the already queued id r2 is refused, so r2bis never runs.
        Assert.False(order.SetTask(new Job("r2", 0, Log("r2bis")), false));
        Assert.True(order.RemoveTask("gone"));
        release.SetResult();

        for (int i = 0; i < 50 && log.Count < 6; i++) await Task.Delay(100);
        // The expected order after hold is the merged rank-0 job, then the rank 1 tasks in
        // insertion order, then rank 2, then rank 3 run twice for repeat: 2. The task gone was
        // removed before release and never appears.
        Assert.Equal(new[] { "m1+m2", "r1a", "r1b", "r2", "rep", "rep" }, log);
        Assert.Empty(order.GetTasks());
    }

    [Fact]
    public async Task T2_StopEndsTheLoop_RunStartsItAgain()
    {
        var runs = 0;
        using var order = new TaskOrder(50);
        order.SetTask(new Job("rep", 0, () => { runs++; return Task.Delay(20); }, repeat: 10000), false);
        for (int i = 0; i < 50 && runs == 0; i++) await Task.Delay(100);
        // The 300 ms pause lets a run already in progress finish before counting, so the following
        // 500 ms must show no new runs.
        await order.Stop();
        await Task.Delay(300);
        var stopped = runs;
        await Task.Delay(500);
        Assert.Equal(stopped, runs);
        await order.Run();
        for (int i = 0; i < 50 && runs == stopped; i++) await Task.Delay(100);
        Assert.True(runs > stopped);
    }
}
