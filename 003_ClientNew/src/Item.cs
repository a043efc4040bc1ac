using System;

public class Item
{
    public int buyCoin;
    public int buyGold;
    public int buySpec;
    public sbyte buyType;
    public int compare;
    public string content;
    public short iconSpec;
    public int indexUI;
    public string info;
    public bool isBuySpec;
    public sbyte isMe;
    public short itemId;
    public ItemOption[] itemOption;
    public long levelRequire;
    public bool newItem;
    public int quantity;
    public string reason;
    public ItemTemplate template;

    public void getCompare()
    {
        throw new NotImplementedException();
    }

    public void setPartTemp(short value1, short value2, short value3, short value4)
    {
        throw new NotImplementedException();
    }
}
