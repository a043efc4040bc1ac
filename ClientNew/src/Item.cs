/*
 * Holds an item's prices, options, template and text, takes its comparison value from the game
 * panel, and keeps the body parts used to try it on.
 */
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
    public short headTemp;
    public short bodyTemp;
    public short legTemp;
    public short bagTemp;

    public void getCompare()
    {
        // The panel computes compare from this item, so GameCanvas.panel has to be set before this
        // call or it throws.
        compare = RALDARO.ClientNew.Engine.GameCanvas.panel.getCompare(this);
    }

    public void setPartTemp(short head, short body, short leg, short bag)
    {
        // The parts a character would wear with this item, for trying it on in a shop.
        headTemp = head;
        bodyTemp = body;
        legTemp = leg;
        bagTemp = bag;
    }
}
