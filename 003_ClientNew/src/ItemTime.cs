using System;

public class ItemTime
{
    public ItemTime(short value, short seconds)
    {
    }

    public static ItemTime getItemById(short value)
    {
        throw new NotImplementedException();
    }

    public static bool isExistItem(short value)
    {
        throw new NotImplementedException();
    }

    public void initTime(short seconds)
    {
        throw new NotImplementedException();
    }
}
