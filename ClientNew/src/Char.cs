using System;
using System.Collections.Generic;

public class Char
{
    private static Char myChar;
    private static Char myPet;
    public static int[][] Arr_Head_2Fr;
    public static int[][][] CharInfo;
    public static sbyte companionMaxSlots;
    public static List<Char.CompanionSlotInfo> companionParty = new List<Char.CompanionSlotInfo>();
    public static sbyte companionVanguardIndex;
    public static int[] idAvatar;
    public static short[] idHead;
    public static bool ischangingMap;
    public static bool isLoadingMap;
    public static bool isLockKey;
    public static sbyte selectedCompanionSlot;
    public static MyVector vItemTime = new MyVector();
    public Item[] arrItemBag;
    public Item[] arrItemBody;
    public Item[] arrItemBox;
    public Item[][] arrItemShop;
    public Skill[] arrPetSkill;
    public Char[] attChars;
    public List<short> auras = new List<short>();
    public int backBag;
    public List<Char.BackDeco> backDecos = new List<Char.BackDeco>();
    public int bag;
    public short body;
    public Skill bookSkill;
    public int cCritDameFull;
    public int cCritDameServer;
    public sbyte cCriticalFull;
    public int cCriticalGoc;
    public long cDamFull;
    public long cDamGoc;
    public long cDefGoc;
    public long cDefull;
    public int cdir;
    public sbyte cDmgReduceServer;
    public long cExp;
    public short cFlag;
    public short cgender;
    public sbyte cGiamST;
    public int ch;
    public Char charFocus;
    public int charID;
    public long cHP;
    public long cHPFull;
    public long cHPGoc;
    public long cHPNew;
    public Clan clan;
    public int clanBag;
    public int clanID;
    public int clevel;
    public double cLevelPercent;
    public sbyte cMaxDmgCapServer;
    public short cMaxStamina;
    public long cMP;
    public long cMPFull;
    public long cMPGoc;
    public string cName;
    public sbyte cNeDonServer;
    public int cp3;
    public short cPk;
    public short cReflectServer;
    public short cRegenIntervalServer;
    public sbyte cspeed;
    public short cStamina;
    public sbyte ctaskId;
    public short cTypePk;
    public MovePoint currentMovePoint;
    public long currFreez;
    public string currStrLevel;
    public int cvx;
    public int cx;
    public short cxFocus;
    public short cxSend;
    public int cy;
    public short cyFocus;
    public short cySend;
    public long damHP;
    public short damPerPoint;
    public short defPerPoint;
    public int delayFall;
    public long dHP;
    public short eff5BuffHp;
    public short eff5BuffMp;
    public short expForOneAdd;
    public short flagImage;
    public sbyte freezSeconds;
    public int gaugeDuration;
    public int gaugePoint;
    public bool havePet;
    public short head;
    public short headICON;
    public short hpPerPoint;
    public short idAuraEff;
    public sbyte idEff_Set_Item;
    public short idFoot;
    public short idHat;
    public short idMount;
    public short idPet;
    public short[][] imgSpeacialSkill;
    public string[][] infoSpeacialSkill;
    public bool isCharge;
    public bool isCopy;
    public bool isCrit;
    public bool isDie;
    public bool isFlyAndCharge;
    public bool isFlyUp;
    public bool isFreez;
    public bool isHaveMount;
    public bool isInvisiblez;
    public bool isLockMove;
    public bool isMask;
    public bool isMiniPet;
    public bool isMob;
    public sbyte isMonkey;
    public bool isNhapThe;
    public bool isPet;
    public bool isPetInit;
    public bool isShadown;
    public bool isStandAndCharge;
    public bool isTeleport;
    public bool isUsePlane;
    public bool isUseSkillAfterCharge;
    public bool isWaitMonkey;
    public object itemFocus;
    public long last;
    public long lastFreez;
    public long lastUpdateTime;
    public short leg;
    public int luong;
    public int luongKhoa;
    public string luongKhoaStr;
    public string luongStr;
    public int maxGaugePoint;
    public bool meDead;
    public short menuSelect;
    public Mob mobFocus;
    public Mob mobMe;
    public short mpPerPoint;
    public Skill myskill;
    public NClass nClass;
    public Npc npcFocus;
    public int perCentMp;
    public int petDir;
    public RALDARO.ClientNew.Assets.src.g.PetFollow petFollow;
    public short petIntrinsicIcon;
    public string petIntrinsicName;
    public List<Panel.IntrinsicSlotInfo> petIntrinsicSlots = new List<Panel.IntrinsicSlotInfo>();
    public sbyte petStatus;
    public int petX;
    public int petY;
    public int rank;
    public sbyte role;
    public int seconds;
    public object skillPaint;
    public object skillPaintRandomPaint;
    public short skillTemplateId;
    public long statPoint;
    public int statusMe;
    public string strInfo;
    public string[] strLevel;
    public Task taskMaint;
    public MyVector taskOrders = new MyVector();
    public int tMobMeBorn;
    public MyVector vEff = new MyVector();
    public MyVector vSkill = new MyVector();
    public MyVector vSkillFight = new MyVector();
    public int wdx;
    public int wdy;
    public short wp;
    public int xSd;
    public long xu;
    public int xuInBox;
    public string xuStr;
    public int ySd;
    public string chatInfo;
    public bool isMabuHold;

