using System;
using System.Collections.Generic;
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
    public static List<FlyText> vFlyText = new List<FlyText>();
    public MyVector vChatVip = new MyVector();
    public int giaoDichCharId = -1;
    public bool isVSStarted;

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
        // The view is the screen's size, centred on (cx, cy) in the map, -1 meaning my character's x or
        // y. The one caller passes false for flag; nothing says what true would change.
        gW = GameCanvas.w;
        gH = GameCanvas.h;
        cmxLim = (TileMap.tmw - 1) * TileMap.size - gW;
        cmyLim = (TileMap.tmh - 1) * TileMap.size - gH;
        cmx = cmtoX = (cx == -1 ? Char.myCharz().cx : cx) - gW / 2;
        cmy = cmtoY = (cy == -1 ? Char.myCharz().cy : cy) - gH / 2;
        clampCamera();
    }

    /// <summary>The camera's limits, as the map patch keeps them: x from 24 to cmxLim, y from 0 to cmyLim.</summary>
    private static void clampCamera()
    {
        if (cmx < 24) { cmx = cmtoX = 24; }
        if (cmx > cmxLim) { cmx = cmtoX = cmxLim; }
        if (cmy < 0) { cmy = cmtoY = 0; }
        if (cmy > cmyLim) { cmy = cmtoY = cmyLim; }
    }

    public static void loadImg()
    {
        // The bars of the game screen, from the same files the resource loader reads; each is loaded
        // once.
        frBarLoad0 ??= GameCanvas.loadImage("/mainImage/myTexture2dlineColor20.png");
        frBarLoad1 ??= GameCanvas.loadImage("/mainImage/myTexture2dlineColor21.png");
        frBarLoad2 ??= GameCanvas.loadImage("/mainImage/myTexture2dlineColor22.png");
        frBarLoad20 ??= GameCanvas.loadImage("/mainImage/myTexture2dlineColor00.png");
        frBarLoad21 ??= GameCanvas.loadImage("/mainImage/myTexture2dlineColor01.png");
        frBarLoad22 ??= GameCanvas.loadImage("/mainImage/myTexture2dlineColor02.png");
    }

    public static void OnRightMouseDrag(int dx, int dy)
    {
        // Dragging with the right button pulls the map along with the pointer, within the camera's limits.
        cmx = cmtoX = cmx - dx;
        cmy = cmtoY = cmy - dy;
        clampCamera();
    }

    public static void startFlyText(string text, int x, int y, int dx, int dy, int type)
    {
        // A figure or word that rises from (x, y) by (dx, dy) per tick, in the font of type.
        vFlyText.Add(new FlyText { text = text, x = x, y = y, dx = dx, dy = dy, type = type });
    }

    public void activeRongThanEff(bool isOwner)
    {
        // The dragon appears in the map; the owner's screen darkens with it.
        callRongThan(xR, yR);
        if (isOwner)
            doiMauTroi();
    }

    public void callRongThan(int xR, int yR)
    {
        this.xR = xR;
        this.yR = yR;
        isRongThanXuatHien = true;
    }

    public void chatVip(string arg)
    {
        vChatVip.addElement(arg);
    }

    public void createMenu(string[] menu, Npc npc)
    {
        // Each entry answers the npc with its index, as the menus of message 27 do.
        MyVector myVector = new MyVector();
        for (int i = 0; i < menu.Length; i++)
        {
            myVector.addElement(new Command(menu[i], GameCanvas.instance, 88819, (short)i));
        }
        GameCanvas.menu.startAt(myVector, 3);
    }

    public void doiMauTroi()
    {
        // The sky goes dark while the dragon is out and back when it leaves.
        GameCanvas.isNightSky = isRongThanXuatHien;
    }

    public void getFlagImage(int charId, short flagId)
    {
        // The image of a PK flag the server has listed (-103 type 2), given to the character flying it.
        Char ch = charId == Char.myCharz().charID ? Char.myCharz() : findCharInMap(charId);
        if (ch == null)
            return;
        for (int i = 0; i < vFlag.size(); i++)
        {
            PKFlag flag = (PKFlag)vFlag.elementAt(i);
            if (flag.cflag == flagId)
            {
                ch.flagImage = flag.IDimageFlag;
                return;
            }
        }
    }

    public void giaodich(int charId)
    {
        // The player who asks to trade, kept until the trade opens.
        giaoDichCharId = charId;
    }

    public void hideRongThan()
    {
        isRongThanXuatHien = false;
    }

    public void hideRongThanEff()
    {
        // The dragon leaves the map it was called in, and the sky clears.
        activeRongThan = false;
        hideRongThan();
        doiMauTroi();
    }

    public void initSelectChar()
    {
        // Called while the data is not all loaded, before a character enters a map or is made. The tree
        // gives nothing that it prepares and a later line reads, so there is nothing to do here.
    }

    public bool isMeCanAttackMob(Mob mobFocus)
    {
        // Monsters can always be attacked; a player's summoned monster only in a PK state.
        return mobFocus != null && (!mobFocus.isMobMe || Char.myCharz().cTypePk != 0);
    }

    public bool isVS()
    {
        return isVSStarted;
    }

    public void loadGameScr()
    {
        // The screen's own images, and no figures still rising from the map left behind.
        loadImg();
        vFlyText.Clear();
    }

    public void loadSkillShortcut()
    {
        // Without shortcuts from the server the fight skills fill the keys and the screen in order.
        if (keySkill == null)
            keySkill = fightSkills();
        if (onScreenSkill == null)
            onScreenSkill = fightSkills();
    }

    public void onCSkill(short[] skillIds)
    {
        // The selected skill, by template id.
        Skill[] skills = findSkills(skillIds);
        if (skills.Length > 0 && skills[0] != null)
            Char.myCharz().myskill = skills[0];
    }

    public void onKSkill(short[] skillIds)
    {
        keySkill = findSkills(skillIds);
    }

    public void onOSkill(short[] skillIds)
    {
        onScreenSkill = findSkills(skillIds);
    }

    public void readArrow()
    {
        // NR_arrow as -87 keeps it in Rms: nothing in the project gives the layout of its bytes
        // (no reader, no writer, no comment), so it is left unread.
    }

    public void readDart()
    {
        // NR_dart as -87 keeps it in Rms: nothing in the project gives the layout of its bytes
        // (no reader, no writer, no comment), so it is left unread.
    }

    public void readEfect()
    {
        // NR_effect as -87 keeps it in Rms: nothing in the project gives the layout of its bytes
        // (no reader, no writer, no comment), so it is left unread.
    }

    public void readPart()
    {
        // NR_part as -87 keeps it in Rms: nothing in the project gives the layout of its bytes (no
        // reader, no writer, no comment), so it is left unread and parts stays as it is.
    }

    public void readSkill()
    {
        // NR_skill as -87 keeps it in Rms: nothing in the project gives the layout of its bytes
        // (no reader, no writer, no comment), so it is left unread and sks stays as it is.
    }

    public void sortSkill()
    {
        sortByTemplate(Char.myCharz().vSkill);
        sortByTemplate(Char.myCharz().vSkillFight);
    }

    public void starVS()
    {
        // The fight in the arena starts now.
        isVSStarted = true;
    }

    /// <summary>Makes the map screen the one the canvas paints.</summary>
    public void switchToMe()
    {
        GameCanvas.currentScreen = this;
    }

    /// <summary>
    /// The map screen under this frame's sky, back to front: the lights behind the tiles, the
    /// background items, each character's sun shadow, the glow of front-layer effects, the front
    /// background items, then the HUD frames of my character and of what it has in focus. Tiles,
    /// bodies and effects have no art of their own here.
    /// </summary>
    public void paint(mGraphics g)
    {
        WorldWeatherEngine.Update();
        WorldLightingManager.UpdateFrameLightSources();
        WorldLightingManager.PaintBehindTileRadialLights(g);
        paintBgItems(g, false);
        paintSunShadow(g, Char.myCharz());
        for (int i = 0; i < vCharInMap.size(); i++)
            paintSunShadow(g, (Char)vCharInMap.elementAt(i));
        for (int i = 0; i < EffecMn.vEff.size(); i++)
        {
            // Lights of layers up to 3 were drawn behind the tiles; the front layer's go on top.
            if (EffecMn.vEff.elementAt(i) is Effect eff && (eff.layer == 4 || eff.layer == -4) && eff.isPaintz())
                WorldLightingManager.PaintEffectRadialLight(g, (int)eff.x, eff.y, eff);
        }
        paintBgItems(g, true);
        UnitFrameRenderer.PaintPlayerFrame(g, 2, 2);
        UnitFrameRenderer.PaintTargetFrame(g, 2 + UnitFrameRenderer.FRAME_WIDTH + 4, 2);
    }

    /// <summary>
    /// The map's background items of the front layer (4) or of the others, each in the light of
    /// the map's hour where it stands; an emissive item shines in its own colours. One standing on
    /// ground casts its canopy's shadow first.
    /// </summary>
    private static void paintBgItems(mGraphics g, bool front)
    {
        for (int i = 0; i < TileMap.vCurrItem.size(); i++)
        {
            if (TileMap.vCurrItem.elementAt(i) is not BgItem bi || (bi.layer == 4) != front)
                continue;
            if (BgItem.imgNew.get(bi.idImage + string.Empty) is not Image img || img.texture == null)
                continue;
            int w = img.texture.GetWidth();
            int h = img.texture.GetHeight();
            int x = bi.x - cmx;
            int y = bi.y - cmy;
            mGraphics.anchorBox(ref x, ref y, w, h, bi.isCenter ? 3 : 0);
            if (!front)
                WorldLightingManager.PaintTreeCanopyShadow(g, img, x, y, w, h);
            g.setTint(bi.isEmissive ? new Godot.Color(1f, 1f, 1f) : WorldLightingManager.GetFoliageModulate(bi.x, bi.y, TileMap.currGameHour, bi.layer));
            g.drawRegionScaled(img, 0, 0, w, h, bi.trans, bi.x - cmx, bi.y - cmy, w, h, bi.isCenter ? 3 : 0);
        }
        g.setTint(new Godot.Color(1f, 1f, 1f));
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

    /// <summary>
    /// The fight skills of my character, in order.
    /// </summary>
    private static Skill[] fightSkills()
    {
        MyVector v = Char.myCharz().vSkillFight;
        Skill[] skills = new Skill[v.size()];
        for (int i = 0; i < skills.Length; i++)
            skills[i] = (Skill)v.elementAt(i);
        return skills;
    }

    /// <summary>
    /// My character's skills of these template ids; an id it has no skill for (or -1) leaves an
    /// empty slot.
    /// </summary>
    private static Skill[] findSkills(short[] templateIds)
    {
        if (templateIds == null)
            return new Skill[0];
        Skill[] skills = new Skill[templateIds.Length];
        MyVector v = Char.myCharz().vSkill;
        for (int i = 0; i < templateIds.Length; i++)
        {
            for (int j = 0; j < v.size(); j++)
            {
                Skill skill = (Skill)v.elementAt(j);
                if (skill.template != null && skill.template.id == templateIds[i])
                {
                    skills[i] = skill;
                    break;
                }
            }
        }
        return skills;
    }

    private static void sortByTemplate(MyVector v)
    {
        List<Skill> skills = new List<Skill>();
        for (int i = 0; i < v.size(); i++)
            skills.Add((Skill)v.elementAt(i));
        skills.Sort((a, b) => (a.template?.id ?? 0).CompareTo(b.template?.id ?? 0));
        for (int i = 0; i < skills.Count; i++)
            v.setElementAt(skills[i], i);
    }

    /// <summary>
    /// One text of startFlyText.
    /// </summary>
    public class FlyText
    {
        public string text;
        public int x;
        public int y;
        public int dx;
        public int dy;
        public int type;
    }
}
