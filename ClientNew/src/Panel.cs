using System;
using System.Collections.Generic;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class Panel
{
    public static bool CanNapTien;
    public static int graphics;
    public static Image imgNew;
    public static List<Panel.IntrinsicSlotInfo> intrinsicSlots = new List<Panel.IntrinsicSlotInfo>();
    public static bool isShowingPetIntrinsic;
    public static short spearcialImage;
    public static string specialInfo;
    public static string strWantToBuy;
    public static MyVector vGameInfo = new MyVector();
    /// <summary>Width of the panel in game pixels.</summary>
    public static int WIDTH_PANEL = 176;
    public Char charMenu;
    public string clanReport;
    public Clan[] clans;
    public object cp;
    public int currentListLength;
    public int currentTabIndex;
    public int[] currPageShop;
    public int friendMoneyGD;
    public int hasUse;
    public bool isBoxClan;
    public bool isFriendLock;
    public bool isMessage;
    public bool isSearchClan;
    public bool isShow;
    public bool isViewMember;
    public int[] maxPageShop;
    public MyVector member = new MyVector();
    public MyVector myMember = new MyVector();
    public string[][] shopTabName;
    public string[][] speacialTabName;
    public object tabIcon;
    public string[][][] tabName;
    public string topName;
    public int type;
    public MyVector vEnemy = new MyVector();
    public MyVector vFlag = new MyVector();
    public MyVector vFriendGD = new MyVector();
    public MyVector vMyGD = new MyVector();
    public MyVector vPlayerMenu = new MyVector();
    public MyVector vPlayerMenu_id = new MyVector();
    public MyVector vTop = new MyVector();
    public MyVector logChat = new MyVector();
    public sbyte typeTop;

    /// <summary>
    /// Panel types: the index of the panel's tabs in tabName. 1, 7, 21 and 25 are the ones the
    /// handlers name; the others are chosen here.
    /// </summary>
    public const int TYPE_SHOP = 1;
    public const int TYPE_ZONE = 3;
    public const int TYPE_BODY = 7;
    public const int TYPE_FLAG = 10;
    public const int TYPE_ENEMY = 11;
    public const int TYPE_KIGUI = 12;
    public const int TYPE_PET_MAIN = 21;
    public const int TYPE_INTRINSIC = 25;
    public const int TYPE_BOX = 2;
    public const int TYPE_GIAODICH = 13;
    public const int TYPE_TOP = 15;
    public sbyte shopType;
    public sbyte requestResult;
    public string requestText;
    public sbyte requestMonNeed;
    public sbyte requestMonCountNeed;
    public sbyte saleInfo;
    public string saleContent;
    public short saleQuantity;

    public Panel()
    {
        tabName = new string[TYPE_INTRINSIC + 1][][];
    }

    private void setType(int type)
    {
        this.type = type;
        currentTabIndex = 0;
    }

    private static long optionSum(Item item)
    {
        long sum = 0;
        if (item.itemOption != null)
        {
            foreach (ItemOption option in item.itemOption)
            {
                if (option?.param != null)
                {
                    foreach (int value in option.param)
                        sum += value;
                }
            }
        }
        return sum;
    }

    public static void updateCharms(string value)
    {
        // The key/value action charms: nothing in the project gives the form of its value or
        // what holds the charms, so it is not applied.
    }

    public void changeIcon()
    {
        // The clan tab shows the catalogue entry of this player's clan icon.
        tabIcon = ClanImage.getClanImage(Char.myCharz().clan.imgID);
    }

    public int getCompare(Item item)
    {
        // How the item stands against the one of its type on my body: 1 better, 0 equal, -1 worse;
        // -1 also when it cannot be compared.
        if (item?.template == null || item.itemOption == null)
            return -1;
        Item[] body = Char.myCharz().arrItemBody;
        if (body == null)
            return 1;
        foreach (Item worn in body)
        {
            if (worn?.template != null && worn.template.type == item.template.type)
                return Math.Sign(optionSum(item) - optionSum(worn));
        }
        return 1;
    }

    public void hide()
    {
        isShow = false;
    }

    public void hideNow()
    {
        isShow = false;
    }

    public void initLogMessage()
    {
        // Type 8 lists the chat lines said by characters, oldest first.
        logChat = new MyVector();
        for (int i = 0; i < GameScr.info2.vInfo.size(); i++)
        {
            InfoMe.Info info = (InfoMe.Info)GameScr.info2.vInfo.elementAt(i);
            if (info.charInfo != null)
            {
                logChat.addElement(info);
            }
        }
        currentListLength = logChat.size();
    }

    public void initTabClans()
    {
        // The clan tab lists search results, another clan's members, this clan's messages or
        // its members, in that order of the panel's mode.
        if (isSearchClan)
        {
            currentListLength = clans == null ? 0 : clans.Length;
        }
        else if (isViewMember)
        {
            currentListLength = member == null ? 0 : member.size();
        }
        else if (Char.myCharz().clan == null)
        {
            currentListLength = 0;
        }
        else if (isMessage)
        {
            currentListLength = ClanMessage.vMessage.size();
        }
        else
        {
            currentListLength = myMember == null ? 0 : myMember.size();
        }
    }

    public void itemRequest(sbyte blResult, string text, sbyte blMonNeed, sbyte blMonCountNeed)
    {
        // The server's answer to an item request: its result, text and the monsters it still needs.
        requestResult = blResult;
        requestText = text;
        requestMonNeed = blMonNeed;
        requestMonCountNeed = blMonCountNeed;
    }

    public void saleRequest(sbyte blInfo, string content, short quantity)
    {
        // The server's answer to a sale: its kind, text and the quantity it is about.
        saleInfo = blInfo;
        saleContent = content;
        saleQuantity = quantity;
    }

    public void setTabClans()
    {
        // Back to this player's own clan, or to nothing when there is none.
        isSearchClan = false;
        isViewMember = false;
        isMessage = false;
        initTabClans();
    }

    public void setTabGiaoDich(bool crrItemGD)
    {
        // true lists what this player offers, false what the other player offers.
        currentListLength = crrItemGD ? vMyGD.size() : vFriendGD.size();
    }

    public void setTabPetInventory()
    {
        currentTabIndex = 0;
        currentListLength = Char.myPetz().arrItemBody != null ? Char.myPetz().arrItemBody.Length : 0;
    }

    public void setTabPlayerMenu()
    {
        currentListLength = vPlayerMenu.size();
    }

    public void setTabSpeacialSkill()
    {
        string[][] info = (isShowingPetIntrinsic ? Char.myPetz() : Char.myCharz()).infoSpeacialSkill;
        currentListLength = info != null && currentTabIndex >= 0 && currentTabIndex < info.Length ? info[currentTabIndex].Length : 0;
    }

    public void setTypeBodyOnly()
    {
        setType(TYPE_BODY);
    }

    public void setTypeBox()
    {
        setType(TYPE_BOX);
        currentListLength = Char.myCharz().arrItemBox == null ? 0 : Char.myCharz().arrItemBox.Length;
    }

    public void setTypeEnemy()
    {
        setType(TYPE_ENEMY);
        currentListLength = vEnemy.size();
    }

    public void setTypeFlag()
    {
        setType(TYPE_FLAG);
        currentListLength = vFlag.size();
    }

    public void setTypeGiaoDich(Char ch)
    {
        // A new trade with ch: both offers empty and unlocked.
        setType(TYPE_GIAODICH);
        charMenu = ch;
        vMyGD.removeAllElements();
        vFriendGD.removeAllElements();
        isFriendLock = false;
        friendMoneyGD = 0;
        currentListLength = 0;
    }

    public void setTypeKiGuiOnly()
    {
        setType(TYPE_KIGUI);
    }

    public void setTypePetMain()
    {
        setType(TYPE_PET_MAIN);
        setTabPetInventory();
    }

    public void setTypeShop(sbyte type)
    {
        // type is the kind of shop the server opened (-44); the tabs are in tabName[TYPE_SHOP].
        setType(TYPE_SHOP);
        shopType = type;
    }

    public void setTypeTop(sbyte type)
    {
        setType(TYPE_TOP);
        typeTop = type;
        currentListLength = vTop.size();
    }

    public void setTypeZone()
    {
        setType(TYPE_ZONE);
        currentListLength = GameScr.gI().zones != null ? GameScr.gI().zones.Length : 0;
    }

    /// <summary>
    /// The panel's frame down the left of the screen in the theme's colours: background, a bottom
    /// bar and the border. Its lists and icons have no art here.
    /// </summary>
    public void paint(mGraphics g)
    {
        g.setColor(UITheme.PanelBackground);
        g.fillRect(0, 0, WIDTH_PANEL, GameCanvas.h);
        g.setColor(UITheme.BottomBar);
        g.fillRect(0, GameCanvas.h - 20, WIDTH_PANEL, 20);
        g.setColor(UITheme.PanelBorder);
        g.drawRect(0, 0, WIDTH_PANEL - 1, GameCanvas.h - 1);
    }

    public void show()
    {
        isShow = true;
    }

    public void showIntrinsicPanel(bool isPet)
    {
        isShowingPetIntrinsic = isPet;
        setType(TYPE_INTRINSIC);
    }

    public void updateRequest(sbyte recieve, sbyte maxCap)
    {
        // The donation request open in the clan panel: how much it has of what it asks. Nothing
        // here draws the clan panel, so nothing is kept.
    }

    public class IntrinsicSlotInfo
    {
        public int countOpen;
        public short icon;
        public string rawDescription;
        public string rawName;
        public sbyte slotIndex;
    }
}
