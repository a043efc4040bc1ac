/// <summary>
/// Holds data shared by a skill's entries; skills holds the Skill objects that belong to it.
/// </summary>
public class SkillTemplate
{
    public string damInfo;
    public string[] description;
    public short iconId;
    public short id;
    public sbyte manaUseType;
    public sbyte maxPoint;
    public string name;
    public Skill[] skills;
    public sbyte type;
}
