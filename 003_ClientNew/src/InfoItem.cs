public class InfoItem
{
    public Char charInfo;
    public bool isOnline;
    public string s;

    public InfoItem(string name)
    {
        s = name;
    }
}
