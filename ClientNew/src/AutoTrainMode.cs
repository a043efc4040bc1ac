/// <summary>
/// One static switch shared by the whole client, false until something sets it.
/// </summary>
public class AutoTrainMode
{
    public static bool isAutoTrain;
}
