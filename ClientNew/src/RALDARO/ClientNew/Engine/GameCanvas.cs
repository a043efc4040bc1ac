using System;
using System.Collections.Generic;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Network.Core;
using ElleVia.Extensions;

namespace RALDARO.ClientNew.Engine;

/// <summary>
/// The game's canvas: screen state, dialogs, input and painting. MainGodot hands it the input
/// events and the paint call; the handlers set its state.
/// </summary>
public class GameCanvas
{
    public static HashSet<int> activeWorldEventIds;
    public static bool allowDayNight;
    public static bool boltActive;
    public static ChooseCharScr chooseCharScr;
    public static object currentScreen;
    public static string customBgLayersStr;
    public static int customSkyColor;
    public static MyHashTable danhHieu = new MyHashTable();
    public static float gameHour;
    public static int gameTick;
    public static int w;
    public static int h;
    public static int hw;
    public static int hh;
    public static Image imgLoadingBg;
    public static Image imgShuriken;
    public static GameCanvas instance;
    public static bool isBoltEff;
    public static bool isLoading;
    public static bool isNightSky;
    public static bool isPerpetualDark;
    public static bool isPlaySound;
    public static long lastCelestialUpdateMs;
    public static int lightningStrikesRemaining;
    public static int lightningTimer;
    public static LoginScr loginScr;
    public static bool lowGraphic;
    public static Menu menu = new Menu();
    public static MyVector messageServer = new MyVector();
    public static float minutesPerGameDay;
    public static bool open3Hour;
    public static Panel panel = new Panel();
    public static Panel panel2;
    public static Assets.src.g.RegisterScreen registerScr;
    public static ServerListScreen serverScr;
    public static ServerListScreen serverScreen;
    public static int taskTick;
    public static int timeLoading;
    public static float weatherCelestialVisibility;

    /// <summary>
    /// The screens the server's commands switch between exist from the start; serverScr and
    /// serverScreen are the one server list screen.
    /// </summary>
    public GameCanvas()
    {
        serverScreen = serverScr = new ServerListScreen();
        loginScr = new LoginScr();
        chooseCharScr = new ChooseCharScr();
    }

    /// <summary>
    /// Input as MainGodot hands it over, by the game's key code (MyKeyMap's, or the typed
    /// character): keys held down, keys pressed since last cleared and the last key pressed; the
    /// pointer in game coordinates and whether the left button is down.
    /// </summary>
    public static readonly HashSet<int> keyHold = new HashSet<int>();
    public static readonly HashSet<int> keyPressed = new HashSet<int>();
    public static int keyAsciiPress;
    public static int px;
    public static int py;
    public static bool isPointerDown;

    public static void clearAllPointerEvent()
    {
        // A press from before is not carried into what comes next; the pointer stays where it is.
        isPointerDown = false;
    }

    public static void clearKeyHold()
    {
        keyHold.Clear();
    }

    public static void clearKeyPressed()
    {
        keyPressed.Clear();
        keyAsciiPress = 0;
    }

    public static void connect()
    {
        // The transport registered at start keeps the address it was made with; once the cluster
        // JSON has moved GameMidlet.IP/PORT, a transport for the new address takes its place.
        var client = DIExtensions.GetModelI<RaldaroClientTransport>();
        if (client.Host != GameMidlet.IP || client.Port != GameMidlet.PORT)
        {
            client.Disconnect();
            client = new RaldaroClientTransport(GameMidlet.IP, GameMidlet.PORT);
            DIExtensions.SetModelI(client);
        }
        // Connected before returning: the -101 handler sends its login right after this call.
        if (!client.IsConnected)
            client.Connect();
    }

    public static void debug(string tag, int level)
    {
        // A trace of where a handler is, by tag.
        Cout.println("[debug " + level + "] " + tag);
    }

    /// <summary>
    /// The OK dialog startOK opened: its text and the action id its OK runs. Null text when no
    /// dialog is up.
    /// </summary>
    public static string dlgText;

    /// <summary>
    /// Closes the OK dialog and the wait dialog.
    /// </summary>
    public static void endDlg()
    {
        dlgText = null;
        InfoDlg.hide();
    }

    public static bool IsBootstrapReady()
    {
        // Ready once every bootstrap file the cluster JSON names is in the resources cache.
        string cacheRoot = Godot.ProjectSettings.GlobalizePath("user://resources_cache");
        foreach (var file in ServerConfig.BootstrapFiles)
        {
            if (!System.IO.File.Exists(System.IO.Path.Combine(cacheRoot, file)))
                return false;
        }
        return true;
    }

