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
        throw new NotImplementedException();
    }

    public void getData()
    {
        throw new NotImplementedException();
    }

    public int getH()
    {
        throw new NotImplementedException();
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
        throw new NotImplementedException();
    }

    public void ResetFrameCache()
    {
        throw new NotImplementedException();
    }

    public void setAttack(Char ch)
    {
        throw new NotImplementedException();
    }

    public void setInjure()
    {
        throw new NotImplementedException();
    }

    public void startDie()
    {
        throw new NotImplementedException();
    }

    public void updateHp_bar()
    {
        throw new NotImplementedException();
    }
}
