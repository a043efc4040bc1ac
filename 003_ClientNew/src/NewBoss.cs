public class NewBoss
{
    public NewBoss(int i, short x, short y, int templateId, long hp, long maxHp, sbyte sys)
    {
    }
}
