/*
 * Tests for the client's packets about players, pets, radar cards, in-app counters and the i18n
 * snapshot, each fed through ClientHarness with the expected values then read back from Char,
 * Panel, RadarScr and the other statics. Several tests chain packets on one character, such as an
 * effect added and then removed, so each assertion depends on the packets fed before it.
 * OtherInMap replaces everything in the map's character list with one character of a chosen id,
 * which is how the handlers for other players find their target.
 */
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Localization;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

[Collection("Client")]
public class PlayerTests(ClientHarness client)
{
    private static Char OtherInMap(int charId)
    {
        // Clearing the list first leaves this character as the only possible match for an id
        // lookup.
        GameScr.vCharInMap.removeAllElements();
        var ch = new Char { charID = charId };
        GameScr.vCharInMap.addElement(ch);
        return ch;
    }

    [Fact]
    public void MyStatsAndMoneyAndAnotherPlayersInfo()
    {
        // Creates the panel only if an earlier test left it null.
        GameCanvas.panel ??= new Panel();
        client.Feed(-42, ClientHarness.Payload(m => m
            .writeLong(100).writeLong(50).writeLong(7)          // base HP, MP, damage
            .writeLong(1200).writeLong(800).writeLong(900).writeLong(600)
            .writeByte(5).writeByte(1).writeByte(1).writeByte(1)
            .writeLong(70).writeLong(30).writeByte(2)
            .writeLong(12345)                                     // potential
            .writeShort(10).writeLong(4).writeByte(3)));
        var me = Char.myCharz();
        // The sixth long of the -42 payload, 900, becomes the current HP; 1200 becomes the full HP
        // checked further down.
        Assert.Equal(900, me.cHP);

        // Empty class data is loaded before the character-info packet, which needs it to resolve
        // the character's class.
        client.FeedClasses([], []);
        // Sub-command 0 carries the player's own character: id, name, level data, currency, bag
        // and body parts.
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(0).writeInt(5).writeByte(0).writeShort(0).writeShort(1)
            .writeUTF("Me").writeShort(0).writeShort(0).writeLong(150).writeShort(0).writeShort(0).writeShort(1).writeByte(0)
            .writeLong(100).writeInt(1).writeInt(2)
            .writeByte(1).writeShort(-1).writeShort(2).writeShort(-1).writeShort(-1).writeShort(1).writeShort(-1)
            .writeShort(1).writeShort(1).writeInt(2).writeShort(1).writeShort(2).writeShort(3)
            .writeByte(0).writeInt(0).writeByte(0)));
        Assert.Equal((5, "Me", 4), (me.charID, me.cName, me.statusMe));
        Assert.Equal(1666, me.cLevelPercent);
        Assert.Equal((2, 2), (me.luong, me.arrItemBag.Length));
        Assert.Equal([1], Char.idHead);
        // 1200 and 12345 appear only in the -42 payload, so these checks show that sub-command 0
        // leaves them in place.
        Assert.Equal(1200, me.cHPFull);
        Assert.Equal(12345, me.statPoint);

        // Sub-command 4 updates money and HP.
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(4)
            .writeLong(1234567).writeInt(20).writeLong(850).writeLong(500).writeInt(3)));
        Assert.Equal(1234567, me.xu);
        // The money text is grouped by threes with dots: 1234567 reads as 1.234.567.
        Assert.Equal("1.234.567", me.xuStr);
        Assert.Equal(850, me.cHP);

        var other = OtherInMap(77);
        // Sub-command 7 updates another player, looked up by id 77 in the map list built by
        // OtherInMap.
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(7).writeInt(77).writeInt(-1)
            .writeByte(12).writeBoolean(false).writeShort(0).writeShort(1).writeShort(1).writeShort(6)
            .writeUTF("Kai").writeLong(300).writeLong(400)
            .writeShort(20).writeShort(21).writeShort(-1).writeByte(-1)
            .writeShort(150).writeShort(260).writeShort(0).writeShort(0).writeByte(0)));
        Assert.Equal("Kai", other.cName);
        Assert.Equal(12, other.clevel);
        Assert.Equal(300, other.cHP);
        Assert.Equal(150, other.cx);
        Assert.Same(GameScr.nClasss[1], other.nClass);
    }

    [Fact]
    public void EffectsAurasAndBackDecorationsOnACharacterAndEffectsInTheMap()
    {
        var ch = OtherInMap(78);
        // Sub-command 0 of -128 puts effect 40 on character 78; sub-command 10 adds aura 9;
        // sub-command 14 sets the back decorations.
        client.Feed(-128, ClientHarness.Payload(m => m.writeByte(0).writeInt(78)
            .writeShort(40).writeByte(1).writeByte(-1).writeShort(10).writeByte(1)));
        client.Feed(-128, ClientHarness.Payload(m => m.writeByte(10).writeInt(78).writeShort(9)));
        client.Feed(-128, ClientHarness.Payload(m => m.writeByte(14).writeInt(78).writeShort(5)
            .writeByte(2).writeShort(31).writeByte(4).writeShort(30).writeByte(1)));
        Assert.Equal(40, ((Effect)ch.vEffChar.elementAt(0)).effId);
        Assert.Equal([9], ch.auras);
        // Decorations 31 and 30 were sent in that order and come out as 30, 31, while bag takes
        // 31.
        Assert.Equal([30, 31], ch.backDecos.Select(d => (int)d.id));
        Assert.Equal(31, ch.bag);

        // The same effect again replaces the first; type 1 takes it off by id, type 2 takes all.
        client.Feed(-128, ClientHarness.Payload(m => m.writeByte(0).writeInt(78)
            .writeShort(40).writeByte(1).writeByte(-1).writeShort(10).writeByte(1)));
        Assert.Equal(1, ch.vEffChar.size());
        client.Feed(-128, ClientHarness.Payload(m => m.writeByte(1).writeInt(78).writeShort(40)));
        Assert.Equal(0, ch.vEffChar.size());

        // Packet -64 adds effect 230 of type 5 to the same character.
        client.Feed(-64, ClientHarness.Payload(m => m.writeInt(78).writeByte(230)));
        var back = (Effect)ch.vEffChar.elementAt(0);
        Assert.Equal((230, 5), (back.effId, back.typeEff));
        client.Feed(-128, ClientHarness.Payload(m => m.writeByte(2).writeInt(78)));
        Assert.Equal(0, ch.vEffChar.size());

        int served = ServerEffect.vEffect.size();
        // Sub-command 14 of -30 sets HP 640 and, as the count check shows, adds two server
        // effects.
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(14).writeInt(78).writeLong(640).writeByte(1)));
        Assert.Equal(640, ch.cHP);
        Assert.Equal(served + 2, ServerEffect.vEffect.size());

        // Empties the map effects so the new one is at index 0.
        EffecMn.vEff.removeAllElements();
        client.Feed(113, ClientHarness.Payload(m => m.writeByte(1).writeByte(0).writeByte(3).writeShort(120).writeShort(90)));
        var eff = (Effect)EffecMn.vEff.elementAt(0);
        // Effect 3 is placed at 120, 90 on layer 3 and also turns on the storm background.
        Assert.Equal((3, 120f, 90, 3), (eff.effId, eff.x, eff.y, eff.layer));
        Assert.True(BackgroudEffect.HasEffect(3) && TileMap.isStorm);
    }

    [Fact]
    public void PetInfoWithCompanionsThenNoPet()
    {
        // The start makes the panel; a test elsewhere may have dropped it.
        GameCanvas.panel ??= new Panel();
        // Sub-command 2 of -107 carries the pet's look and stats, its skills (one locked, with a
        // note), the companion slots and one companion, Ally.
        client.Feed(-107, ClientHarness.Payload(m => m.writeByte(2).writeShort(55)
            .writeByte(1).writeShort(-1)
            .writeLong(500).writeLong(900).writeLong(300).writeLong(600).writeLong(80)
            .writeUTF("Pet").writeUTF("Lv").writeLong(150)
            .writeLong(7).writeByte(1).writeShort(10).writeShort(20).writeByte(3).writeLong(9)
            .writeByte(1).writeShort(-1).writeUTF("locked")
            .writeByte(1).writeByte(0).writeByte(3).writeByte(0)
            .writeUTF("Ally").writeShort(4).writeInt(6).writeLong(1000).writeBoolean(true)));
        var pet = Char.myPetz();
        Assert.True(Char.myCharz().havePet);
        Assert.Equal((55, 500L, "Pet"), ((int)pet.head, pet.cHP, pet.cName));
        Assert.Equal(1666, pet.cLevelPercent);
        Assert.Equal("locked", pet.arrPetSkill[0].moreInfo);
        Assert.Equal(("Ally", 6, true), (Char.companionParty[0].name, Char.companionParty[0].level, Char.companionParty[0].isVanguard));
        Assert.Equal(3, Char.companionMaxSlots);
        // The pet packet also opens the panel on the pet page.
        Assert.True(GameCanvas.panel.isShow && GameCanvas.panel.type == Panel.TYPE_PET_MAIN);

        // A stranger whose name holds the companion's is not taken for it.
        OtherInMap(79).cName = "Allyson";
        // An HP update for a map character named Allyson, whose long values include 99999.
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(14).writeInt(79).writeLong(500).writeByte(0)
            .writeLong(900).writeLong(10).writeLong(20).writeLong(99999)));
        // The companion's exp stays at 1000, so the name Allyson was not matched to Ally.
        Assert.Equal(1000, Char.companionParty[0].exp);

        // Base stats arrive here as four longs and an int.
        client.Feed(-109, ClientHarness.Payload(m => m.writeLong(1000).writeLong(2000).writeLong(30).writeLong(40).writeInt(5)));
        Assert.Equal((1000L, 2000L, 30L, 40L, 5), (pet.cHPGoc, pet.cMPGoc, pet.cDamGoc, pet.cDefGoc, pet.cCriticalGoc));

        // Sub-command 0 removes the pet and empties the companion list.
        client.Feed(-107, ClientHarness.Payload(m => m.writeByte(0)));
        Assert.False(Char.myCharz().havePet);
        Assert.Empty(Char.companionParty);
    }

    [Fact]
    public void PetBaseStatsInTheShortIntLayout()
    {
        // The same packet with four ints and a byte also sets the base stats, widened to long.
        client.Feed(-109, ClientHarness.Payload(m => m.writeInt(1100).writeInt(2100).writeInt(31).writeInt(41).writeByte(6)));
        var pet = Char.myPetz();
        Assert.Equal((1100L, 2100L, 31L, 41L, 6), (pet.cHPGoc, pet.cMPGoc, pet.cDamGoc, pet.cDefGoc, pet.cCriticalGoc));
    }

    [Fact]
    public void RadarCardsAndTheInAppCounters()
    {
        // Sub-command 0 sends two radar cards: id 1 with an option of value 25, and id 2 with four
        // body-part shorts and an empty description.
        client.Feed(127, ClientHarness.Payload(m => m.writeByte(0).writeShort(2)
            .writeShort(500).writeShort(1).writeByte(10).writeByte(2).writeByte(3).writeByte(0).writeShort(501)
            .writeUTF("Card A").writeUTF("desc").writeByte(1).writeByte(1).writeByte(1).writeByte(7).writeInt(25).writeByte(1)
            .writeShort(600).writeShort(2).writeByte(10).writeByte(1).writeByte(0).writeByte(1)
            .writeShort(1).writeShort(2).writeShort(3).writeShort(4)
            .writeUTF("Card B").writeUTF("").writeByte(0).writeByte(0).writeByte(0)));
        Assert.Same(RadarScr.gI(), GameCanvas.currentScreen);
        // Card 1 is counted in num and listed in listUse.
        Assert.Equal((2, 1), (RadarScr.list.size(), RadarScr.num));
        var a = (Info_RadaScr)RadarScr.listUse.elementAt(0);
        Assert.Equal(("Card A", 1, 3, 10), (a.name, (int)a.id, (int)a.amount, (int)a.maxAmount));
        Assert.Equal((25, 1), (a.itemOption[0].param[0], (int)a.itemOption[0].activeCard));
        var b = Info_RadaScr.GetInfo(RadarScr.list, 2);
        Assert.Equal(2, b.charUse.body);

        // Sub-command 1 with card id 2 adds it to listUse.
        client.Feed(127, ClientHarness.Payload(m => m.writeByte(1).writeShort(2).writeByte(1)));
        Assert.Equal(2, RadarScr.listUse.size());
        client.Feed(127, ClientHarness.Payload(m => m.writeByte(2).writeShort(2).writeByte(3)));
        // Sub-command 2 sets card 2 to level 3, and num follows to 2.
        Assert.Equal((2, 3), (RadarScr.num, b.level));

        // Packet 114 sets the current and maximum in-app counters, 2 and 5.
        client.Feed(114, ClientHarness.Payload(m => m.writeUTF("shop").writeByte(2).writeByte(5)));
        Assert.Equal((2, 5), ((int)mSystem.curINAPP, (int)mSystem.maxINAPP));
    }

    [Fact]
    public void I18nSnapshotSaved()
    {
        var json = System.Text.Encoding.UTF8.GetBytes("{\"version\": 7}");
        // Sub-command 127 carries a version int and a length-prefixed JSON body.
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(127).writeByte(1).writeInt(7).writeInt(json.Length).write(json)));
        // The snapshot is written under the harness's user directory, and the JSON is parsed back
        // to check the version.
        var file = Path.Combine(client.UserDir, "resources_cache/configs/i18n/i18n.json");
        Assert.Equal(7, System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file))!["version"]!.GetValue<int>());
        Assert.Equal(7, LocalizationBridge.CurrentVersion);
    }
}