    /// <summary>
    /// The player's own character, created on first use.
    /// </summary>
    public static Char myCharz()
    {
        if (myChar == null)
            myChar = new Char();
        return myChar;
    }

    /// <summary>
    /// The player's pet, created on first use.
    /// </summary>
    public static Char myPetz()
    {
        if (myPet == null)
            myPet = new Char();
        return myPet;
    }

    public static void taskAction(bool isNextStep)
    {
        // A new quest shows its name, a next step the name of that step. The npc of the current
        // step (GameScr.tasks, by npc template id) is marked.
        Task task = myCharz().taskMaint;
        bool hasStep = task.index < task.subNames.Length;
        string text = isNextStep ? (hasStep ? task.subNames[task.index] : null) : string.Join(" ", task.names);
        if (text != null)
        {
            GameScr.info1.addInfo(text, 0);
        }
        for (int i = 0; hasStep && i < GameScr.vNpc.size(); i++)
        {
            Npc npc = (Npc)GameScr.vNpc.elementAt(i);
            if (npc.template != null && npc.template.npcTemplateId == GameScr.tasks[task.index])
            {
                npc.isTaskEff = true;
            }
        }
    }

    public void addEffChar(Effect effect)
    {
        // An effect with the id of one already on the character replaces it.
        removeEffChar(0, effect.effId);
        vEffChar.addElement(effect);
    }

    public void addInfo(string info)
    {
        // What the character says shows over its head and goes to the chat line with the
        // character.
        chatInfo = info;
        GameScr.info2.addInfoWithChar(info, this, true);
    }

    public void applyCharLevelPercent()
    {
        // cLevelPercent is kept in hundredths of a percent, the scale the HUD divides by 100.
        cLevelPercent = RALDARO.ClientNew.Engine.LevelExpEngine.CalculateLevelAndExp(cExp).percent;
    }

    public void boxSort()
    {
        // The items of the box move to the front in their order; the empty slots go to the end.
        if (arrItemBox == null)
            return;
        var items = new List<Item>();
        foreach (var item in arrItemBox)
        {
            if (item != null)
                items.Add(item);
        }
        for (int i = 0; i < arrItemBox.Length; i++)
        {
            arrItemBox[i] = i < items.Count ? items[i] : null;
            if (arrItemBox[i] != null)
                arrItemBox[i].indexUI = i;
        }
    }

    public void checkHaveFoot()
    {
        // The foot decoration is painted from idFoot, which -71 sends; a negative id means none.
        if (idFoot < 0)
            idFoot = -1;
    }

    public void checkHavePet()
    {
        // A follower pet stays only while the character has one (idPet from -71).
        if (idPet < 0 && petFollow != null)
        {
            petFollow.remove();
            petFollow = null;
        }
    }

