/*
 * Feeds clan, clan image, environment, game info and Mabu frames to the shared client and checks
 * the state they leave in the clan, the panel and the map lists. The helpers MyClan, WriteMember
 * and Msg write the wire layouts the tests reuse: a clan head, then the fields of each member,
 * then clan messages. Tests reset the static lists and flags they read, because other test classes
 * share them.
 */
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

[Collection("Client")]
public class ClanTests(ClientHarness harness)
{
    private readonly ClientHarness client = harness.WithPanel();

    /// <summary>
    /// Member layout: id, four shorts, name, role byte, exp text, then three ints.
    /// </summary>
    private static void WriteMember(CmdModel m, int id, string name, sbyte role, string exp)
    {
        m.writeInt(id).writeShort(1).writeShort(2).writeShort(3).writeShort(4).writeUTF(name).writeByte(role).writeUTF(exp)
            .writeInt(10).writeInt(20).writeInt(30);
    }

    /// <summary>
    /// Writes the clan head, then hands the same writer to the caller for members and messages. The
    /// head's fifth value, 2, is expected as currMember, and its last short, 4, as level. The tests
    /// then write exactly two members.
    /// </summary>
    private static byte[] MyClan(Action<CmdModel> membersAndMessages) => ClientHarness.Payload(m =>
    {
        m.writeInt(42).writeUTF("Riders").writeUTF("Power").writeShort(3).writeUTF("900").writeUTF("Ana")
            .writeShort(2).writeShort(20).writeByte(1).writeInt(500).writeShort(4);
        membersAndMessages(m);
    });

    /// <summary>A clan message head: type, id, player id, name, role, time.</summary>
    private static CmdModel Msg(CmdModel m, sbyte type, int id, int playerId) =>
        m.writeByte(type).writeInt(id).writeInt(playerId).writeUTF("Cid").writeByte(2).writeInt(5);

    [Fact]
    public void MyClanWithMembersAndMessages()
    {
        // Character id 1 matches the member with id 1 written below.
        Char.myCharz().charID = 1;
        ClanMessage.vMessage.removeAllElements();
        // Opens the search view, so the test can see the handler switch it back to the members.
        GameCanvas.panel.isSearchClan = true;
        client.Feed(-53, MyClan(m =>
        {
            WriteMember(m, 1, "Ana", 0, "1234567");
            // Each member is followed by two ints: 7 is expected as curClanPoint, and 43200 as a
            // join time that still shows as 01/01/1970.
            m.writeInt(7).writeInt(43200);
            // An exp of "@num:5" is expected to show as a plain "5".
            WriteMember(m, 2, "Dee", 1, "@num:5");
            m.writeInt(8).writeInt(0);
            m.writeByte(4);
            // Type 1 carries three more bytes. The expected recieve and maxCap, 2 and 5, match the
            // first two bytes of the repeat below.
            Msg(m, 1, 100, 2).writeByte(1).writeByte(5).writeByte(1);
            Msg(m, 2, 101, 2);
            // Type 0 is a chat line: its text, then one more byte.
            Msg(m, 0, 102, 2).writeUTF("Meet at the lookout tonight, bring beans and your best gear").writeByte(3);
            // The donation request again, one more given: it replaces the first in place.
            Msg(m, 1, 100, 2).writeByte(2).writeByte(5).writeByte(0);
        }));

        var clan = Char.myCharz().clan;
        Assert.Equal((42, "Riders", "Ana", 2, 4), (clan.ID, clan.name, clan.leaderName, (int)clan.currMember, (int)clan.level));
        Assert.Equal(1, Char.myCharz().role);
        var ana = (Member)GameCanvas.panel.myMember.elementAt(0);
        // Exp "1234567" is expected grouped with dots as "1.234.567".
        Assert.Equal(("Ana", "1.234.567", 7, "01/01/1970"), (ana.name, ana.exp, ana.curClanPoint, ana.joinTime));
        Assert.Equal("5", ((Member)GameCanvas.panel.myMember.elementAt(1)).exp);

        // Three messages, not four: the repeated id 100 took the place of the first one.
        Assert.Equal(3, ClanMessage.vMessage.size());
        var request = (ClanMessage)ClanMessage.vMessage.elementAt(0);
        Assert.Equal((100, 2, 5, 1000000005), (request.id, (int)request.recieve, (int)request.maxCap, request.time));
        Assert.Single(request.option);
        Assert.Equal(101, ((ClanMessage)ClanMessage.vMessage.elementAt(1)).id);
        // A chat line wider than the panel is wrapped to it.
        var chat = (ClanMessage)ClanMessage.vMessage.elementAt(2);
        Assert.True(chat.chat.Length > 1);
        Assert.Equal("Meet at the lookout tonight, bring beans and your best gear", string.Join(" ", chat.chat));
        // Every wrapped line must fit in the panel width minus 10 when measured in tahoma_7.
        Assert.All(chat.chat, line => Assert.True(mFont.tahoma_7.getWidth(line) <= Panel.WIDTH_PANEL - 10));

        // The open search view went back to this clan's members.
        Assert.False(GameCanvas.panel.isSearchClan);
        // Two rows, one for each member written above.
        Assert.Equal(2, GameCanvas.panel.currentListLength);
    }

