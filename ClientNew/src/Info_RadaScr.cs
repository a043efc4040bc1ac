using System;

public class Info_RadaScr
{
    public short id;
    public int level;
    public string name;
    public Char charUse;
    public ItemOption[] itemOption;
    public sbyte use;
    public sbyte amount;
    public sbyte maxAmount;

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
        // The character drawn on a card: its head, body, legs and bag.
        return new Char { head = value1, body = value2, leg = value3, bag = value4 };
    }

    public void SetAmount(sbyte value1, sbyte value2)
    {
        amount = value1;
        maxAmount = value2;
    }

    public void SetInfo(short iconId, int id, short idOption, sbyte type3, sbyte type5, short iconUse, string name, string content, Char chUse, ItemOption[] itemOptions)
    {
        // type5 0 shows the card with iconUse, otherwise with the character chUse. Nothing here
        // draws the card, so its icons, rank and text are not kept.
        this.id = (short)id;
        this.name = name;
        charUse = chUse;
        itemOption = itemOptions;
    }

    public void SetLevel(sbyte level)
    {
        this.level = level;
    }

    public void SetUse(sbyte use)
    {
        this.use = use;
    }
}
