/// <summary>
/// Holds a skill option's id and its name, as plain data.
/// </summary>
public class SkillOptionTemplate
{
    public short id;
    public string name;
}
