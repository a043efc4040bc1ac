/// <summary>
/// Holds one skill's numbers, with template pointing to its SkillTemplate; Skills stores these
/// objects by skillId.
/// </summary>
public class Skill
{
    public int coolDown;
    public short curExp;
    public short damage;
    public short dx;
    public short dy;
    public long levelRequire;
    public short manaUse;
    public sbyte maxFight;
    public string moreInfo;
    public sbyte point;
    public short price;
    public short skillId;
    public SkillTemplate template;
}
