using System;

public class ServerListScreen
{
    public static string[] address;
    public static bool bigOk;
    public static int countDieConnect;
    public static int demPercent;
    public static int ipSelect;
    public static bool isAutoConect;
    public static bool isGetData;
    public static short[] language;
    public static string linkDefault;
    public static bool loadScreen;
    public static string[] nameServer;
    public static short nBig;
    public static int percent;
    public static short[] port;
    public static bool stopDownload;
    public static string strWait;
    public static bool waitToLogin;

    public static void getServerList(string linkDefault)
    {
        throw new NotImplementedException();
    }

    public void initCommand()
    {
        throw new NotImplementedException();
    }

    public void show2()
    {
        throw new NotImplementedException();
    }

    public void switchToMe()
    {
        throw new NotImplementedException();
    }
}
