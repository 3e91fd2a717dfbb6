/*
 * Contract for a disposable task scheduler with a tick time and an active state, holding tasks and
 * aggregators by id, set with a force flag or removed by id.
 */
using System;
using System.Collections.Generic;

namespace TaskManager.Interfaces;
public interface ITaskOrder : IDisposable {
    int TickTime { get; }
    bool IsActive { get; }
    IEnumerable<ITaskItem> GetTasks();
    ITaskItem GetTask(string id);
    bool SetTask(ITaskItem item, bool force);
    bool RemoveTask(string id);

    IEnumerable<ITaskAggregator> GetTasksAggregators();
    ITaskAggregator GetTaskAggregator(string id);
    bool SetAgregator(ITaskAggregator aggregator, bool force);
    bool RemoveAgregator(string id);
}
