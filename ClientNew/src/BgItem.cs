using System;
using System.Collections.Generic;
using RALDARO.ClientNew.Infrastructure.Collections;

public class BgItem
{
    public static MyHashTable imgNew = new MyHashTable();
    public static byte[] newSmallVersion;
    public static MyVector vKeysLast = new MyVector();
    public static MyVector vKeysNew = new MyVector();
    public float animAmp;
    public float animSpeed;
    public int animType;
    public int coronaColor;
    public int coronaRadius;
    public string decorType;
    public short dx;
    public short dy;
    public bool enabled;
    public int id;
    public short idImage;
    public bool isAutumn;
    public bool isCenter;
    public bool isEmissive;
    public sbyte layer;
    public int[] tileX;
    public int[] tileY;
    public int trans;
    public short x;
    public short y;
    public List<int> eventIds = new List<int>();

    /// <summary>
    /// Drops every cached background image.
    /// </summary>
    public static void clearHashTable()
    {
        imgNew = new MyHashTable();
    }

    /// <summary>
    /// Whether the key is among the image keys of the map being loaded.
    /// </summary>
    public static bool isExistKeyNews(string key)
    {
        for (int i = 0; i < vKeysNew.size(); i++)
        {
            if ((string)vKeysNew.elementAt(i) == key)
                return true;
        }
        return false;
    }

    public void AddEventId(int evId)
    {
        // The world events this one belongs to; each id is kept once.
        if (!eventIds.Contains(evId))
            eventIds.Add(evId);
    }

    public void changeColor()
    {
        // The tree gives no colour for the blended copies ("blend1", "blend3"); the item is drawn in its own
        // image, tinted at paint by the map's light for its layer.
    }

    public void ResetEventIds()
    {
        eventIds.Clear();
    }
}
