/*
 * A schedulable task that reads the parameters of all its subscriptions from one device in a
 * single ReadList call, then gives each subscription only the values whose ids it asked for. Its
 * AgregateId is set to the ReadAggregation type name.
 */
using Lorlelia.Bus.Drivers.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using TaskManager;
using TaskManager.Interfaces;

namespace Configurator.BL.Services.TaskManager;
internal class SubscriptionReadCmd : BTaskItem, ITaskItem {
    private static string AggName = typeof(ReadAggregation).Name;
    public DateTime? NextTime { get; private set; } = DateTime.Now;

    public SubscriptionReadCmd(string id, int repeat = 1, int interval = -1) : base(repeat, interval) {
        Id = id;
        AgregateId = AggName;
    }

    public string SubscriptionName { get => Id; set => Id = value; }

    public IDevice Device { get; set; }
    public List<SubscriptionRead> Subs { get; set; }

    public override Task Run() {
        Stopwatch stopWatch = new Stopwatch();
        stopWatch.Start();
        var done = 0;
        try {
            Console.WriteLine($"Run {Id}");
            // Ids requested by several subscriptions are read once; e.g. subscriptions asking for
            // [a,b] and [b,c] read [a,b,c].
            var paramsList = Subs.SelectMany(s => s.ReadParams).Distinct().ToList();
            var read = Device.ReadList(paramsList).ToList();
            // The stopwatch stops right after the device read, so the time passed to the callbacks
            // covers only the read.
            stopWatch.Stop();
            foreach(var sub in Subs) {
                sub.Callback(
                    read.Where(w => sub.ReadParams.Contains(w.Id)),
                    stopWatch.ElapsedMilliseconds);
                // done counts delivered callbacks, so the catch block skips the subscriptions
                // already served.
                done++;
            }
        } catch (Exception) {
            // A failure notifies every subscription not yet given its values, with no values and a
            // null time.
            Subs.Skip(done).ToList().ForEach(s => s.Callback(Enumerable.Empty<IParamValue>(), null));
        }
        return Task.CompletedTask;
    }
}