    [Fact]
    public void NoClanClearsClanMessagesAndMembers()
    {
        Char.myCharz().clan = new Clan();
        ClanMessage.vMessage.addElement(new ClanMessage());
        GameCanvas.panel.myMember = new MyVector();
        GameCanvas.panel.myMember.addElement(new Member());
        // A clan id of -1 is expected to mean no clan.
        client.Feed(-53, ClientHarness.Payload(m => m.writeInt(-1)));
        Assert.Null(Char.myCharz().clan);
        Assert.Equal(0, ClanMessage.vMessage.size());
        Assert.Equal(0, GameCanvas.panel.myMember.size());
    }

    [Fact]
    public void ClanSearchResultAndNoMatch()
    {
        // A leading 1 and one clan: id, name, slogan, a short, a text, leader, two shorts and a
        // date int.
        client.Feed(-47, ClientHarness.Payload(m => m.writeByte(1).writeInt(9).writeUTF("Stars").writeUTF("Peace").writeShort(2)
            .writeUTF("50").writeUTF("Eli").writeShort(3).writeShort(10).writeInt(1700000000)));
        Assert.Equal(("Stars", "Eli", 1700000000), (GameCanvas.panel.clans[0].name, GameCanvas.panel.clans[0].leaderName, GameCanvas.panel.clans[0].date));
        Assert.True(GameCanvas.panel.isSearchClan);
        Assert.Equal(1, GameCanvas.panel.currentListLength);

        // A zero byte is the no-match reply: clans is cleared to null and the list drops to zero
        // rows.
        client.Feed(-47, ClientHarness.Payload(m => m.writeByte(0)));
        Assert.Null(GameCanvas.panel.clans);
        Assert.Equal(0, GameCanvas.panel.currentListLength);
    }

    [Fact]
    public void MemberAddedReplacedAndRemoved()
    {
        Char.myCharz().charID = 1;
        Char.myCharz().clan = new Clan();
        // All three views are off and myMember is null, so the first add has to build the list
        // from nothing.
        GameCanvas.panel.isSearchClan = GameCanvas.panel.isViewMember = GameCanvas.panel.isMessage = false;
        GameCanvas.panel.myMember = null;
        // Sub-command 0 adds a member. Each of these frames also ends with an int.
        client.Feed(-52, ClientHarness.Payload(m => { m.writeByte(0); WriteMember(m, 1, "Ana", 2, "10"); m.writeInt(0); }));
        client.Feed(-52, ClientHarness.Payload(m => { m.writeByte(0); WriteMember(m, 2, "Dee", 2, "10"); m.writeInt(0); }));
        Assert.Equal(2, GameCanvas.panel.currentListLength);

        // Sub-command 2 replaces the member with the same id in place. With id 1 set as my
        // character above, my role is expected to follow the new role 0.
        client.Feed(-52, ClientHarness.Payload(m => { m.writeByte(2); WriteMember(m, 1, "Ana", 0, "99"); m.writeInt(0); }));
        var first = (Member)GameCanvas.panel.myMember.elementAt(0);
        Assert.Equal(("Ana", "99"), (first.name, first.exp));
        Assert.Equal(0, Char.myCharz().role);

        // Sub-command 1 with index 0 removes the first member, leaving Dee first and one row.
        client.Feed(-52, ClientHarness.Payload(m => m.writeByte(1).writeByte(0)));
        Assert.Equal("Dee", ((Member)GameCanvas.panel.myMember.elementAt(0)).name);
        Assert.Equal(1, GameCanvas.panel.currentListLength);
    }

