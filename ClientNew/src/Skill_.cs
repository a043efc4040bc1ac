/// <summary>
/// Holds plain data for skill painting: SkillPaint keeps SkillInfoPaint arrays for standing and
/// flying, and SmallDart keeps a position.
/// </summary>
public class SkillInfoPaint
{
    public int status, effS0Id, e0dx, e0dy, effS1Id, e1dx, e1dy, effS2Id, e2dx, e2dy, arrowId, adx, ady;
}

public class SkillPaint
{
    public int id, effectHappenOnMob, numEff;
    public SkillInfoPaint[] skillStand, skillfly;
}

public class SmallDart
{
    public int index, x, y;
    public SmallDart(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
