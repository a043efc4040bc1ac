/*
 * Feeds the class, character, stats and map catalogs, then the -80 map info, and checks what
 * entering a map does. Entering switches to the game screen, places the camera, and draws my HUD
 * from the character and stats fed before it. Other tests check that low graphics drops the
 * previous map's effects, and that the catalogs fill names, templates and item options, with the
 * raw option payload saved to the record store.
 */
using Godot;
using RALDARO.ClientNew.Engine;

namespace ClientNew.Tests;

/// <summary>
/// The catalogs and entering a map: MapClientHandler's -84, -82, -81 and -80, joined to
/// ClientPacketHelper's catalog readers and LoadInfoMap, the one way into the map screen.
/// </summary>
[Collection("Client")]
public class MapEntryTests(ClientHarness client)
{
    [Fact]
    public void MapInfoOpensTheMapScreenAroundMeWithMyHudAndRightDragMovesTheView()
    {
        // ??= keeps an existing panel and makes one only when it is missing.
        GameCanvas.panel ??= new Panel();
        client.FeedClasses([], []);
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(0).writeInt(5).writeByte(0).writeShort(0).writeShort(1)
            .writeUTF("Hero").writeShort(0).writeShort(0).writeLong(150).writeShort(0).writeShort(0).writeShort(0).writeByte(0)
            .writeLong(100).writeInt(1).writeInt(2).writeByte(0).writeShort(0).writeShort(0).writeShort(0)
            .writeShort(0).writeShort(0).writeShort(0).writeByte(0).writeInt(0).writeByte(0)));
        // The stats the HUD is expected to show: 900 of 1200 HP as "900/1.2K" and 600 of 800 MP as
        // "600/800".
        client.Feed(-42, ClientHarness.Payload(m => m.writeLong(100).writeLong(50).writeLong(7)
            .writeLong(1200).writeLong(800).writeLong(900).writeLong(600).writeByte(5).writeByte(1).writeByte(1).writeByte(1)
            .writeLong(70).writeLong(30).writeByte(2).writeLong(1).writeShort(10).writeLong(4).writeByte(3)));
        // A map of 100 x 30 tiles of 24 px; I stand at (700, 200).
        var saved = (TileMap.size, TileMap.tmw, TileMap.tmh, GameCanvas.currentScreen);
        (TileMap.size, TileMap.tmw, TileMap.tmh) = (24, 100, 30);
        // Presses the pointer so the check below can see that entering the map releases it.
        GameMidlet.gameCanvas.pointerPressed(5, 5);
        try
        {
            // Map info placing me at (700, 200), with zeros for the rest and no key/value extras.
            client.Feed(-80, ClientHarness.Payload(m => m.writeShort(700).writeShort(200)
                .writeShort(0).writeShort(0).writeShort(0).writeShort(0).writeShort(0).writeShort(0).writeShort(0)
                .writeByte(0).writeByte(0)));

            Assert.Same(GameScr.gI(), GameCanvas.currentScreen);
            Assert.False(GameCanvas.isPointerDown);
            // Centred on me, then held inside the map: y stops at its top.
            Assert.Equal((700 - GameCanvas.w / 2, 0), (GameScr.cmx, GameScr.cmy));
            client.Step();
            var texts = client.Node.DrawCalls.Where(c => c.Method == "DrawString").Select(c => (string)c.Args[2]!).ToHashSet();
            Assert.Superset(new HashSet<string> { "Hero", "900/1.2K", "600/800", "Lv.2 (16.6%)" }, texts);

            // A right drag moves the view against the mouse and is divided by the zoom: a move of
            // (-40, -20) at zoom 2 adds (20, 10).
            client.Node._Input(new InputEventMouseButton { ButtonIndex = MouseButton.Right, Pressed = true });
            client.Node._Input(new InputEventMouseMotion { Relative = new Vector2(-40, -20) });
            client.Node._Input(new InputEventMouseButton { ButtonIndex = MouseButton.Right, Pressed = false });
            Assert.Equal((700 - GameCanvas.w / 2 + 40 / mGraphics.zoomLevel, 20 / mGraphics.zoomLevel), (GameScr.cmx, GameScr.cmy));
        }
        finally
        {
            (TileMap.size, TileMap.tmw, TileMap.tmh, GameCanvas.currentScreen) = saved;
        }
    }

    [Fact]
    public void WithLowGraphicsANewMapDropsTheLastMapsEffects()
    {
        var saved = GameCanvas.currentScreen;
        // Low graphics with a static map effect already present. The -80 below carries one "eff"
        // extra with five fields.
        GameCanvas.lowGraphic = true;
        TileMap.mapID = 1;
        EffecMn.vEff.removeAllElements();
        EffecMn.addEff(new Effect(1, 0, 0, 0, 0, 0) { isMapStaticEff = true });
        try
        {
            client.Feed(-80, ClientHarness.Payload(m => m.writeShort(700).writeShort(200)
                .writeShort(0).writeShort(0).writeShort(0).writeShort(0).writeShort(0).writeShort(0)
                .writeShort(1).writeUTF("eff").writeUTF("8.1.10.20.2").writeByte(0).writeByte(0)));

            // Only the new map's effect 8 is left.
            Assert.Equal([8], Enumerable.Range(0, EffecMn.vEff.size()).Select(i => ((Effect)EffecMn.vEff.elementAt(i)).effId));
        }
        finally
        {
            GameCanvas.lowGraphic = false;
            GameCanvas.currentScreen = saved;
        }
    }

    [Fact]
    public void CatalogsFillMapNamesTemplatesAndItemOptionsAndTheItemCatalogIsSaved()
    {
        // Map id 1 picks the second name, so mapName becomes "Forest".
        TileMap.mapID = 1;
        client.FeedMapCatalog(["Village", "Forest"], [("Elder", [["Talk"]])], "Slime");
        Assert.Equal(["Village", "Forest"], TileMap.mapNames);
        Assert.Equal("Forest", TileMap.mapName);
        Assert.Equal(("Elder", "Talk"), (Npc.arrNpcTemplate[0].name, Npc.arrNpcTemplate[0].menu[0][0]));
        Assert.Equal("Slime", Mob.arrMobTemplate[0].name);

        var options = ClientHarness.Payload(m => m.writeByte(1).writeByte(0).writeShort(2).writeUTF("+# HP").writeByte(0).writeUTF("+# MP").writeByte(1));
        client.Feed(-81, options);
        Assert.Equal(["+# HP", "+# MP"], GameScr.gI().iOptionTemplates.Select(o => o.name));
        // The -81 payload is saved byte-for-byte under "NRitem0".
        Assert.Equal(options, Rms.loadRMS("NRitem0"));
    }
}
