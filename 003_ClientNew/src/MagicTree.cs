public class MagicTree
{
    public int currPeas;
    public int maxPeas;

    public MagicTree(int i, short npcStatus, short nx, short ny, short templateId, int uid)
    {
    }
}
