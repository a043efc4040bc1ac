/*
 * Feeds chat-related server frames into the shared client and checks where each one lands: a
 * character's speech, the info lines, the open message log, the VIP list, and mob, position and
 * copy updates. Each test first resets the static game state it reads, because other test classes
 * use the same state.
 */
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.GameplayModes;

namespace ClientNew.Tests;

/// <summary>
/// Makes sure a panel exists before any test reads or sets GameCanvas.panel.
/// </summary>
internal static class ClientPanel
{
    /// <summary>The start makes the panel; a test elsewhere may have dropped it.</summary>
    public static ClientHarness WithPanel(this ClientHarness client)
    {
        // Creates a panel only when none exists, so a panel left by another test keeps its state.
        GameCanvas.panel ??= new Panel();
        return client;
    }
}

[Collection("Client")]
public class ChatTests(ClientHarness harness)
{
    private readonly ClientHarness client = harness.WithPanel();

    /// <summary>
    /// Clears every character on the map first, so a lookup by id can only find this one.
    /// </summary>
    private static Char OnMap(int id, string name)
    {
        GameScr.vCharInMap.removeAllElements();
        var ch = new Char { charID = id, cName = name };
        GameScr.vCharInMap.addElement(ch);
        return ch;
    }

    /// <summary>
    /// Reads the newest line, so each check sees what the last frame added.
    /// </summary>
    private static InfoMe.Info LastLine(InfoMe info) => (InfoMe.Info)info.vInfo.elementAt(info.vInfo.size() - 1);

    [Fact]
    public void ChatLineReachesTheCharacterAndTheChatLine()
    {
        var ch = OnMap(501, "Lan");
        client.Feed(44, ClientHarness.Payload(m => m.writeInt(501).writeUTF("hello")));
        Assert.Equal("hello", ch.chatInfo);
        Assert.Same(ch, LastLine(GameScr.info2).charInfo);
        Assert.Equal("hello", LastLine(GameScr.info2).text);

        // Someone not on the map: nothing is said and no line is added.
        int lines = GameScr.info2.vInfo.size();
        // Id 999 is not on the map because OnMap cleared it.
        client.Feed(44, ClientHarness.Payload(m => m.writeInt(999).writeUTF("lost")));
        Assert.Equal(lines, GameScr.info2.vInfo.size());
    }

    [Fact]
    public void SystemMessageGoesToTheInfoLine()
    {
        // An empty sender name makes cmd 92 a system message, and the escaped backslash-n in the
        // text is expected back as a real newline.
        client.Feed(92, ClientHarness.Payload(m => m.writeUTF("").writeUTF("Boss Rex appeared\\nat the city")));
        Assert.Equal("Boss Rex appeared\nat the city", LastLine(GameScr.info1).text);
        Assert.Null(LastLine(GameScr.info1).charInfo);
        Assert.Equal("Boss Rex appeared\nat the city", ElleViaMode.lastBossNotice);
    }

    [Fact]
    public void WorldChatKeepsTheSenderAndRebuildsTheOpenMessageLog()
    {
        GameCanvas.panel.type = 8;
        GameCanvas.panel.isShow = true;
        // After the sender and text come an id, five shorts and a byte. The third short, 3, is
        // expected as the sender's body.
        client.Feed(92, ClientHarness.Payload(m => m.writeUTF("Ana").writeUTF("hi all")
            .writeInt(77).writeShort(1).writeShort(2).writeShort(3).writeShort(4).writeShort(5).writeByte(0)));
        // Hides the panel again so later tests do not start with the log open.
        GameCanvas.panel.isShow = false;

        var line = LastLine(GameScr.info2);
        Assert.Equal("hi all", line.text);
        Assert.Equal(77, line.charInfo.charID);
        Assert.Equal("Ana", line.charInfo.cName);
        Assert.Equal(3, line.charInfo.body);
        Assert.True(line.isOnline);
        Assert.Same(line, GameCanvas.panel.logChat.elementAt(GameCanvas.panel.logChat.size() - 1));
        Assert.Equal(GameCanvas.panel.logChat.size(), GameCanvas.panel.currentListLength);
    }

    [Fact]
    public void VipChatLineIsKept()
    {
        client.Feed(93, ClientHarness.Payload(m => m.writeUTF("VIP Bo: sale today")));
        var vip = GameScr.gI().vChatVip;
        Assert.Equal("VIP Bo: sale today", vip.elementAt(vip.size() - 1));
    }

    [Fact]
    public void MissAndResetPointAndClanIdUpdate()
    {
        GameScr.vMob.removeAllElements();
        var mob = new Mob { maxHp = 1000, x = 40, y = 90, h = 30 };
        GameScr.vMob.addElement(mob);
        GameScr.vFlyText.Clear();
        client.Feed(45, ClientHarness.Payload(m => m.writeByte(0).writeInt(250)));
        Assert.Equal(250, mob.hp);
        // 250 hp out of a maximum of 1000 is expected as 25 percent.
        Assert.Equal(25, mob.per);
        var fly = GameScr.vFlyText[0];
        // The text starts above the mob's head: x is 40, y is 90 minus the height of 30, giving
        // 60, and it rises by 2.
        Assert.Equal((40, 60, -2), (fly.x, fly.y, fly.dy));

        client.Feed(46, ClientHarness.Payload(m => m.writeShort(120).writeShort(336)));
        Assert.Equal((120, 336), (Char.myCharz().cx, Char.myCharz().cy));

        var copy = OnMap(600, "copy");
        client.Feed(-61, ClientHarness.Payload(m => m.writeInt(600).writeInt(-2)));
        Assert.True(copy.isCopy);
    }
}
