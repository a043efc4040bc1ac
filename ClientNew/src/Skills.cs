using System.Collections.Generic;

/// <summary>
/// Every skill the server has sent, by skill id.
/// </summary>
public class Skills
{
    private static readonly Dictionary<short, Skill> skills = new Dictionary<short, Skill>();

    /// <summary>
    /// Adds the skill, or replaces the one with the same id.
    /// </summary>
    public static void add(Skill skill)
    {
        skills[skill.skillId] = skill;
    }

    /// <summary>
    /// Returns null for an id no skill has been sent for.
    /// </summary>
    public static Skill get(short skillId)
    {
        skills.TryGetValue(skillId, out Skill skill);
        return skill;
    }
}
