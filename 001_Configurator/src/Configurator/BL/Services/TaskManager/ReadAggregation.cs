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
        // With no subscription reads among the items, null is returned rather than an empty
        // sequence.
        if(!reads.Any())
            return null;
        // The merged command takes its device from the first read, so all items passed in are
        // assumed to target the same device.
        var dev = reads.First().Device;
        return new[] {
            new SubscriptionReadCmd($"AggRead {dev.Id}") {
                    Device = dev,
                    Subs = reads.SelectMany(s => s.Subs).ToList(),
                    Rank = reads.Max(s => s.Rank)
            },
        };
    }
}
