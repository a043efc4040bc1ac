using System;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.UI.Components;

public class GameScr
{
    public static bool canAutoPlay;
    public static int cmtoX;
    public static int cmtoY;
    public static int cmx;
    public static int cmxLim;
    public static int cmy;
    public static int cmyLim;
    public static Char currentCharViewInfo;
    public static long deltaTime;
    public static Image frBarLoad0;
    public static Image frBarLoad1;
    public static Image frBarLoad2;
    public static Image frBarLoad20;
    public static Image frBarLoad21;
    public static Image frBarLoad22;
    public static int gH;
    public static int gW;
    public static int hpPotion;
    public static Image imgCapcha;
    public static int indexRow;
    public static InfoMe info1 = new InfoMe();
    public static InfoMe info2 = new InfoMe();
    public static GameScr instance;
    public static bool isAutoPlay;
    public static bool isChangeZone;
    public static bool isLoadAllData;
    public static bool isMapSyncReceived;
    public static bool isNewClanMessage;
    public static sbyte isNewMember;
    public static bool isPaintInfoMe;
    public static bool isRightMouseDown;
    public static bool isShiftPressed;
    public static bool isViewClanInvite;
    public static Skill[] keySkill;
    public static int lastRightMouseX;
    public static int lastRightMouseY;
    public static int lockTick;
    public static sbyte mabuPercent;
    public static int[] mapTasks;
    public static NClass[] nClasss;
    public static Skill[] onScreenSkill;
    public static Part[] parts;
    public static InfoPhuBan phuban_Info;
    public static SkillPaint[] sks;
    public static int[] tasks;
    public static sbyte vcData;
    public static MyVector vCharInMap = new MyVector();
    public static sbyte vcItem;
    public static sbyte vcMap;
    public static sbyte vcSkill;
    public static MyVector vFlag = new MyVector();
    public static MyVector vItemMap = new MyVector();
    public static MyVector vMob = new MyVector();
    public static MyVector vNpc = new MyVector();
    public static sbyte vsData;
    public static sbyte vsItem;
    public static sbyte vsMap;
    public static sbyte vsSkill;
    public bool activeRongThan;
    public int auto;
    public short bgRID;
    public Command center;
    public Command cmdFocus;
    public int currentDragonEffId;
    public long dHP;
    public long dMP;
    public ItemOptionTemplate[] iOptionTemplates;
    public bool isFreez;
    public bool isMeCallRongThan;
    public bool isRongNamek;
    public bool isRongThanXuatHien;
    public int[] keyCapcha;
    public string keyInput;
    public Command left;
    public MagicTree magicTree;
    public short mapRID;
    public int[] maxPlayer;
    public Mob mobCapcha;
    public int[] numPlayer;
    public int[] pts;
    public int[] rank1;
    public int[] rank2;
    public string[] rankName1;
    public string[] rankName2;
    public Command right;
    public SkillOptionTemplate[] sOptionTemplates;
    public string strCapcha;
    public long timeRongThanEnd;
    public int typeTrade;
    public int typeTradeOrder;
    public int xR;
    public int yR;
    public byte zoneRID;
    public int[] zones;

    /// <summary>
    /// An effect played once at (hw, hh), the screen's middle when x is -1, moving by (value1,
    /// value2) per frame.
    /// </summary>
    public static void addEffectEnd(int effectId, int x, int y, int hw, int hh, int value1, int value2, int value3, Char target)
    {
        Effect eff = new Effect(effectId, hw, hh, 1, value1, value2);
        eff.isCenter = x == -1;
        EffecMn.addEff(eff);
    }

    /// <summary>
    /// Returns the first character in vCharInMap with this id, or null.
    /// </summary>
    public static Char findCharInMap(int charId)
    {
        for (int i = 0; i < vCharInMap.size(); i++)
        {
            Char ch = (Char)vCharInMap.elementAt(i);
            if (ch.charID == charId)
                return ch;
        }
        return null;
    }

    /// <summary>
    /// Returns the first mob in vMob with this id, or null.
    /// </summary>
    public static Mob findMobInMap(int mobId)
    {
        for (int i = 0; i < vMob.size(); i++)
        {
            Mob mob = (Mob)vMob.elementAt(i);
            if (mob.mobId == mobId)
                return mob;
        }
        return null;
    }

    /// <summary>
    /// Returns the first NPC in vNpc with this id, or null.
    /// </summary>
    public static Npc findNPCInMap(int npcId)
    {
        for (int i = 0; i < vNpc.size(); i++)
        {
            Npc npc = (Npc)vNpc.elementAt(i);
            if (npc.npcId == npcId)
                return npc;
        }
        return null;
    }

