using System;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class TileMap
{
    public static bool allowFlood;
    public static int bgID;
    public static int bgType;
    public static Image bong;
    public static string currClimate;
    public static int currGameDay;
    public static double currGameHour;
    public static int currHumidity;
    public static string currSeason;
    public static int currTemperature;
    public static string currWeather;
    public static bool isAutumn;
    public static bool isRain;
    public static bool isStorm;
    public static int lastBgID;
    public static int lastType;
    public static int mapID;
    public static string mapName;
    public static string[] mapNames;
    public static int[] maps;
    public static int pxh;
    public static int pxw;
    public static int size;
    public static int tileID;
    public static ushort tmh;
    public static ushort tmw;
    public static int[] types;
    public static MyVector vCurrItem = new MyVector();
    public static MyVector vGo = new MyVector();
    public static MyVector vItemBg = new MyVector();
    public static byte zoneID;

    /// <summary>
    /// Returns the first background item template in vItemBg with this id, or null.
    /// </summary>
    public static BgItem getBIById(int id)
    {
        for (int i = 0; i < vItemBg.size(); i++)
        {
            BgItem bgItem = (BgItem)vItemBg.elementAt(i);
            if (bgItem.id == id)
                return bgItem;
        }
        return null;
    }

    /// <summary>
    /// The top, in pixels, of the highest ground tile (type 2) in column tileX; the map's bottom
    /// when the column has none.
    /// </summary>
    public static int GetGroundYAt(int tileX)
    {
        for (int ty = 0; ty < tmh; ty++)
        {
            if (tileTypeAt(tileX * size, ty * size, 2))
                return ty * size;
        }
        return tmh * size;
    }

    public static bool isExistMoreOne(int id)
    {
        // Whether the map already holds a background item of this id, so the next one is a repeat.
        for (int i = 0; i < vCurrItem.size(); i++)
        {
            if (((BgItem)vCurrItem.elementAt(i)).id == id)
                return true;
        }
        return false;
    }

    public static bool isVoDaiMap()
    {
        // The arena map, where -30's PK change starts a fight (map 130).
        return mapID == 130;
    }

    public static void loadMainTile()
    {
        // Tiles are single files (t/<index>.png in the resources cache) read when drawn; the tree names no
        // sheet or tile size for a tile set, so none is held for tileID.
    }

    public static void loadMap(int tileID)
    {
        pxw = tmw * size;
        pxh = tmh * size;
    }

    /// <summary>
    /// Tiles are read from the resources cache when the map draws them, and the handler has just
    /// dropped the cache's file list, so no tile image is held here to replace.
    /// </summary>
    public static void OnTileDownloaded(int tileIdx)
    {
    }

    /// <summary>Whether the tile under pixel (px, py) has all the type flags typeFlags.</summary>
    public static bool tileTypeAt(int px, int py, int typeFlags)
    {
        return (tileTypeAtPixel(px, py) & typeFlags) == typeFlags;
    }

    public static int tileTypeAtPixel(int cx, int cy)
    {
        // The type flags of the tile under a pixel; 0 outside the map or before one is loaded.
        if (types == null || size <= 0 || cx < 0 || cy < 0)
            return 0;
        int tx = cx / size;
        int ty = cy / size;
        if (tx >= tmw || ty >= tmh || ty * tmw + tx >= types.Length)
            return 0;
        return types[ty * tmw + tx];
    }
}