    public void createShadow(int x, int y, int value)
    {
        // The afterimage left where the character stood, shown for value ticks; nothing here draws it.
    }

    public void doInjure()
    {
        // The hit pose without damage figures, the one a server effect of type 2 asks for; the
        // tree has no character frames to pose.
    }

    public void doInjure(long hpLoss, long mpLoss, bool isCrit, bool flag)
    {
        // HP falls by the damage; the figure flies above the head, a critical in the fatal font, a
        // miss when nothing was lost.
        cHP = Math.Max(0L, cHP - hpLoss);
        cMP = Math.Max(0L, cMP - mpLoss);
        if (hpLoss > 0)
            GameScr.startFlyText("-" + hpLoss, cx, cy - ch - 10, 0, -2, isCrit ? mFont.FATAL : mFont.ORANGE);
        else
            GameScr.startFlyText(RALDARO.ClientNew.Localization.mResources.miss, cx, cy - ch - 10, 0, -2, mFont.MISS);
        if (cHP == 0L)
            statusMe = 14;
    }

    /// <summary>
    /// The small image the server pairs with this head (Char.idHead / Char.idAvatar), or -1.
    /// </summary>
    public int getAvatar(short head)
    {
        if (idHead == null || idAvatar == null)
            return -1;
        for (int i = 0; i < idHead.Length && i < idAvatar.Length; i++)
        {
            if (idHead[i] == head)
                return idAvatar[i];
        }
        return -1;
    }

    public void hide()
    {
        isHide = true;
    }

    public bool isAttacPlayerStatus()
    {
        // A PK type other than 0 makes the character one the player may attack.
        return cTypePk != 0;
    }

    public void liveFromDead()
    {
        // Back on its feet with full HP and MP, standing.
        cHP = cHPFull;
        cMP = cMPFull;
        isDie = false;
        statusMe = 1;
        isLockMove = false;
    }

    public void moveTo(short toX, short toY, int value)
    {
        // The character walks from where it is to the point the server sends; -60 puts one
        // still on its way at the end point.
        if (cx == toX && cy == toY)
            return;
        currentMovePoint = new MovePoint { xEnd = toX, yEnd = toY };
        cdir = toX > cx ? 1 : (toX < cx ? -1 : cdir);
        if (statusMe != 14 && statusMe != 5)
            statusMe = 2;
    }

    /// <summary>
    /// The head part's standing image at (x, y) by anchor; nothing while the parts or their images
    /// have not arrived.
    /// </summary>
    public void paintHeadWithXY(mGraphics g, int x, int y, int anchor)
    {
        if (GameScr.parts == null || head < 0 || head >= GameScr.parts.Length || CharInfo == null)
            return;
        Part part = GameScr.parts[head];
        if (part?.pi == null || part.pi.Length == 0)
            return;
        SmallImage.drawSmallImageFit(g, part.pi[CharInfo[0][0][0]].id, x, y, int.MaxValue, int.MaxValue, 0, anchor);
    }

    public void removeEffChar(int type, int effId)
    {
        // type -1 takes every effect off; otherwise the effects with this id.
        if (type == -1)
        {
            vEffChar.removeAllElements();
            return;
        }
        for (int i = vEffChar.size() - 1; i >= 0; i--)
        {
            if (((Effect)vEffChar.elementAt(i)).effId == effId)
                vEffChar.removeElementAt(i);
        }
    }

    public void saveLoadPreviousSkill()
    {
        // After a skill that took the place of the selected one, the selected one comes back.
        if (previousSkill != null)
        {
            myskill = previousSkill;
            previousSkill = null;
        }
    }

    public void setAutoSkillPaint(SkillPaint skillPaint, int value)
    {
        // A skill that keeps playing by itself until the server stops it.
        skillPaintRandomPaint = skillPaint;
        setSkillPaint(skillPaint, value);
    }

    public void setDefaultBody()
    {
        body = defaultPart(1);
    }

