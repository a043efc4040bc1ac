/// <summary>
/// Plain record pairing a class id and name with its skill templates.
/// </summary>
public class NClass
{
    public byte classId;
    public string name;
    public SkillTemplate[] skillTemplates;
}
