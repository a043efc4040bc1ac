/// <summary>
/// Stores a task's id and current count, both set by the constructor.
/// </summary>
public class TaskOrder
{
    public short count;
    public sbyte taskId;

    public TaskOrder(sbyte taskId, short count, short maxCount, string name, string description, sbyte value1, sbyte value2)
    {
        this.taskId = taskId;
        this.count = count;
    }
}
