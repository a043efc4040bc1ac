using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

[Collection("Client")]
public class PlayerTests(ClientHarness client)
{
    private static Char OtherInMap(int charId)
    {
        GameScr.vCharInMap.removeAllElements();
        var ch = new Char { charID = charId };
        GameScr.vCharInMap.addElement(ch);
        return ch;
    }

    [Fact]
    public void MyStatsAndMoneyAndAnotherPlayersInfo()
    {
        client.Feed(-42, ClientHarness.Payload(m => m
            .writeLong(100).writeLong(50).writeLong(7)          // base HP, MP, damage
            .writeLong(1200).writeLong(800).writeLong(900).writeLong(600)
            .writeByte(5).writeByte(1).writeByte(1).writeByte(1)
            .writeLong(70).writeLong(30).writeByte(2)
            .writeLong(12345)                                     // potential
            .writeShort(10).writeLong(4).writeByte(3)));
        var me = Char.myCharz();
        Assert.Equal(900, me.cHP);
        Assert.Equal(1200, me.cHPFull);
        Assert.Equal(12345, me.statPoint);

        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(4)
            .writeLong(1234567).writeInt(20).writeLong(850).writeLong(500).writeInt(3)));
        Assert.Equal(1234567, me.xu);
        Assert.Equal("1.234.567", me.xuStr);
        Assert.Equal(850, me.cHP);

        GameScr.nClasss = [new NClass(), new NClass()];
        var other = OtherInMap(77);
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
}
