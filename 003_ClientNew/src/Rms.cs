using System;

public class Rms
{
    public static void clearAll()
    {
        throw new NotImplementedException();
    }

    public static void DeleteStorage(string text)
    {
        throw new NotImplementedException();
    }

    public static byte[] loadRMS(string text)
    {
        throw new NotImplementedException();
    }

    public static int loadRMSInt(string text)
    {
        throw new NotImplementedException();
    }

    public static string loadRMSString(string text)
    {
        throw new NotImplementedException();
    }

    public static void saveRMS(string key, byte[] rmsBody)
    {
        throw new NotImplementedException();
    }

    public static void saveRMSInt(string text, int typeClient)
    {
        throw new NotImplementedException();
    }

    public static void saveRMSString(string text, string username)
    {
        throw new NotImplementedException();
    }
}
