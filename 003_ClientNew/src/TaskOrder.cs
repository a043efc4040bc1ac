public class TaskOrder
{
    public short count;
    public sbyte taskId;

    public TaskOrder(sbyte value1, short value2, short value3, string text1, string text2, sbyte value4, sbyte value5)
    {
    }
}
