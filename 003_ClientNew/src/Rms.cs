using System;

public class Rms
{
    public static void clearAll()
    {
        throw new NotImplementedException();
    }

    public static void DeleteStorage(string key)
    {
        throw new NotImplementedException();
    }

    public static byte[] loadRMS(string key)
    {
        throw new NotImplementedException();
    }

    public static int loadRMSInt(string key)
    {
        throw new NotImplementedException();
    }

    public static string loadRMSString(string key)
    {
        throw new NotImplementedException();
    }

    public static void saveRMS(string key, byte[] data)
    {
        throw new NotImplementedException();
    }

    public static void saveRMSInt(string key, int value)
    {
        throw new NotImplementedException();
    }

    public static void saveRMSString(string key, string value)
    {
        throw new NotImplementedException();
    }
}
