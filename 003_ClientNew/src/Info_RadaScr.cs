using System;

public class Info_RadaScr
{
    public short id;
    public int level;

    public static Info_RadaScr GetInfo(MyVector list, short id)
    {
        throw new NotImplementedException();
    }

    public static Char SetCharInfo(short value1, short value2, short value3, short value4)
    {
        throw new NotImplementedException();
    }

    public void SetAmount(sbyte type4, sbyte type2)
    {
        throw new NotImplementedException();
    }

    public void SetInfo(short iconId, int value, short idOption, sbyte type3, sbyte type5, short iconUse, string name, string content, Char chUse, ItemOption[] itemOptions)
    {
        throw new NotImplementedException();
    }

    public void SetLevel(sbyte level)
    {
        throw new NotImplementedException();
    }

    public void SetUse(sbyte use)
    {
        throw new NotImplementedException();
    }
}
