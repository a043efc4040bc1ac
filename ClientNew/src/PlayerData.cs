/// <summary>
/// Constructed from a character id, a name, three shorts and a long.
/// </summary>
public class PlayerData
{
    public PlayerData(int charId, string name, short value1, short value2, short value3, long value4)
    {
    }
}
