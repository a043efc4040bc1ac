/// <summary>
/// A boss mob: the map loaders add it to GameScr.vMob in place of the plain Mob.
/// </summary>
public class NewBoss : Mob
{
    public NewBoss(int mobId, short x, short y, int templateId, long hp, long maxHp, sbyte sys)
    {
        this.mobId = mobId;
        this.x = x;
        this.y = y;
        this.templateId = templateId;
        this.hp = hp;
        this.maxHp = maxHp;
        this.sys = sys;
    }
}
