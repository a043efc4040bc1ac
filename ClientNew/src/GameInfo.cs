/// <summary>
/// Plain data: an id, two strings and a read flag, with no behaviour.
/// </summary>
public class GameInfo
{
    public string content;
    public bool hasRead;
    public short id;
    public string main;
}
