/*
 * Feeds server messages through the shared client harness and checks the skill state the client
 * builds for its character and for another character. Class templates are loaded first with
 * FeedClasses, then -30 messages set the class, the skill list and the shortcuts, and -45 messages
 * set a cooldown or a skill paint. The second test also checks the text of the info line that an
 * upgrade message adds.
 */
using RALDARO.ClientNew.Localization;

namespace ClientNew.Tests;

[Collection("Client")]
public class SkillTests(ClientHarness client)
{
    [Fact]
    public void MySkillListShortcutsAndCooldownAndASkillUsedByAnother()
    {
        // Class 1's skill templates kick, heal and basic, each with one skill.
        client.FeedClasses([], [(3, 1, 7, [(130, 0)]), (1, 4, 7, [(110, 2)]), (0, 1, 0, [(100, 0)])]);
        var me = Char.myCharz();

        // Type 1 names class 1; the assertion below shows it selects GameScr.nClasss[1] as my
        // class.
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(1).writeByte(1).writeLong(0)));
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(2).writeByte(3).writeShort(130).writeShort(110).writeShort(100)));
        Assert.Same(GameScr.nClasss[1], me.nClass);
        // The ids arrive as 130, 110, 100 but vSkill holds them ascending.
        Assert.Equal([100, 110, 130], Enumerable.Range(0, me.vSkill.size()).Select(i => (int)((Skill)me.vSkill.elementAt(i)).skillId));
        // A skill with points to learn fights only once learned.
        Assert.Equal([100, 110], Enumerable.Range(0, me.vSkillFight.size()).Select(i => (int)((Skill)me.vSkillFight.elementAt(i)).skillId));

        // The two shorts are template ids 3 and 0, so the shortcuts become their skills 130 and
        // 100, in payload order.
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(61).writeUTF("KSkill").writeInt(2).writeShort(3).writeShort(0)));
        Assert.Equal([130, 100], GameScr.keySkill.Select(s => (int)s.skillId));

        // Type 7 carries my charID, so skill 110's cooldown of 1500 lands on me and its start time
        // is recorded.
        client.Feed(-45, ClientHarness.Payload(m => m.writeByte(7).writeInt(me.charID).writeShort(110).writeShort(1500)));
        Assert.Equal(1500, me.seconds);
        Assert.True(me.last > 0);

        // sks is indexed by paint id, so the short 2 in the message below selects sks[2].
        GameScr.sks = [new SkillPaint { id = 0 }, new SkillPaint { id = 1 }, new SkillPaint { id = 2 }];
        GameScr.vCharInMap.removeAllElements();
        var other = new Char { charID = 79 };
        GameScr.vCharInMap.addElement(other);
        client.Feed(-45, ClientHarness.Payload(m => m.writeByte(0).writeInt(79).writeShort(2).writeShort(0).writeByte(0)));
        Assert.Same(GameScr.sks[2], other.skillPaint);
        Assert.True(other.isSkillFly);
    }

    [Fact]
    public void AnUpgradeAfterAClassChangeIsAnnounced()
    {
        client.FeedClasses([], [(3, 1, 7, [(130, 0)])]);
        // After the skill list (-30 type 2) and its shortcuts, as my character's info sets them, a
        // class change (type 1) leaves no current skill; then skill 130 is upgraded (62, -1).
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(2).writeByte(1).writeShort(130)));
        // Shortcuts are loaded after the list, so the class change that follows has both to clear.
        GameScr.gI().loadSkillShortcut();
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(1).writeByte(1).writeLong(0)));
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(62).writeShort(130).writeByte(-1)));
        Assert.Equal(mResources.hasJustUpgrade1 + mResources.hasJustUpgrade2 + "0",
            ((InfoMe.Info)GameScr.info1.vInfo.elementAt(GameScr.info1.vInfo.size() - 1)).text);
    }
}
