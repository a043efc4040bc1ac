/// <summary>
/// An item template with id, name, part and type; the constructor sets id, type and name.
/// </summary>
public class ItemTemplate
{
    public int id;
    public string name;
    public short part;
    public int type;

    public ItemTemplate(short id, short type, short value1, string name, string description, short iconId, int price, short value2, short value3, bool noSell)
    {
        this.id = id;
        this.type = type;
        this.name = name;
    }
}
