using System.Buffers.Binary;
using System.IO.Compression;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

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

    /// <summary>A 1x1 RGBA PNG of one colour (the decoder reads no CRCs, so they stay 0).</summary>
    private static byte[] Png(byte r, byte g, byte b)
    {
        var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        void Chunk(string type, byte[] body)
        {
            var len = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(len, body.Length);
            png.Write(len);
            png.Write(System.Text.Encoding.ASCII.GetBytes(type));
            png.Write(body);
            png.Write(new byte[4]);
        }
        Chunk("IHDR", [0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0]);
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write([0, r, g, b, 255]);
        Chunk("IDAT", z.ToArray());
        Chunk("IEND", []);
        return png.ToArray();
    }

    [Fact]
    public void SmallImagesImagesByNameAndVersionsSavedInTheRecordStore()
    {
        Rms.saveRMSString("ResVersion", "1");
        client.Feed(-92, ClientHarness.Payload(m => m.writeByte(4)));
        Assert.Equal(4, Main.typeClient);
        Assert.Equal(4, Rms.loadRMSInt("clienttype"));

        client.Feed(-77, ClientHarness.Payload(m => m.writeInt(3).writeByte(7).writeByte(8).writeByte(9)));
        Assert.Equal([7, 8, 9], SmallImage.newSmallVersion);
        var png = Png(255, 0, 0);
        client.Feed(-67, ClientHarness.Payload(m => m.writeInt(2).writeInt(png.Length).write(png)));
        Assert.Equal(new Godot.Color(1, 0, 0, 1), SmallImage.imgNew[2].img.image.GetPixel(0, 0));
        Assert.Equal(png, Rms.loadRMS(mGraphics.zoomLevel + "Small2"));

        var me = Char.myCharz();
        var blue = Png(0, 0, 255);
        client.Feed(71, ClientHarness.Payload(m => m.writeInt(me.charID)
            .writeShort(11).writeShort(12).writeShort(13).writeShort(-1).writeShort(0)
            .writeShort(-1).writeShort(-1).writeShort(-1).writeShort(0)
            .writeShort(-1).writeByte(0).writeByte(0)
            .writeByte(1).writeUTF("Title_5").writeByte(1).writeShort(3).writeShort(4).writeInt(blue.Length).write(blue)));
        Assert.Equal((11, 12, 13), ((int)me.head, (int)me.body, (int)me.leg));
        Assert.True(ImgByName.hashImagePath.containsKey("Title_5"));
        // The image is kept in the record store and comes back from it.
        var fresh = new MyHashTable();
        ImgByName.getImagePath("Title_5", fresh);
        Assert.True(fresh.containsKey("Title_5"));
    }
}
