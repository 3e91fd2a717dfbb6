/*
 * Merges due tasks that share one aggregate id into a replacement set; the params overload
 * forwards to the enumerable one.
 */
namespace TaskManager.Interfaces;

public interface ITaskAggregator
{
    string Id { get;}

    bool CheckTask(ITaskItem item);

    IEnumerable<ITaskItem> Union(IEnumerable<ITaskItem> items);
    IEnumerable<ITaskItem> Union(params ITaskItem[] items) => Union((IEnumerable<ITaskItem>)items);
}
