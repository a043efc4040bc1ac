using System;

public class Mob
{
    public static MobTemplate[] arrMobTemplate;
    public static MyVector newMob = new MyVector();
    public bool changBody;
    public long cur;
    public long dame;
    public long dameMp;
    public int dir;
    public int h;
    public long hp;
    public bool injureThenDie;
    public bool isBoss;
    public bool isBusyAttackSomeOne;
    public bool isFreez;
    public bool isMobMe;
    public long last;
    public int level;
    public sbyte levelBoss;
    public long maxHp;
    public int mobId;
    public sbyte seconds;
    public int smallBody;
    public int status;
    public sbyte sys;
    public int templateId;
    public int typeSuperEff;
    public int w;
    public int x;
    public int xFirst;
    public int xSd;
    public int y;
    public int yFirst;
    public int ySd;
    public EffectFrame[] frameCache;
    public int per;

    public Mob()
    {
    }

    public Mob(int mobId, bool isNPC, bool isAttack, bool isFromDead, bool isBlind, bool isDontMove, short templateId, short status, long hp, int levelBoss, long maxHp, int x, int y, short level, short bossState)
    {
        this.mobId = mobId;
        this.templateId = templateId;
        this.status = status;
        this.hp = hp;
        this.maxHp = maxHp;
        this.x = x;
        this.y = y;
        this.level = level;
    }

    public void attackOtherMob(Mob mob)
    {
        // A summoned monster turns on another monster.
        if (mob == null)
            return;
        dir = mob.x > x ? 1 : -1;
    }

    public void getData()
    {
        // The monster takes its size from its template's data, which command 11 brings (the tree has no
        // request for it); without that data it keeps the size it has.
        MobTemplate template = getTemplate();
        if (template?.data == null)
            return;
        w = template.data.width;
        h = template.data.height;
    }

    public int getH()
    {
        if (h > 0)
            return h;
        MobTemplate template = getTemplate();
        return template?.data != null ? template.data.height : 0;
    }

    /// <summary>The template of templateId in Mob.arrMobTemplate, or null before it arrived.</summary>
    public MobTemplate getTemplate()
    {
        if (arrMobTemplate == null || templateId < 0 || templateId >= arrMobTemplate.Length)
            return null;
        return arrMobTemplate[templateId];
    }

    public int getY()
    {
        return y;
    }

    public void ResetFrameCache()
    {
        // The next paint takes its frames from the template's data again.
        frameCache = null;
    }

    public void setAttack(Char ch)
    {
        // The monster strikes the character with the damage the server set in dame.
        if (ch == null)
            return;
        dir = ch.cx > x ? 1 : -1;
        ch.doInjure(dame, dameMp, false, true);
    }

    public void setInjure()
    {
        // The hit pose; the tree has no monster frames to pose.
    }

    public void startDie()
    {
        // Status 0 is a dead monster; the handlers skip one already dead.
        hp = 0;
        status = 0;
        updateHp_bar();
    }

    public void updateHp_bar()
    {
        // The HP bar shows the percent of HP left.
        per = maxHp > 0 ? (int)Math.Clamp(hp * 100 / maxHp, 0L, 100L) : 0;
    }
}
