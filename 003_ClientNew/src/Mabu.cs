using System;

public class Mabu
{
    public void eat(int value)
    {
        throw new NotImplementedException();
    }

    public void setSkill(sbyte skillId, short timeStart, short value, Char[] chars, int[] values)
    {
        throw new NotImplementedException();
    }
}