    /// <summary>
    /// server.json's auto_download_resource: whether the server's -74 download runs.
    /// </summary>
    public static bool isGetResourceFromServer()
    {
        return ServerConfig.AutoDownloadResource;
    }

    public static void loadBG(int bgID)
    {
        // The same background and type are not built twice; callers set TileMap.lastBgID to -1 to force it.
        if (bgID == TileMap.lastBgID && TileMap.bgType == TileMap.lastType)
            return;
        TileMap.lastBgID = bgID;
        TileMap.lastType = TileMap.bgType;
        // The tree names no file for a background's layers (nor the form of "bglayers"), so no layer
        // image is loaded.
    }

    public static void loadBorder()
    {
        // The dialog border pieces /mainImage/bd0.png to bd2.png: dialogs here are drawn in the
        // theme's colours, so no piece is loaded.
    }

    public static Image loadImage(string path)
    {
        return mSystem.loadImage(path);
    }

    public static void loadNatureEffectsConfig(bool force)
    {
        // Nothing in the project names the nature effects' config file or gives its shape, so
        // nothing is loaded.
    }

    public static void loadWorldEventsConfig(bool force)
    {
        // events.json as -74 saves it: nothing in the project gives its keys or shape, so it is
        // not read.
    }

    public static void parseAndApplyNatureEffectsJson(string json)
    {
        // The key/value action nature_json: nothing in the project gives this JSON's keys or the
        // fields they would set, so it is not applied.
    }

    public static void parseAndApplyWorldEventsJson(string json)
    {
        // The key/value action events_json: nothing in the project gives this JSON's keys or the
        // fields they would set (the active ids come in plain form with "events"), so it is not
        // applied.
    }

    public static void ReloadAllAssets()
    {
        // The canvas's own images, read again from the resources cache (null while not there).
        imgLoadingBg = loadImage("/mainImage/loading_bg.png");
        imgShuriken = loadImage("/mainImage/myTexture2df.png");
    }

    public static void startOK(string info, int actionID, object p)
    {
        dlgText = info;
    }

    public static void startOKDlg(string info)
    {
        // An OK dialog whose OK only closes it.
        startOK(info, 0, null);
    }

    public static void StartUiFadeIn()
    {
        // The tree gives no length or painter for the fade, so the screen that follows shows at once.
    }

    /// <summary>
    /// Back to the given server screen with the connection target taken from the selected
    /// server, so the next connect goes there.
    /// </summary>
    public void doResetToLoginScr(ServerListScreen serverListScreen)
    {
        int i = ServerListScreen.ipSelect;
        if (ServerListScreen.address != null && i >= 0 && i < ServerListScreen.address.Length)
        {
            GameMidlet.IP = ServerListScreen.address[i];
            GameMidlet.PORT = (ushort)ServerListScreen.port[i];
            LoginScr.serverName = ServerListScreen.nameServer[i];
        }
        serverListScreen.switchToMe();
    }

    public void keyPressedz(int keyCode)
    {
        keyAsciiPress = keyCode;
        keyHold.Add(keyCode);
        keyPressed.Add(keyCode);
    }

    public void keyReleasedz(int keyCode)
    {
        keyHold.Remove(keyCode);
    }

    /// <summary>
    /// Paints the current screen, then over it the panel while it is shown, the notice box and the
    /// OK dialog.
    /// </summary>
    public void paint(mGraphics g)
    {
        if (currentScreen is GameScr gameScr)
            gameScr.paint(g);
        if (panel != null && panel.isShow)
            panel.paint(g);
        if (InfoDlg.isShow)
            InfoDlg.paint(g);
        if (dlgText != null)
            InfoDlg.paintBox(g, dlgText, null);
    }

    public void pointerDragged(int x, int y)
    {
        px = x;
        py = y;
    }

    public void pointerMouse(int x, int y)
    {
        px = x;
        py = y;
    }

    public void pointerPressed(int x, int y)
    {
        px = x;
        py = y;
        isPointerDown = true;
    }

    public void pointerReleased(int x, int y)
    {
        px = x;
        py = y;
        isPointerDown = false;
    }

    public void scrollMouse(int direction)
    {
        // Nothing here scrolls with the wheel.
    }
}
