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
    /// <summary>Width of the panel in game pixels; the first commit names no value, 176 is chosen here.</summary>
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

    public static void updateCharms(string value)
    {
        throw new NotImplementedException();
    }

    public void changeIcon()
    {
        throw new NotImplementedException();
    }

    public int getCompare(Item item)
    {
        throw new NotImplementedException();
    }

    public void hide()
    {
        throw new NotImplementedException();
    }

    public void hideNow()
    {
        throw new NotImplementedException();
    }

    public void initLogMessage()
    {
        throw new NotImplementedException();
    }

    public void initTabClans()
    {
        throw new NotImplementedException();
    }

    public void itemRequest(sbyte blResult, string text, sbyte blMonNeed, sbyte blMonCountNeed)
    {
        throw new NotImplementedException();
    }

    public void saleRequest(sbyte blInfo, string content, short quantity)
    {
        throw new NotImplementedException();
    }

    public void setTabClans()
    {
        throw new NotImplementedException();
    }

    public void setTabGiaoDich(bool crrItemGD)
    {
        throw new NotImplementedException();
    }

    public void setTabPetInventory()
    {
        throw new NotImplementedException();
    }

    public void setTabPlayerMenu()
    {
        throw new NotImplementedException();
    }

    public void setTabSpeacialSkill()
    {
        throw new NotImplementedException();
    }

    public void setTypeBodyOnly()
    {
        throw new NotImplementedException();
    }

    public void setTypeBox()
    {
        throw new NotImplementedException();
    }

    public void setTypeEnemy()
    {
        throw new NotImplementedException();
    }

    public void setTypeFlag()
    {
        throw new NotImplementedException();
    }

    public void setTypeGiaoDich(Char ch)
    {
        throw new NotImplementedException();
    }

    public void setTypeKiGuiOnly()
    {
        throw new NotImplementedException();
    }

    public void setTypePetMain()
    {
        throw new NotImplementedException();
    }

    public void setTypeShop(sbyte type)
    {
        throw new NotImplementedException();
    }

    public void setTypeTop(sbyte type)
    {
        throw new NotImplementedException();
    }

    public void setTypeZone()
    {
        throw new NotImplementedException();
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
        throw new NotImplementedException();
    }

    public void showIntrinsicPanel(bool isPet)
    {
        throw new NotImplementedException();
    }

    public void updateRequest(sbyte recieve, sbyte maxCap)
    {
        throw new NotImplementedException();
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