    [Fact]
    public void ClanImagesKeptWithARepeatedIdUpdatingTheFirst()
    {
        Char.myCharz().clan = new Clan { imgID = 5 };
        // Sub-command 1 with three images, each with id, name, xu and luong. Id 5 appears twice.
        client.Feed(-46, ClientHarness.Payload(m => m.writeByte(1).writeByte(3)
            .writeByte(5).writeUTF("Dragon").writeInt(100).writeInt(0)
            .writeByte(6).writeUTF("Star").writeInt(200).writeInt(1)
            .writeByte(5).writeUTF("Dragon II").writeInt(150).writeInt(2)));
        // Two images are kept: the second id 5 updated the first instead of being added.
        Assert.Equal(2, ClanImage.vClanImage.size());
        var dragon = ClanImage.getClanImage(5);
        Assert.Equal(("Dragon II", 150, 2), (dragon.name, dragon.xu, dragon.luong));
        // My clan's imgID is 5, so the tab icon is that image.
        Assert.Same(dragon, GameCanvas.panel.tabIcon);

        client.Feed(-46, ClientHarness.Payload(m => m.writeByte(4).writeByte(6).writeUTF("New slogan")));
        Assert.Equal((6, "New slogan"), ((int)Char.myCharz().clan.imgID, Char.myCharz().clan.slogan));

        // The parts of a clan image, sent again, replace the kept ones; an image with no parts is
        // not kept.
        client.Feed(-63, ClientHarness.Payload(m => m.writeByte(8).writeByte(1).writeShort(700)));
        // Image 8 is sent again with two parts and offsets 3 and -4. These parts replace the
        // single 700.
        client.Feed(-63, ClientHarness.Payload(m => m.writeByte(8).writeByte(2).writeShort(701).writeShort(702).writeShort(3).writeShort(-4)));
        client.Feed(-63, ClientHarness.Payload(m => m.writeByte(9).writeByte(0)));
        // Images are keyed by their id as text.
        var parts = (ClanImage)ClanImage.idImages.get("8");
        Assert.Equal(new short[] { 701, 702 }, parts.idImage);
        Assert.Equal((3, -4), ((int)parts.dx, (int)parts.dy));
        Assert.False(ClanImage.idImages.containsKey("9"));
    }

    [Fact]
    public void EnvironmentPairsApplyUntilABadOne()
    {
        // Clears both effect types so that an earlier test cannot make the checks pass.
        BackgroudEffect.removeEffectType(13);
        BackgroudEffect.removeEffectType(10);
        Panel.graphics = 0;
        // Three name and value pairs. The middle value is not a number, so only the pair before it
        // is expected to take effect.
        client.Feed(-48, ClientHarness.Payload(m => m.writeShort(3).writeUTF("beff_clouds").writeUTF("13")
            .writeUTF("eff").writeUTF("not.a.number.x").writeUTF("beff_water").writeUTF("10")));
        Assert.True(BackgroudEffect.HasEffect(13));
        Assert.False(BackgroudEffect.HasEffect(10));
    }

    [Fact]
    public void GameInfoListMarksEntriesAlreadyRead()
    {
        // Id 31, saved as 1 in storage, counts as read. Id 32 has no saved value in the fresh user
        // folder.
        Rms.saveRMSInt("31", 1);
        client.Feed(50, ClientHarness.Payload(m => m.writeByte(2).writeShort(31).writeUTF("News").writeUTF("Event")
            .writeShort(32).writeUTF("Tips").writeUTF("Train")));
        Assert.Equal(2, Panel.vGameInfo.size());
        Assert.True(((GameInfo)Panel.vGameInfo.elementAt(0)).hasRead);
        Assert.False(((GameInfo)Panel.vGameInfo.elementAt(1)).hasRead);
    }

    [Fact]
    public void MabuHoldsEatsAndUsesItsSkill()
    {
        // Only the Mabu and the held character are on the map.
        GameScr.vCharInMap.removeAllElements();
        var mabu = new Mabu { charID = 70 };
        var held = new Char { charID = 71 };
        GameScr.vCharInMap.addElement(mabu);
        GameScr.vCharInMap.addElement(held);

        // Sub-command 1 holds character 71 and moves it to 300, 200.
        client.Feed(52, ClientHarness.Payload(m => m.writeByte(1).writeInt(71).writeShort(300).writeShort(200)));
        Assert.Equal((true, 300, 200), (held.isMabuHold, held.cx, held.cy));
        client.Feed(52, ClientHarness.Payload(m => m.writeByte(0).writeInt(71)));
        Assert.False(held.isMabuHold);
        // Someone off the map: nothing is held, and the frame is still handled.
        client.Feed(52, ClientHarness.Payload(m => m.writeByte(1).writeInt(72).writeShort(1).writeShort(1)));
        client.Feed(52, ClientHarness.Payload(m => m.writeByte(3).writeByte(40)));
        Assert.Equal(40, GameScr.mabuPercent);
        client.Feed(52, ClientHarness.Payload(m => m.writeByte(2).writeInt(70).writeInt(71)));
        Assert.Equal(71, mabu.eatCharId);

        // Cmd 51: Mabu id, skill 3, two shorts, a count of 2, then two target pairs of id and
        // value.
        client.Feed(51, ClientHarness.Payload(m => m.writeInt(70).writeByte(3).writeShort(10).writeShort(500).writeByte(2)
            .writeInt(71).writeInt(900).writeInt(404).writeInt(1)));
        Assert.Equal(3, mabu.skillId);
        Assert.Same(held, mabu.targets[0]);
        // Id 404 is not on the map, so its target is null, while its value 1 is still kept.
        Assert.Null(mabu.targets[1]);
        Assert.Equal(new[] { 900, 1 }, mabu.targetValues);
    }
}
