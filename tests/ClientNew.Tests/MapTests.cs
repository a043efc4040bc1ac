using RALDARO.ClientNew.Engine;

namespace ClientNew.Tests;

[Collection("Client")]
public class MapTests(ClientHarness client)
{
    private static Char OtherInMap(int charId)
    {
        GameScr.vCharInMap.removeAllElements();
        var ch = new Char { charID = charId, cx = 10, cy = 20, cHPFull = 90 };
        GameScr.vCharInMap.addElement(ch);
        return ch;
    }

    [Fact]
    public void MovingDyingRevivingTeleportAndTheZoneList()
    {
        var ch = OtherInMap(300);
        client.Feed(-7, ClientHarness.Payload(m => m.writeInt(300).writeShort(140).writeShort(20)));
        Assert.Equal((140, 20), (ch.currentMovePoint.xEnd, ch.currentMovePoint.yEnd));
        Assert.Equal(1, ch.cdir);

        client.Feed(-8, ClientHarness.Payload(m => m.writeInt(300).writeByte(2).writeShort(150).writeShort(25)));
        Assert.True(ch.isDie);
        Assert.Equal((2, 150, 25, 14), (ch.cPk, ch.cx, ch.cy, ch.statusMe));

        var me = Char.myCharz();
        me.cHPFull = 700;
        me.cHP = 0;
        me.isDie = me.meDead = true;
        me.wdx = 60;
        me.wdy = 70;
        client.Feed(-16, []);
        Assert.False(me.isDie || me.meDead);
        Assert.Equal((60, 70, 700L), (me.cx, me.cy, me.cHP));

        Teleport.vTeleport.removeAllElements();
        client.Feed(-65, ClientHarness.Payload(m => m.writeInt(300).writeByte(1)));
        Assert.True(ch.isUsePlane);
        Assert.Same(ch, ((Teleport)Teleport.vTeleport.elementAt(0)).Char);

        client.Feed(29, ClientHarness.Payload(m => m.writeShort(2)
            .writeShort(0).writeByte(1).writeShort(5).writeShort(15).writeByte(0)
            .writeShort(1).writeByte(2).writeShort(15).writeShort(15).writeByte(0)));
        Assert.Equal([0, 1], GameScr.gI().zones);
        Assert.Equal([5, 15], GameScr.gI().numPlayer);
        Assert.True(GameCanvas.panel.isShow && GameCanvas.panel.type == Panel.TYPE_ZONE);
    }

    [Fact]
    public void DeathOfACharacterSentWithAShortId()
    {
        var ch = OtherInMap(301);
        client.Feed(-8, ClientHarness.Payload(m => m.writeShort(301).writeByte(0).writeShort(90).writeShort(40)));
        Assert.True(ch.isDie);
        Assert.Equal((90, 40), (ch.cx, ch.cy));
    }
}
