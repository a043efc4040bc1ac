using System;

/// <summary>
/// A character of the map that the clan handler finds with GameScr.findCharInMap.
/// </summary>
public class Mabu : Char
{
    public sbyte skillId;
    public Char[] targets;
    public int[] targetValues;
    public int eatCharId = -1;

    public void eat(int charId)
    {
        eatCharId = charId;
    }

    public void setSkill(sbyte skillId, short timeStart, short value, Char[] chars, int[] values)
    {
        this.skillId = skillId;
        targets = chars;
        targetValues = values;
    }
}
