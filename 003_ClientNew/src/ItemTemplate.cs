public class ItemTemplate
{
    public int id;
    public string name;
    public short part;
    public int type;

    public ItemTemplate(short i, short t1, short iconId1, string name1, string desc1, short iconId, int price1, short pd1, short ps1, bool noSell1)
    {
    }
}
