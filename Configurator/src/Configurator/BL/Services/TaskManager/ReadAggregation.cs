/*
 * Merges pending SubscriptionReadCmd tasks into one read command per device, so each device is
 * read once for all its subscribers.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Interfaces;

namespace Configurator.BL.Services.TaskManager;
internal class ReadAggregation : ITaskAggregator {
    public string Id => nameof(ReadAggregation);

    public bool CheckTask(ITaskItem item) {
        return item is SubscriptionReadCmd;
    }

    public IEnumerable<ITaskItem> Union(IEnumerable<ITaskItem> items) {
        var reads = items.Select(i => i as SubscriptionReadCmd).Where(i => i != null).ToList();
        // With no subscription reads among the items, null is returned rather than an empty list.
        if(!reads.Any())
            return null;
        // Commands are grouped by Device.Id; each merged command keeps the first command's device,
        // concatenates all subscriptions and takes the highest Rank, e.g. ranks 1 and 3 on one
        // device give one command with rank 3.
        return reads.GroupBy(r => r.Device.Id).Select(g => new SubscriptionReadCmd($"AggRead {g.Key}") {
                    Device = g.First().Device,
                    Subs = g.SelectMany(s => s.Subs).ToList(),
                    Rank = g.Max(s => s.Rank)
            }).ToList();
    }
}
