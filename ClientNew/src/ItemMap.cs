/// <summary>
/// A map item with an id, a player id and a position.
/// </summary>
public class ItemMap
{
    public short itemMapID;
    public int playerId;
    public int x;
    public int y;

    public ItemMap(int ownerId, short itemId, int itemTemplateId, int itemX, int itemY, int cat)
    {
        itemMapID = itemId;
    }
}
