/// <summary>
/// Holds a character and whether it is online.
/// </summary>
public class InfoItem
{
    public Char charInfo;
    public bool isOnline;

    public InfoItem(string name)
    {
    }
}