    public static GameScr gI()
    {
        if (instance == null)
            instance = new GameScr();
        return instance;
    }

    public static void loadCamera(bool flag, int cx, int cy)
    {
        throw new NotImplementedException();
    }

    public static void loadImg()
    {
        throw new NotImplementedException();
    }

    public static void OnRightMouseDrag(int dx, int dy)
    {
        throw new NotImplementedException();
    }

    public static void startFlyText(string text, int x, int y, int dx, int dy, int type)
    {
        throw new NotImplementedException();
    }

    public void activeRongThanEff(bool isOwner)
    {
        throw new NotImplementedException();
    }

    public void callRongThan(int xR, int yR)
    {
        throw new NotImplementedException();
    }

    public void chatVip(string arg)
    {
        throw new NotImplementedException();
    }

    public void createMenu(string[] menu, Npc npc)
    {
        throw new NotImplementedException();
    }

    public void doiMauTroi()
    {
        throw new NotImplementedException();
    }

    public void getFlagImage(int charId, short flagId)
    {
        throw new NotImplementedException();
    }

    public void giaodich(int charId)
    {
        throw new NotImplementedException();
    }

    public void hideRongThan()
    {
        throw new NotImplementedException();
    }

    public void hideRongThanEff()
    {
        throw new NotImplementedException();
    }

    public void initSelectChar()
    {
        throw new NotImplementedException();
    }

    public bool isMeCanAttackMob(Mob mobFocus)
    {
        throw new NotImplementedException();
    }

    public bool isVS()
    {
        throw new NotImplementedException();
    }

    public void loadGameScr()
    {
        throw new NotImplementedException();
    }

    public void loadSkillShortcut()
    {
        throw new NotImplementedException();
    }

    public void onCSkill(short[] skillIds)
    {
        throw new NotImplementedException();
    }

    public void onKSkill(short[] skillIds)
    {
        throw new NotImplementedException();
    }

    public void onOSkill(short[] skillIds)
    {
        throw new NotImplementedException();
    }

    public void readArrow()
    {
        throw new NotImplementedException();
    }

    public void readDart()
    {
        throw new NotImplementedException();
    }

    public void readEfect()
    {
        throw new NotImplementedException();
    }

    public void readPart()
    {
        throw new NotImplementedException();
    }

    public void readSkill()
    {
        throw new NotImplementedException();
    }

    public void sortSkill()
    {
        throw new NotImplementedException();
    }

    public void starVS()
    {
        throw new NotImplementedException();
    }

    /// <summary>Makes the map screen the one the canvas paints.</summary>
    public void switchToMe()
    {
        GameCanvas.currentScreen = this;
    }

    /// <summary>
    /// The map screen, back to front: the lights behind the tiles, each character's sun shadow,
    /// the glow of front-layer effects, then the HUD frames of my character and of what it has
    /// in focus. Tiles, background items, bodies and effects have no art of their own here.
    /// </summary>
    public void paint(mGraphics g)
    {
        WorldLightingManager.UpdateFrameLightSources();
        WorldLightingManager.PaintBehindTileRadialLights(g);
        paintSunShadow(g, Char.myCharz());
        for (int i = 0; i < vCharInMap.size(); i++)
            paintSunShadow(g, (Char)vCharInMap.elementAt(i));
        for (int i = 0; i < EffecMn.vEff.size(); i++)
        {
            // Lights of layers up to 3 were drawn behind the tiles; the front layer's go on top.
            if (EffecMn.vEff.elementAt(i) is Effect eff && (eff.layer == 4 || eff.layer == -4) && eff.isPaintz())
                WorldLightingManager.PaintEffectRadialLight(g, (int)eff.x, eff.y, eff);
        }
        UnitFrameRenderer.PaintPlayerFrame(g, 2, 2);
        UnitFrameRenderer.PaintTargetFrame(g, 2 + UnitFrameRenderer.FRAME_WIDTH + 4, 2);
    }

    /// <summary>The shadow under a character's feet, thrown by the sun of the map's hour.</summary>
    private static void paintSunShadow(mGraphics g, Char c)
    {
        if (c == null || TileMap.bong == null)
            return;
        var shadow = WorldLightingManager.GetSunShadow(TileMap.currGameHour, c.ch);
        if (shadow.Alpha <= 0.01f)
            return;
        g.drawShadow(TileMap.bong, c.cx - cmx + (int)shadow.X, c.cy - cmy, shadow.Scale, shadow.SkewX, shadow.Alpha);
    }
}
