/*
 * Clan images are kept in one static list. addClanImage appends to it without checking for a
 * repeated ID, getClanImage scans it in insertion order for the first match, and isExistClanImage
 * is that search tested against null.
 */
using RALDARO.ClientNew.Infrastructure.Collections;

public class ClanImage
{
    public static MyHashTable idImages = new MyHashTable();
    public static MyVector vClanImage = new MyVector();
    public short dx;
    public short dy;
    public byte ID;
    public short[] idImage;
    public int luong;
    public string name;
    public int xu;

    public static void addClanImage(ClanImage clanImage)
    {
        vClanImage.addElement(clanImage);
    }

    /// <summary>
    /// Returns the first clan image in vClanImage with this ID, or null.
    /// </summary>
    public static ClanImage getClanImage(short id)
    {
        for (int i = 0; i < vClanImage.size(); i++)
        {
            ClanImage clanImage = (ClanImage)vClanImage.elementAt(i);
            // The byte ID widens to short for the comparison, so an id outside 0 to 255 never
            // matches.
            if (clanImage.ID == id)
                return clanImage;
        }
        return null;
    }

    public static bool isExistClanImage(byte id)
    {
        return getClanImage(id) != null;
    }
}
