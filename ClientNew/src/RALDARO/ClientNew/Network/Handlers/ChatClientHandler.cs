/*
 * Handles incoming MSG packets for chat, info text and small character or mob updates. Each method
 * reads its fields from the packet in the order the server writes them, so a read can only be
 * added or moved together with the server side. A packet id is checked against the player's own
 * charID first, and any other id is looked up with GameScr.findCharInMap. Text is localized with
 * LocalizationBridge.Resolve before it reaches the info lists or the chat display.
 */
using System;
using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Localization;
using RALDARO.ClientNew.Network.Core;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.GameplayModes;
using RALDARO.ClientNew.Infrastructure.Collections;

namespace RALDARO.ClientNew.Network.Handlers;

/// <summary>
/// Handles chat / misc message commands:
///   MSG -61 -> UPDATE_CLAN_ID
///   MSG  44 -> INFO_MESSAGE
///   MSG  45 -> NPC_MISS
///   MSG  46 -> RESET_POINT
///   MSG  92 -> CHAT_SERVER
///   MSG  93 -> CHAT_SERVER_INSERT_DATABASE
/// </summary>
[Handler("v1", "cmd")]
public class ChatClientHandler
{
    /// <summary>
    /// Intercepts -61: used to update the clan identifier.
    /// </summary>
    [Route("MSG", "/-61")]
    public void HandleCmd_Minus61(RaldaroClientTransport client, CmdModel packet)
    {
        // The second int, the clan id, is read only if the target is found in the map or the
        // player already has a clan; otherwise it is left unread.
        int charId = packet.Read<int>();
        if (charId != Char.myCharz().charID)
        {
            Char ch = GameScr.findCharInMap(charId);
            if (ch != null)
            {
                ch.clanID = packet.Read<int>();
                // A clan id of -2 marks this character as a copy.
                if (ch.clanID == -2)
                {
                    ch.isCopy = true;
                }
            }
        }
        else if (Char.myCharz().clan != null)
        {
            Char.myCharz().clan.ID = packet.Read<int>();
        }
    }

    /// <summary>
    /// Intercepts 44: system informational message.
    /// </summary>
    [Route("MSG", "/44")]
    public void HandleCmd_44(RaldaroClientTransport client, CmdModel packet)
    {
        GameCanvas.debug("SA91", 2);
        int charId = packet.Read<int>();
        string text = packet.ReadString();
        Godot.GD.Print("user id= " + charId + " text= " + text);
        // The player's own character is used directly and anyone else is looked up in the map; if
        // no one is found the text is dropped.
        Char? ch = ((Char.myCharz().charID != charId) ? GameScr.findCharInMap(charId) : Char.myCharz());
        if (ch != null)
        {
            ch.addInfo(LocalizationBridge.Resolve(text));
        }
    }

    /// <summary>
    /// Intercepts 45: a mob happens (miss - dodged attack).
    /// </summary>
    [Route("MSG", "/45")]
    public void HandleCmd_45(RaldaroClientTransport client, CmdModel packet)
    {
        GameCanvas.debug("SA84", 2);
        Mob? mob = null;
        try
        {
            // The byte is an index into GameScr.vMob. Any exception, such as an index out of
            // range, is logged and leaves mob null, and then the hp int is not read.
            mob = (Mob)GameScr.vMob.elementAt(packet.Read<byte>());
        }
        catch (Exception ex)
        {
            Cout.println("Loi tai NPC_MISS  " + ex.ToString());
        }
        if (mob != null)
        {
            mob.hp = packet.Read<int>();
            mob.updateHp_bar();
            // The miss text starts at the mob's x, raised by the mob's height from its y.
            GameScr.startFlyText(mResources.miss, mob.x, mob.y - mob.h, 0, -2, mFont.MISS);
        }
    }

    /// <summary>
    /// Intercepts 46: server resets the character's position.
    /// </summary>
    [Route("MSG", "/46")]
    public void HandleCmd_46(RaldaroClientTransport client, CmdModel packet)
    {
        GameCanvas.debug("SA5", 2);
        Cout.LogWarning("Controler RESET_POINT  " + Char.ischangingMap.ToString());
        Char.isLockKey = false;
        // C# evaluates arguments left to right, so the first short becomes the first parameter of
        // setResetPoint.
        Char.myCharz().setResetPoint(packet.Read<short>(), packet.Read<short>());
    }

    /// <summary>
    /// Intercepts 92: global server chat.
    /// </summary>
    [Route("MSG", "/92")]
    public void HandleCmd_92(RaldaroClientTransport client, CmdModel packet)
    {
        if (GameCanvas.currentScreen == GameScr.instance)
        {
            GameCanvas.endDlg();
        }
        string senderName = packet.ReadString();
        string message = packet.ReadString();
        message = Res.changeString(message);
        message = LocalizationBridge.Resolve(message);
        Char? sender = null;
        sbyte b = 0;
        // An empty sender name marks a system message. The sender id, appearance fields and flag
        // byte are only present when a name is given.
        if (!senderName.Equals(string.Empty))
        {
            // This temporary Char only carries the sender's id, look and name for the chat line;
            // it is not added to the map.
            sender = new Char();
            sender.charID = packet.Read<int>();
            sender.head = packet.Read<short>();
            sender.headICON = packet.Read<short>();
            sender.body = packet.Read<short>();
            sender.bag = packet.Read<short>();
            sender.leg = packet.Read<short>();
            b = packet.Read<sbyte>();
            sender.cName = senderName;
        }
        InfoDlg.hide();
        if (senderName.Equals(string.Empty))
        {
            // System messages go to info1 and are checked for a boss notice. Player messages go to
            // info2 along with the sender.
            GameScr.info1.addInfo(message, 0);
            ElleViaMode.CheckBossNotice(message);
        }
        else
        {
            GameScr.info2.addInfoWithChar(message, sender, b == 0);
            // Panel type 8 shows the message log, so it is rebuilt to include the new line.
            if (GameCanvas.panel.isShow && GameCanvas.panel.type == 8)
            {
                GameCanvas.panel.initLogMessage();
            }
        }
    }

    /// <summary>
    /// Intercepts 93: server-wide global chat (inserted into the database).
    /// </summary>
    [Route("MSG", "/93")]
    public void HandleCmd_93(RaldaroClientTransport client, CmdModel packet)
    {
        string text = packet.ReadString();
        ElleViaMode.CheckBossNotice(text);
        // The text is passed through Res.changeString before it is localized. The boss-notice
        // check above sees the raw text.
        GameScr.gI().chatVip(LocalizationBridge.Resolve(Res.changeString(text)));
    }
}
