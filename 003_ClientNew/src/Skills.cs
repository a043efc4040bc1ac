using System;

public class Skills
{
    public static void add(Skill skill)
    {
        throw new NotImplementedException();
    }

    public static Skill get(short skillId)
    {
        throw new NotImplementedException();
    }
}
