using System;

public class ItemTemplates
{
    public static ItemTemplate get(short skillId)
    {
        throw new NotImplementedException();
    }

    public static void RemoveObsoleteIds(int count1)
    {
        throw new NotImplementedException();
    }

    public static void UpsertAtomic(ItemTemplate itemTemplate)
    {
        throw new NotImplementedException();
    }
}
