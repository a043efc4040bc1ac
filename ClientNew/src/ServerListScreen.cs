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

    /// <summary>
    /// Reads the server list from its text form: entries "name:address:port:language" separated
    /// by ",". An entry with fewer than four parts is skipped; a text without any usable entry
    /// leaves the current list.
    /// </summary>
    public static void getServerList(string linkDefault)
    {
        if (string.IsNullOrEmpty(linkDefault)) return;
        var entries = new System.Collections.Generic.List<string[]>();
        foreach (string entry in linkDefault.Split(','))
        {
            string[] parts = entry.Trim().Split(':');
            if (parts.Length >= 4 && ushort.TryParse(parts[2], out _) && short.TryParse(parts[3], out _))
                entries.Add(parts);
        }
        if (entries.Count == 0) return;
        nameServer = new string[entries.Count];
        address = new string[entries.Count];
        port = new short[entries.Count];
        language = new short[entries.Count];
        for (int i = 0; i < entries.Count; i++)
        {
            nameServer[i] = entries[i][0];
            address[i] = entries[i][1];
            // Kept in a short as ServerConfig keeps it; ports above 32767 come back through ushort.
            port[i] = (short)ushort.Parse(entries[i][2]);
            language[i] = short.Parse(entries[i][3]);
        }
    }

    /// <summary>
    /// The screen lists nameServer directly, so a new list leaves no per-server commands to
    /// rebuild.
    /// </summary>
    public void initCommand()
    {
    }

    /// <summary>
    /// Shows the screen in its download state and asks the server for the resource list, which
    /// arrives as command -74 subtype 1.
    /// </summary>
    public void show2()
    {
        switchToMe();
        isGetData = true;
        demPercent = 0;
        percent = 0;
        Service.gI().getResource(1, null);
    }

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }
}
