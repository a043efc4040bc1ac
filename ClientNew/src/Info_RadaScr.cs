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

    public static Char SetCharInfo(short head, short body, short leg, short bag)
    {
        // The character drawn on a card: its head, body, legs and bag.
        return new Char { head = head, body = body, leg = leg, bag = bag };
    }

    public void SetAmount(sbyte amount, sbyte maxAmount)
    {
        this.amount = amount;
        this.maxAmount = maxAmount;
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
