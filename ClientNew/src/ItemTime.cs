using System;

public class ItemTime
{
    public short id;

    public int seconds;

    public ItemTime(short id, short seconds)
    {
        this.id = id;
        initTime(seconds);
    }

    /// <summary>
    /// Returns the first timed item in Char.vItemTime with this id, or null.
    /// </summary>
    public static ItemTime getItemById(short id)
    {
        for (int i = 0; i < Char.vItemTime.size(); i++)
        {
            ItemTime itemTime = (ItemTime)Char.vItemTime.elementAt(i);
            if (itemTime.id == id)
                return itemTime;
        }
        return null;
    }

    public static bool isExistItem(short id)
    {
        return getItemById(id) != null;
    }

    public void initTime(short seconds)
    {
        // The timer starts again from seconds.
        this.seconds = seconds;
    }
}
