/*
 * Feeds movement, death, revival, teleport, zone list, client type, image and map patch messages,
 * then checks the resulting client state. OtherInMap resets the map to one character at (10, 20)
 * so that id lookups find it. Png builds single-colour 1 x 1 PNGs for the image messages. MapPatch
 * builds a -30 patch with key/value extras, one waypoint and a chosen number of NPCs. The patch
 * tests set isLoadAllData and the matching map id first, and clear the flag in finally.
 */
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
        // Clears every character in the map before adding the one, so it is the only match.
        GameScr.vCharInMap.removeAllElements();
        var ch = new Char { charID = charId, cx = 10, cy = 20, cHPFull = 90 };
        GameScr.vCharInMap.addElement(ch);
        return ch;
    }

    [Fact]
    public void MovingDyingRevivingTeleportAndTheZoneList()
    {
        // The start makes the panel; a test elsewhere may have dropped it.
        GameCanvas.panel ??= new Panel();
        var ch = OtherInMap(300);
        // Moving from x 10 to 140 sets the move end and cdir 1.
        client.Feed(-7, ClientHarness.Payload(m => m.writeInt(300).writeShort(140).writeShort(20)));
        Assert.Equal((140, 20), (ch.currentMovePoint.xEnd, ch.currentMovePoint.yEnd));
        Assert.Equal(1, ch.cdir);

        // Death with byte 2 as cPk and position (150, 25), from which statusMe 14 is expected.
        client.Feed(-8, ClientHarness.Payload(m => m.writeInt(300).writeByte(2).writeShort(150).writeShort(25)));
        Assert.True(ch.isDie);
        Assert.Equal((2, 150, 25, 14), (ch.cPk, ch.cx, ch.cy, ch.statusMe));

        var me = Char.myCharz();
        me.cHPFull = 700;
        me.cHP = 0;
        me.isDie = me.meDead = true;
        me.wdx = 60;
        me.wdy = 70;
        // The empty -16 payload revives me at wdx, wdy with HP refilled to the full 700.
        client.Feed(-16, []);
        Assert.False(me.isDie || me.meDead);
        Assert.Equal((60, 70, 700L), (me.cx, me.cy, me.cHP));

        Teleport.vTeleport.removeAllElements();
        // Byte 1 marks the plane in use and queues a Teleport for that character.
        client.Feed(-65, ClientHarness.Payload(m => m.writeInt(300).writeByte(1)));
        Assert.True(ch.isUsePlane);
        Assert.Same(ch, ((Teleport)Teleport.vTeleport.elementAt(0)).Char);

        // Two zones, each written as a short id, a byte, a player count, another short and a byte.
        // The counts 5 and 15 land in numPlayer.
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
        // The id is sent as a short here, not an int, and still finds character 301.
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
            // Chunk lengths are written big-endian with BinaryPrimitives. The CRC is four zero
            // bytes.
            BinaryPrimitives.WriteInt32BigEndian(len, body.Length);
            png.Write(len);
            png.Write(System.Text.Encoding.ASCII.GetBytes(type));
            png.Write(body);
            png.Write(new byte[4]);
        }
        Chunk("IHDR", [0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0]);
        var z = new MemoryStream();
        // One scanline: filter byte 0, then RGBA with full alpha.
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write([0, r, g, b, 255]);
        Chunk("IDAT", z.ToArray());
        Chunk("IEND", []);
        return png.ToArray();
    }

    [Fact]
    public void SmallImagesImagesByNameAndVersionsSavedInTheRecordStore()
    {
        // A resource version is stored before the messages that follow.
        Rms.saveRMSString("ResVersion", "1");
        // Client type 4 is kept both in memory and under "clienttype".
        client.Feed(-92, ClientHarness.Payload(m => m.writeByte(4)));
        Assert.Equal(4, Main.typeClient);
        Assert.Equal(4, Rms.loadRMSInt("clienttype"));

        // An int count of 3, then that many version bytes.
        client.Feed(-77, ClientHarness.Payload(m => m.writeInt(3).writeByte(7).writeByte(8).writeByte(9)));
        Assert.Equal([7, 8, 9], SmallImage.newSmallVersion);
        var png = Png(255, 0, 0);
        // Small image 2 with a length-prefixed PNG. Its pixel decodes to red, and the bytes are
        // saved under the zoom level followed by "Small2", giving "2Small2" at zoom 2.
        client.Feed(-67, ClientHarness.Payload(m => m.writeInt(2).writeInt(png.Length).write(png)));
        Assert.Equal(new Godot.Color(1, 0, 0, 1), SmallImage.imgNew[2].img.texture.GetImage().GetPixel(0, 0));
        Assert.Equal(png, Rms.loadRMS(mGraphics.zoomLevel + "Small2"));

        var me = Char.myCharz();
        var blue = Png(0, 0, 255);
        // The first shorts set my head, body and leg to 11, 12 and 13. The tail carries one named
        // image, "Title_5", with a length-prefixed PNG.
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

    /// <summary>A -30 map patch of the loaded map with key/value extras, then waypoints and NPCs.</summary>
    private static byte[] MapPatch(int mapId, (string key, string value)[] extras, short npcs) => ClientHarness.Payload(m =>
    {
        // Sub-command 125 for the given map, a flags byte of 4 | 8 = 12, an empty string, then the
        // count of key/value pairs.
        m.writeByte(125).writeInt(mapId).writeByte(4 | 8).writeUTF("").writeShort(extras.Length);
        foreach (var (key, value) in extras) m.writeUTF(key).writeUTF(value);
        // One waypoint named "Exit", then the NPC count and each NPC's fields.
        m.writeShort(1).writeShort(0).writeShort(0).writeShort(24).writeShort(48).writeBoolean(true).writeBoolean(false).writeUTF("Exit");
        m.writeShort(npcs);
        for (int i = 0; i < npcs; i++) m.writeShort(12).writeShort(200).writeShort(300).writeShort(0).writeInt(5);
    });

    [Fact]
    public void MapPatchAppliesEffectsLightNpcEventsAndClimate()
    {
        try
        {
            GameScr.isLoadAllData = true;
            TileMap.mapID = 21;
            EffecMn.vEff.removeAllElements();
            // A static effect from before the patch, which is expected to be replaced.
            EffecMn.addEff(new Effect(1, 0, 0, 0, 0, 0) { isMapStaticEff = true });
            var tree = new BgItem { id = 4 };
            TileMap.vCurrItem.removeAllElements();
            TileMap.vCurrItem.addElement(tree);
            client.Feed(-30, MapPatch(21, [
                ("eff", "7.1.100.50.-1.1.0.2.5.1.80.#ff8800.50.-10.3_4"),
                ("npcdir", "0:1"), ("npcevents", "0:5_6"), ("climate", "temperate"), ("season", "Autumn"),
                ("bganim", "0:2:0.05:1.5:1"), ("bgevents", "0:1:8_9"), ("weather", "RainHeavy")], 1));
            // bganim gives the item animType 2 and speed 1.5, and season Autumn sets isAutumn. Ids
            // in event lists are separated by "_".
            Assert.Equal((2, 1.5f, true), (tree.animType, tree.animSpeed, tree.isAutumn));
            Assert.Equal([8, 9], tree.eventIds);
            Assert.True(TileMap.isRain && BackgroudEffect.HasEffect(0) && BackgroudEffect.HasEffect(12));
            var eff = (Effect)EffecMn.vEff.elementAt(0);
            Assert.Equal(1, EffecMn.vEff.size());
            // The old effect is gone: only effect 7 is left, at (100, 50) with frames 2 to 5.
            Assert.Equal((7, 100f, 50, 2, 5), (eff.effId, eff.x, eff.y, eff.indexFrom, eff.indexTo));
            // The light's intensity field of 50 comes back as 0.5, and its offset as -10.
            Assert.Equal((true, 80f, 0.5f, -10f), (eff.LightingConfig.Enabled, eff.LightingConfig.Radius, eff.LightingConfig.Intensity, eff.LightingConfig.OffsetY));
            Assert.Equal([3, 4], eff.eventIds);
            var npc = (Npc)GameScr.vNpc.elementAt(0);
            Assert.Equal((1, 5), ((int)npc.cdir, npc.avatar));
            Assert.Equal([5, 6], npc.eventIds);
            Assert.Equal(1, TileMap.vGo.size());
            Assert.True(TileMap.isAutumn);
        }
        // The map the patch was for is no longer loaded for the tests after this one.
        finally { GameScr.isLoadAllData = false; }
    }

    [Fact]
    public void MapEffectsWithFiveEightOrSixteenFieldsDoNotStopThePatch()
    {
        try
        {
            GameScr.isLoadAllData = true;
            TileMap.mapID = 22;
            TileMap.currClimate = null;
            EffecMn.vEff.removeAllElements();
            // Effects with five, eight and sixteen fields, then a climate, all in one patch.
            client.Feed(-30, MapPatch(22, [("eff", "8.1.10.20.2"), ("eff", "9.1.10.20.-1.1.0.3"),
                ("eff", "10.1.10.20.-1.1.0.3.5.0.0.0.0.0.0.2"), ("climate", "cold")], 0));
            Assert.Equal([8, 9, 10], Enumerable.Range(0, EffecMn.vEff.size()).Select(i => ((Effect)EffecMn.vEff.elementAt(i)).effId));
            // Sixteen fields are the older layout, whose last field is the trans.
            var legacy = (Effect)EffecMn.vEff.elementAt(2);
            Assert.Equal((true, 2), (legacy.enabled, legacy.trans));
            // The climate after the effects is still applied, so none of the effect layouts
            // stopped the patch.
            Assert.Equal("cold", TileMap.currClimate);
        }
        // The map the patch was for is no longer loaded for the tests after this one.
        finally { GameScr.isLoadAllData = false; }
    }
}
