using System;
using System.Collections.Generic;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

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
    public static object currentDialog;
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
    public static Menu menu;
    public static MyVector messageServer = new MyVector();
    public static float minutesPerGameDay;
    public static bool open3Hour;
    public static Panel panel;
    public static Panel panel2;
    public static Assets.src.g.RegisterScreen registerScr;
    public static ServerListScreen serverScr;
    public static ServerListScreen serverScreen;
    public static int taskTick;
    public static int timeLoading;
    public static float weatherCelestialVisibility;

    public static void clearAllPointerEvent()
    {
        throw new NotImplementedException();
    }

    public static void clearKeyHold()
    {
        throw new NotImplementedException();
    }

    public static void clearKeyPressed()
    {
        throw new NotImplementedException();
    }

    public static void connect()
    {
        throw new NotImplementedException();
    }

    public static void debug(string tag, int level)
    {
        // A trace of where a handler is, by tag.
        Cout.println("[debug " + level + "] " + tag);
    }

    public static void endDlg()
    {
        currentDialog = null;
    }

    public static bool IsBootstrapReady()
    {
        throw new NotImplementedException();
    }

    public static bool isGetResourceFromServer()
    {
        throw new NotImplementedException();
    }

    public static void loadBG(int bgID)
    {
        throw new NotImplementedException();
    }

    public static void loadBorder()
    {
        throw new NotImplementedException();
    }

    public static Image loadImage(string path)
    {
        throw new NotImplementedException();
    }

    public static void loadNatureEffectsConfig(bool force)
    {
        throw new NotImplementedException();
    }

    public static void loadWorldEventsConfig(bool force)
    {
        throw new NotImplementedException();
    }

    public static void parseAndApplyNatureEffectsJson(string json)
    {
        throw new NotImplementedException();
    }

    public static void parseAndApplyWorldEventsJson(string json)
    {
        throw new NotImplementedException();
    }

    public static void ReloadAllAssets()
    {
        throw new NotImplementedException();
    }

    public static void startOK(string info, int actionID, object p)
    {
        throw new NotImplementedException();
    }

    public static void startOKDlg(string info)
    {
        throw new NotImplementedException();
    }

    public static void StartUiFadeIn()
    {
        throw new NotImplementedException();
    }

    public void doResetToLoginScr(ServerListScreen serverListScreen)
    {
        throw new NotImplementedException();
    }

    public void keyPressedz(int keyCode)
    {
        throw new NotImplementedException();
    }

    public void keyReleasedz(int keyCode)
    {
        throw new NotImplementedException();
    }

    public void paint(mGraphics g)
    {
        throw new NotImplementedException();
    }

    public void pointerDragged(int x, int y)
    {
        throw new NotImplementedException();
    }

    public void pointerMouse(int x, int y)
    {
        throw new NotImplementedException();
    }

    public void pointerPressed(int x, int y)
    {
        throw new NotImplementedException();
    }

    public void pointerReleased(int x, int y)
    {
        throw new NotImplementedException();
    }

    public void scrollMouse(int direction)
    {
        throw new NotImplementedException();
    }
}
