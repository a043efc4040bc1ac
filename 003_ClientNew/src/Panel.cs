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
    public MyVector logChat = new MyVector();
    public sbyte typeTop;

    public static void updateCharms(string value)
    {
        throw new NotImplementedException();
    }

    public void changeIcon()
    {
        // The clan tab shows the catalogue entry of this player's clan icon.
        tabIcon = ClanImage.getClanImage((short)Char.myCharz().clan.imgID);
    }

    public int getCompare(Item item)
    {
        // The sum of the item's option values less that of the worn item of the same type, so a
        // positive result is an upgrade. With nothing of that type worn every option counts.
        int compare = sumOptions(item);
        Item[] body = Char.myCharz().arrItemBody;
        if (body != null && item.template != null)
        {
            for (int i = 0; i < body.Length; i++)
            {
                if (body[i] != null && body[i] != item && body[i].template != null && body[i].template.type == item.template.type)
                {
                    return compare - sumOptions(body[i]);
                }
            }
        }
        return compare;
    }

    public void hide()
    {
        isShow = false;
    }

    public void hideNow()
    {
        throw new NotImplementedException();
    }

    public void initLogMessage()
    {
        // Type 8 lists the chat lines said by characters, oldest first.
        logChat = new MyVector();
        for (int i = 0; i < GameScr.info2.infoWaitToShow.size(); i++)
        {
            InfoItem infoItem = (InfoItem)GameScr.info2.infoWaitToShow.elementAt(i);
            if (infoItem.charInfo != null)
            {
                logChat.addElement(infoItem);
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
        throw new NotImplementedException();
    }

    public void saleRequest(sbyte blInfo, string content, short quantity)
    {
        throw new NotImplementedException();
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
        type = 1;
        currentTabIndex = 0;
        currentListLength = Char.myCharz().arrItemBox == null ? 0 : Char.myCharz().arrItemBox.Length;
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
        // A new trade with ch: both offers empty and unlocked.
        type = 13;
        charMenu = ch;
        currentTabIndex = 0;
        vMyGD.removeAllElements();
        vFriendGD.removeAllElements();
        isFriendLock = false;
        friendMoneyGD = 0;
        currentListLength = 0;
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
        this.type = 15;
        typeTop = type;
        currentTabIndex = 0;
        currentListLength = vTop.size();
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
        isShow = true;
    }

    public void showIntrinsicPanel(bool isPet)
    {
        throw new NotImplementedException();
    }

    public void updateRequest(sbyte recieve, sbyte maxCap)
    {
        throw new NotImplementedException();
    }

    private static int sumOptions(Item item)
    {
        int sum = 0;
        if (item.itemOption != null)
        {
            for (int i = 0; i < item.itemOption.Length; i++)
            {
                if (item.itemOption[i] != null)
                {
                    sum += item.itemOption[i].param;
                }
            }
        }
        return sum;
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
