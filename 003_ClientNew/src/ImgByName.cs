using System;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class ImgByName
{
    public static MyHashTable hashImagePath = new MyHashTable();

    public static void getImagePath(string text, MyHashTable hashImagePath)
    {
        throw new NotImplementedException();
    }

    public static void saveRMS(string namImagePath, sbyte namRgb, byte[] pngBytes, short namPalX, short namPalY)
    {
        throw new NotImplementedException();
    }

    public static void SetImage(string namImagePath, Image image, sbyte namRgb, short namPalX, short namPalY)
    {
        throw new NotImplementedException();
    }
}