    public void setDefaultLeg()
    {
        leg = defaultPart(2);
    }

    public void setDefaultPart()
    {
        // No item on the body: the bare parts of the character's gender.
        setDefaultWeapon();
        setDefaultBody();
        setDefaultLeg();
    }

    public void setDefaultWeapon()
    {
        wp = -1;
    }

    /// <summary>
    /// State 1 is fused, as the fusion byte of -30 reads. The character keeps no field for the
    /// multipliers, so they are not stored.
    /// </summary>
    public void setFusion(int fusionState, int maxHp, int xHp, int xExp, int xDame)
    {
        isNhapThe = fusionState == 1;
    }

    public void setMabuHold(bool holding)
    {
        isMabuHold = holding;
    }

    public void setResetPoint(short x, short y)
    {
        // The server puts the character back here. Any move in progress is dropped.
        cx = x;
        cy = y;
        cxSend = x;
        cySend = y;
        cvx = 0;
        currentMovePoint = null;
    }

    public void setSkillPaint(SkillPaint skillPaint, int value)
    {
        // value 0 plays the skill's standing frames, 1 its frames in the air.
        this.skillPaint = skillPaint;
        isSkillFly = value == 1;
    }

    public void SetSkillPaint_NEW(short skillId, bool isPaint, sbyte blChargeEffect, sbyte cachedChargeId, sbyte blTypeSkill, short skillId2, sbyte cachedVariant)
    {
        // The skill the character uses now; painted only when the server says so.
        skillTemplateId = skillId;
        if (!isPaint)
            return;
        setSkillPaint(GameScr.sks != null && skillId2 >= 0 && skillId2 < GameScr.sks.Length ? GameScr.sks[skillId2] : null, blTypeSkill);
        isCharge = blChargeEffect > 0;
    }

    public void SetSkillPaint_STT(int value, short skillId, Point batchStart, short timeFinish, short batchEnd, sbyte batchSize, Point[] points, sbyte packetSize)
    {
        // A skill aimed at a point: the character turns to it and plays the skill.
        skillTemplateId = skillId;
        if (batchStart != null && batchStart.x != cx)
            cdir = batchStart.x > cx ? 1 : -1;
        setSkillPaint(GameScr.sks != null && skillId >= 0 && skillId < GameScr.sks.Length ? GameScr.sks[skillId] : null, value);
    }

    public void show()
    {
        isHide = false;
    }

    public void stopUseChargeSkill()
    {
        isCharge = false;
        isFlyAndCharge = false;
        isStandAndCharge = false;
        isLockMove = false;
    }

    public void useChargeSkill(bool inAir)
    {
        // inAir picks charging in the air over charging on the ground; the character holds still.
        isCharge = true;
        isFlyAndCharge = inAir;
        isStandAndCharge = !inAir;
        isLockMove = true;
    }

    public void waitToDie(short x, short y)
    {
        // Killed: the character falls to where the server says and lies dead there.
        cHP = 0L;
        isDie = true;
        statusMe = 14;
        cx = x;
        cy = y;
        if (this == myChar)
        {
            meDead = true;
            isLockMove = true;
        }
    }

    /// <summary>
    /// The default part of the character's gender at index (1 body, 2 legs) of the table -30
    /// sends in GameScr.info1.charId, or -1 before it came.
    /// </summary>
    private short defaultPart(int index)
    {
        int[][] ids = GameScr.info1?.charId;
        if (ids == null || cgender < 0 || cgender >= ids.Length || ids[cgender] == null)
            return -1;
        return (short)ids[cgender][index];
    }

    /// <summary>
    /// The effects shown on the character (-128, back decorations), by effect id.
    /// </summary>
    public MyVector vEffChar = new MyVector();
    public bool isHide;
    public Skill previousSkill;
    public bool isSkillFly;

    public class BackDeco
    {
        public short id;
        public sbyte zIndex;
    }

    public class CompanionSlotInfo
    {
        public short avatar;
        public long exp;
        public bool isVanguard;
        public int level;
        public string name;
    }
}
