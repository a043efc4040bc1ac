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
        throw new NotImplementedException();
    }

    public void addEffChar(Effect effect)
    {
        throw new NotImplementedException();
    }

    public void addInfo(string info)
    {
        throw new NotImplementedException();
    }

    public void applyCharLevelPercent()
    {
        throw new NotImplementedException();
    }

    public void boxSort()
    {
        throw new NotImplementedException();
    }

    public void checkHaveFoot()
    {
        throw new NotImplementedException();
    }

    public void checkHavePet()
    {
        throw new NotImplementedException();
    }

    public void createShadow(int x, int y, int value)
    {
        throw new NotImplementedException();
    }

    public void doInjure()
    {
        throw new NotImplementedException();
    }

    public void doInjure(long hpLoss, long value, bool isCrit, bool flag)
    {
        throw new NotImplementedException();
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
        throw new NotImplementedException();
    }

    public bool isAttacPlayerStatus()
    {
        throw new NotImplementedException();
    }

    public void liveFromDead()
    {
        throw new NotImplementedException();
    }

    public void moveTo(short toX, short toY, int value)
    {
        throw new NotImplementedException();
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
        throw new NotImplementedException();
    }

    public void saveLoadPreviousSkill()
    {
        throw new NotImplementedException();
    }

    public void setAutoSkillPaint(SkillPaint skillPaint, int value)
    {
        throw new NotImplementedException();
    }

    public void setDefaultBody()
    {
        throw new NotImplementedException();
    }

    public void setDefaultLeg()
    {
        throw new NotImplementedException();
    }

    public void setDefaultPart()
    {
        throw new NotImplementedException();
    }

    public void setDefaultWeapon()
    {
        throw new NotImplementedException();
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
        throw new NotImplementedException();
    }

    public void setResetPoint(short x, short y)
    {
        throw new NotImplementedException();
    }

    public void setSkillPaint(SkillPaint skillPaint, int value)
    {
        throw new NotImplementedException();
    }

    public void SetSkillPaint_NEW(short skillId, bool isPaint, sbyte blChargeEffect, sbyte cachedChargeId, sbyte blTypeSkill, short skillId2, sbyte cachedVariant)
    {
        throw new NotImplementedException();
    }

    public void SetSkillPaint_STT(int value, short skillId, Point batchStart, short timeFinish, short batchEnd, sbyte batchSize, Point[] points, sbyte packetSize)
    {
        throw new NotImplementedException();
    }

    public void show()
    {
        throw new NotImplementedException();
    }

    public void stopUseChargeSkill()
    {
        throw new NotImplementedException();
    }

    public void useChargeSkill(bool flag)
    {
        throw new NotImplementedException();
    }

    public void waitToDie(short x, short y)
    {
        throw new NotImplementedException();
    }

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
