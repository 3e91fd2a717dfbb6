using System;
using System.Threading.Tasks;

namespace TaskManager.Interfaces;
/// <summary>
/// Модель задачи
/// </summary>
public interface ITaskItem {
    public string Id { get; }
    /// <summary>
    /// Tasks with the same AgregateId may be merged by the aggregator with that id.
    /// </summary>
    public string AgregateId { get; }
    /// <summary>
    /// Основной метод выполнения задачи
    /// </summary>
    public Task Run();
    /// <summary>
    /// Расчет времениследующего выполнения
    /// </summary>
    /// <returns>true - задача активна false - Задача завершена</returns>
    public bool CalcNext();
    /// <summary>
    /// Время следующего старта
    /// </summary>
    public DateTime NextTime { get; }
    /// <summary>
    /// Приоритет задачи
    /// </summary>
    public int Rank { get; }
    /// <summary>
    /// Set by the task order, unlike the other members, which are read-only.
    /// </summary>
    public int Order { get; set; }
}
