using System;

public class Info_RadaScr
{
    public short id;
    public int level;

    /// <summary>
    /// Returns the first entry of the list with this id, or null.
    /// </summary>
    public static Info_RadaScr GetInfo(MyVector list, short id)
    {
        for (int i = 0; i < list.size(); i++)
        {
            Info_RadaScr info = (Info_RadaScr)list.elementAt(i);
            if (info.id == id)
                return info;
        }
        return null;
    }

    public static Char SetCharInfo(short value1, short value2, short value3, short value4)
    {
        throw new NotImplementedException();
    }

    public void SetAmount(sbyte value1, sbyte value2)
    {
        throw new NotImplementedException();
    }

    public void SetInfo(short iconId, int id, short idOption, sbyte type3, sbyte type5, short iconUse, string name, string content, Char chUse, ItemOption[] itemOptions)
    {
        throw new NotImplementedException();
    }

    public void SetLevel(sbyte level)
    {
        this.level = level;
    }

    public void SetUse(sbyte use)
    {
        throw new NotImplementedException();
    }
}
