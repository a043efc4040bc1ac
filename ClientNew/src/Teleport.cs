/// <summary>
/// Represents a teleport entry; addTeleport appends entries to vTeleport, the static list that
/// every caller shares.
/// </summary>
public class Teleport
{
    public static MyVector vTeleport = new MyVector();
    public Char Char;
    public int id;

    public Teleport(int x, int y, short headId, int dir, int value, bool isMe, short type)
    {
    }

    public static void addTeleport(Teleport teleport)
    {
        vTeleport.addElement(teleport);
    }
}
