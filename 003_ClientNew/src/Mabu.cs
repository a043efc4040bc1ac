using System;

/// <summary>
/// A character of the map that the clan handler finds with GameScr.findCharInMap.
/// </summary>
public class Mabu : Char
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
