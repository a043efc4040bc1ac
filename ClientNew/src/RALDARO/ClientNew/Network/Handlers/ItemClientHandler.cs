/*
 * Applies a set of server messages to the client's shared static state, with one routed method per
 * message code. Each method reads its fields from the CmdModel strictly in wire order, so a branch
 * must consume fields in the order the server writes them. Most handlers first read a signed
 * action byte that picks which fields follow. The results land in GameCanvas panels, GameScr and
 * the Char returned by Char.myCharz(); panel2, when non-null, takes precedence over panel for the
 * friend-side item list.
 */
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Network.Core;
using ElleVia.Platforms.Attributes;
using Godot;
using System;

namespace RALDARO.ClientNew.Network.Handlers;

[Handler("v1", "cmd")]
public class ItemClientHandler
{
    [Route("MSG", "/-89")]
    public void HandleCmd_Minus89(RaldaroClientTransport client, CmdModel packet)
    {
        // True only when the byte is exactly 1; any other value, including 2 or -1, clears the
        // flag.
        GameCanvas.open3Hour = packet.Read<sbyte>() == 1;
    }
    [Route("MSG", "/-88")]
    public void HandleCmd_Minus88(RaldaroClientTransport client, CmdModel packet)
    {
        // The dialog is ended before the server screen is switched to.
        GameCanvas.endDlg();
        GameCanvas.serverScreen.switchToMe();
    }
    [Route("MSG", "/-86")]
    public void HandleCmd_Minus86(RaldaroClientTransport client, CmdModel packet)
    {
        // Action byte values other than 0, 1, 2, 6 and 7 read nothing further and change nothing.
        sbyte num = packet.Read<sbyte>();
        GD.Print("server gui ve giao dich action = " + num);
        if (num == 0)
        {
            int charId = packet.Read<int>();
            GameScr.gI().giaodich(charId);
            return;
        }
        if (num == 1)
        {
            int charId = packet.Read<int>();
            global::Char ch = GameScr.findCharInMap(charId);
            // An id not found in the current map leaves the panel untouched and the player menu
            // unrequested.
            if (ch == null)
            {
                return;
            }
            GameCanvas.panel.setTypeGiaoDich(ch);
            GameCanvas.panel.show();
            Service.gI().getPlayerMenu(charId);
            return;
        }
        if (num == 2)
        {
            // Only the first own item whose indexUI equals this byte is removed; the break stops
            // the scan right after the removal.
            sbyte b2 = packet.Read<sbyte>();
            for (int j = 0; j < GameCanvas.panel.vMyGD.size(); j++)
            {
                Item item2 = (Item)GameCanvas.panel.vMyGD.elementAt(j);
                if (item2.indexUI == b2)
                {
                    GameCanvas.panel.vMyGD.removeElement(item2);
                    break;
                }
            }
            return;
        }
        if (num == 6)
        {
            // Both panels are locked and their friend lists emptied before refilling, so a
            // repeated message replaces the list rather than appending to it.
            GameCanvas.panel.isFriendLock = true;
            if (GameCanvas.panel2 != null)
            {
                GameCanvas.panel2.isFriendLock = true;
            }
            GameCanvas.panel.vFriendGD.removeAllElements();
            if (GameCanvas.panel2 != null)
            {
                GameCanvas.panel2.vFriendGD.removeAllElements();
            }
            // The money value is read as an int before the item count, which is a short widened to
            // int; a negative count makes the loop run zero times.
            int num2 = packet.Read<int>();
            int num3 = packet.Read<short>();
            GD.Print("item size = " + num3);
            for (int j = 0; j < num3; j++)
            {
                Item item = new Item();
                item.template = ItemTemplates.get(packet.Read<short>());
                item.quantity = packet.Read<int>();
                // The option count is an unsigned byte (0 to 255); zero leaves itemOption at
                // whatever the new Item holds by default.
                int num5 = packet.Read<byte>();
                if (num5 != 0)
                {
                    item.itemOption = new ItemOption[num5];
                    for (int k = 0; k < item.itemOption.Length; k++)
                    {
                        // A null option leaves its slot null and skips the compare update, so
                        // compare reflects the options read up to the last non-null one.
                        ItemOption itemOption = ItemOption.ReadPacket(packet);
                        if (itemOption != null)
                        {
                            item.itemOption[k] = itemOption;
                            item.compare = GameCanvas.panel.getCompare(item);
                        }
                    }
                }
                // Each item goes to panel2 when it exists, otherwise to panel.
                if (GameCanvas.panel2 != null)
                {
                    GameCanvas.panel2.vFriendGD.addElement(item);
                }
                else
                {
                    GameCanvas.panel.vFriendGD.addElement(item);
                }
            }
            // With panel2 present the trade tab is always refreshed; without it, panel refreshes
            // only when its current tab index is 2.
            if (GameCanvas.panel2 != null)
            {
                GameCanvas.panel2.setTabGiaoDich(crrItemGD: false);
                GameCanvas.panel2.friendMoneyGD = num2;
                return;
            }
            GameCanvas.panel.friendMoneyGD = num2;
            if (GameCanvas.panel.currentTabIndex == 2)
            {
                GameCanvas.panel.setTabGiaoDich(crrItemGD: false);
            }
            return;
        }
        if (num == 7)
        {
            InfoDlg.hide();
            if (GameCanvas.panel.isShow)
            {
                GameCanvas.panel.hide();
            }
        }
    }
    [Route("MSG", "/-85")]
    public void HandleCmd_Minus85(RaldaroClientTransport client, CmdModel packet)
    {
        GD.Print("CAP CHAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA");
        sbyte num = packet.Read<sbyte>();
        // Action 0 loads a new image and string, action 1 sets the attack flag, action 2 sets
        // explode and restores the right command.
        if (num == 0)
        {
            ushort num2 = packet.Read<ushort>();
            GD.Print("lent =" + num2);
            // The length is an unsigned short, so the image holds at most 65535 bytes, and the
            // string is read only after those bytes.
            GameScr.imgCapcha = RALDARO.ClientNew.Infrastructure.GodotAdapters.Image.createImage(packet.ReadBytes(num2).ToArray(), 0, num2);
            GameScr.gI().keyInput = "-----";
            GameScr.gI().strCapcha = packet.ReadString();
            // One int per character, e.g. a five-character string gives a five-element keyCapcha.
            GameScr.gI().keyCapcha = new int[GameScr.gI().strCapcha.Length];
            GameScr.gI().mobCapcha = new Mob();
            // Cleared here; action 2 sets it back to cmdFocus.
            GameScr.gI().right = null;
        }
        else if (num == 1)
        {
            MobCapcha.isAttack = true;
        }
        else if (num == 2)
        {
            MobCapcha.explode = true;
            GameScr.gI().right = GameScr.gI().cmdFocus;
        }
    }
    [Route("MSG", "/-37")]
    public void HandleCmd_Minus37(RaldaroClientTransport client, CmdModel packet)
    {
        sbyte num = packet.Read<sbyte>();
        GD.Print("cAction= " + num);
        // Only action 0 carries equipment data; any other value returns without reading more.
        if (num != 0)
        {
            return;
        }

        global::Char.myCharz().head = packet.Read<short>();
        global::Char.myCharz().setDefaultPart();
        int num2 = packet.Read<byte>();
        GD.Print("num body = " + num2);
        // The array length comes from a byte count, and a slot whose template id is -1 stays null
        // and reads no further fields; e.g. count 3 with ids 5, -1, 7 reads item data for slots 0
        // and 2 only.
        global::Char.myCharz().arrItemBody = new Item[num2];
        for (int i = 0; i < num2; i++)
        {
            short num3 = packet.Read<short>();
            if (num3 != -1)
            {
                global::Char.myCharz().arrItemBody[i] = new Item();
                global::Char.myCharz().arrItemBody[i].template = ItemTemplates.get(num3);
                // Template type 0 sets body and type 1 sets leg from the template's part; other
                // types leave the character's parts as setDefaultPart left them.
                int type = global::Char.myCharz().arrItemBody[i].template.type;
                global::Char.myCharz().arrItemBody[i].quantity = packet.Read<int>();
                global::Char.myCharz().arrItemBody[i].info = packet.ReadString();
                global::Char.myCharz().arrItemBody[i].content = packet.ReadString();
                int num5 = packet.Read<byte>();
                if (num5 != 0)
                {
                    global::Char.myCharz().arrItemBody[i].itemOption = new ItemOption[num5];
                    for (int j = 0; j < global::Char.myCharz().arrItemBody[i].itemOption.Length; j++)
                    {
                        // Unlike the trade list, a null option is stored as-is in its slot.
                        global::Char.myCharz().arrItemBody[i].itemOption[j] = ItemOption.ReadPacket(packet);
                    }
                }
                switch (type)
                {
                    case 0:
                        global::Char.myCharz().body = global::Char.myCharz().arrItemBody[i].template.part;
                        break;
                    case 1:
                        global::Char.myCharz().leg = global::Char.myCharz().arrItemBody[i].template.part;
                        break;
                }
            }
        }
        // These run once, after every body slot has been filled.
        global::Char.myCharz().checkHaveFoot();
        global::Char.myCharz().checkHavePet();
        SkillAssetPreloader.PreloadAllEquippedSkills();
    }

