using System;

public class SkillConfigManager
{
    public static void ApplyToTemplate(SkillTemplate skillTemplate)
    {
        throw new NotImplementedException();
    }

    public static void LoadConfig(bool forceReload)
    {
        throw new NotImplementedException();
    }
}
