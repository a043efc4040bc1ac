/*
 * Caches images by name, each with an rgb byte and a palX, palY pair, and keeps them as local
 * records. saveRMS writes a record under "ImgByName_" plus the name, getImagePath reads it back
 * into a table, and SetImage puts an image straight into the static table.
 */
using System;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class ImgByName
{
    public static MyHashTable hashImagePath = new MyHashTable();
    private const string RMS_PREFIX = "ImgByName_";
    public Image img;
    public sbyte rgb;
    public short palX;
    public short palY;

    /// <summary>
    /// The cache filled is the table passed in, which may differ from the static hashImagePath.
    /// </summary>
    public static void getImagePath(string text, MyHashTable hashImagePath)
    {
        // An image by name is taken from the record saveRMS kept, once; one the server never sent
        // stays missing.
        if (hashImagePath.containsKey(text))
            return;
        byte[] data = Rms.loadRMS(RMS_PREFIX + text);
        // A record shorter than its five-byte header caches nothing, so the next call reads
        // storage again.
        if (data == null || data.Length < 5)
            return;
        Image image = Image.createImage(data, 5, data.Length - 5);
        // Example: palX 300 is saved as bytes 1 and 44, and 1 << 8 | 44 gives 300 back; -1 saved
        // as 255, 255 reads as 65535, which the short cast returns to -1.
        hashImagePath.put(text, new ImgByName { img = image, rgb = (sbyte)data[0], palX = (short)(data[1] << 8 | data[2]), palY = (short)(data[3] << 8 | data[4]) });
    }

    public static void saveRMS(string namImagePath, sbyte namRgb, byte[] pngBytes, short namPalX, short namPalY)
    {
        // The record: rgb, palX and palY (big-endian), then the PNG bytes.
        byte[] data = new byte[5 + pngBytes.Length];
        data[0] = (byte)namRgb;
        data[1] = (byte)(namPalX >> 8);
        data[2] = (byte)namPalX;
        data[3] = (byte)(namPalY >> 8);
        data[4] = (byte)namPalY;
        pngBytes.CopyTo(data, 5);
        Rms.saveRMS(RMS_PREFIX + namImagePath, data);
    }

    public static void SetImage(string namImagePath, Image image, sbyte namRgb, short namPalX, short namPalY)
    {
        hashImagePath.put(namImagePath, new ImgByName { img = image, rgb = namRgb, palX = namPalX, palY = namPalY });
    }
}