    [Route("MSG", "/-35")]
    public void HandleCmd_Minus35(RaldaroClientTransport client, CmdModel packet)
    {
        sbyte num = packet.Read<sbyte>();
        GD.Print("cAction= " + num);
        if (num == 0)
        {
            // hasUse is reset, then counts only non-empty slots; e.g. ids 3, -1, -1 end with
            // hasUse 1.
            int num2 = packet.Read<short>();
            global::Char.myCharz().arrItemBox = new Item[num2];
            GameCanvas.panel.hasUse = 0;
            for (int i = 0; i < num2; i++)
            {
                short num3 = packet.Read<short>();
                if (num3 != -1)
                {
                    global::Char.myCharz().arrItemBox[i] = new Item();
                    global::Char.myCharz().arrItemBox[i].template = ItemTemplates.get(num3);
                    global::Char.myCharz().arrItemBox[i].quantity = packet.Read<int>();
                    global::Char.myCharz().arrItemBox[i].info = packet.ReadString();
                    global::Char.myCharz().arrItemBox[i].content = packet.ReadString();
                    int num5 = packet.Read<byte>();
                    if (num5 != 0)
                    {
                        global::Char.myCharz().arrItemBox[i].itemOption = new ItemOption[num5];
                        for (int j = 0; j < global::Char.myCharz().arrItemBox[i].itemOption.Length; j++)
                        {
                            global::Char.myCharz().arrItemBox[i].itemOption[j] = ItemOption.ReadPacket(packet);
                        }
                    }
                    GameCanvas.panel.hasUse++;
                }
            }
            return;
        }
        if (num == 1)
        {
            bool isBoxClan = false;
            // The flag byte is optional, and the RemainingBytes check means a packet without it
            // leaves isBoxClan false instead of reading past the end.
            if (packet.RemainingBytes >= 1 && packet.Read<sbyte>() == 1)
            {
                isBoxClan = true;
            }
            GameCanvas.panel.setTypeBox();
            GameCanvas.panel.isBoxClan = isBoxClan;
            GameCanvas.panel.show();
            return;
        }
        if (num == 2)
        {
            sbyte slotIndex = packet.Read<sbyte>();
            int quantity = packet.Read<int>();
            // The slot's quantity is overwritten with the server value, and a quantity of exactly
            // 0 empties the slot to null.
            global::Char.myCharz().arrItemBox[slotIndex].quantity = quantity;
            if (global::Char.myCharz().arrItemBox[slotIndex].quantity == 0)
            {
                global::Char.myCharz().arrItemBox[slotIndex] = null;
            }
        }
    }
}
