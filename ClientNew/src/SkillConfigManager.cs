using System;

public class SkillConfigManager
{
    public static void ApplyToTemplate(SkillTemplate skillTemplate)
    {
        // Would put skills.json's description and damage on the template (CreateSkill's comment);
        // nothing in the project gives that file's shape, so none is loaded and the template keeps
        // what the server sent.
    }

    public static void LoadConfig(bool forceReload)
    {
        // skills.json as -74 saves it: nothing in the project gives its keys or shape, so it is
        // not read.
    }
}
