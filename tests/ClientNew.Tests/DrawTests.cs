/*
 * Checks what one stepped host frame draws on the node by stepping the shared harness and
 * filtering the recorded draw calls by method name and arguments. Helpers set up my character,
 * drop files into the resources cache, and pull drawn strings, glow textures, background-item
 * tints and shadow rects out of a frame. Each test changes static game state, such as the current
 * screen, focus, hour, weather, panel and theme, and restores it in a finally block, because the
 * "Client" collection shares one harness and its statics between tests.
 */
using System.IO.Compression;
using Godot;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Network.Handlers;

namespace ClientNew.Tests;

/// <summary>What one host frame (MainGodot._Draw through GameCanvas.paint) records on the node.</summary>
[Collection("Client")]
public class DrawTests(ClientHarness client)
{
    /// <summary>My character as the HUD needs it: a name and a level of its own.</summary>
    private static Char Me()
    {
        // Returns the shared static character, so these values stay set for later tests. The HUD
        // shows cLevelPercent 4550 as "45.5%", as the first test expects.
        var me = Char.myCharz();
        (me.cName, me.clevel, me.cLevelPercent) = ("Hero", 12, 4550);
        return me;
    }

    /// <summary>A file as the resource download leaves it in user://resources_cache.</summary>
    internal static void Download(ClientHarness client, string relPath, byte[] bytes)
    {
        // The path sits under the harness's user folder. Missing folders are created before the
        // write, and InvalidateCache is called only after the bytes are on disk.
        string path = Path.Combine(client.UserDir, "resources_cache", relPath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, bytes);
        RALDARO.ClientNew.Infrastructure.GodotAdapters.Resources.InvalidateCache();
    }

    /// <summary>
    /// Each call steps the game once and copies that step's recorded calls into a list. Every
    /// helper below calls Frame, so every query advances one more frame.
    /// </summary>
    private List<DrawCall> Frame()
    {
        client.Step();
        return client.Node.DrawCalls.ToList();
    }

    /// <summary>
    /// A DrawString's text is its third argument (index 2). Texts passed in any other position are
    /// not collected.
    /// </summary>
    private List<string> Texts() => Frame().Where(c => c.Method == "DrawString").Select(c => (string)c.Args[2]!).ToList();

    /// <summary>
    /// The texture is compared by reference against the shared radial glow texture, so other
    /// DrawTextureRect calls are not counted.
    /// </summary>
    private int GlowDraws() => Frame().Count(c => c.Method == "DrawTextureRect" && c.Args[0] == WorldLightingManager.GetRadialGlowTexture());

    [Fact]
    public void GameScreenDrawsHudOfMyCharacterAndItsTarget()
    {
        var me = Me();
        (me.cHP, me.cHPFull, me.cMP, me.cMPFull) = (1500, 3000, 200, 400);
        // Empty map and NPC lists with a single mob template named "Slime", so the focused mob has
        // a name to show.
        client.FeedMapCatalog([], [], "Slime");
        me.mobFocus = new Mob(1, false, false, false, false, false, 0, 5, 700, 0, 1000, 50, 50, 5, 0);
        var screen = GameCanvas.currentScreen;
        // Makes the game screen current for the frames below. The previous screen is put back in
        // finally.
        GameScr.gI().switchToMe();
        try
        {
            var texts = Texts();
            // Superset is used so that any other strings drawn in the frame do not fail the check.
            // Here HP 1500 of 3000 shows as "1.5K/3K".
            Assert.Superset(new HashSet<string> { "Hero", "Lv.12 (45.5%)", "1.5K/3K", "200/400" }, texts.ToHashSet());
            Assert.Superset(new HashSet<string> { "Slime", "Lv.5", "700/1K", "∞/∞" }, texts.ToHashSet());

            // The mob focus is cleared before a player is focused, so the second frame has only
            // the player target and "Slime" must be gone.
            me.mobFocus = null;
            me.charFocus = new Char { charID = 7, cName = "Rival", clevel = 3, cHP = 10, cHPFull = 20 };
            texts = Texts();
            Assert.DoesNotContain("Slime", texts);
            Assert.Superset(new HashSet<string> { "Rival", "Lv.3", "10/20" }, texts.ToHashSet());
        }
        finally
        {
            // Both focus fields and the screen are reset so later tests in the collection do not
            // draw a stale target.
            me.mobFocus = null;
            me.charFocus = null;
            GameCanvas.currentScreen = screen;
        }
    }

    /// <summary>
    /// Single requires exactly one DrawTextureRectRegion in the frame, which is the one background
    /// item this test adds. Its fourth argument is the modulate colour, which may be null.
    /// </summary>
    private Godot.Color? BgItemTint() => (Godot.Color?)Frame().Single(c => c.Method == "DrawTextureRectRegion").Args[3];

    [Fact]
    public void MapLightsAndNightTintDrawnAtNightAndUnderTheNightSkyButNotByDay()
    {
        // A map effect with a light, as the map's key/values bring it, and a background item far from it.
        Me();
        ClientPacketHelper.KeyValueAction("eff", "1.0.100.100.-1.1.0.0.0.1.90.FF9933.1.0");
        // The item sits 500 px to the right of the light's x of 100. It needs the 1 x 1 image
        // registered under "77" in imgNew to have anything to draw.
        TileMap.vCurrItem.addElement(new BgItem { idImage = 77, x = 600, y = 100, layer = 3 });
        BgItem.imgNew.put("77", RALDARO.ClientNew.Infrastructure.GodotAdapters.Image.createRGBImage([-1], 1, 1, true));
        var screen = GameCanvas.currentScreen;
        GameScr.gI().switchToMe();
        var night = new Godot.Color(0.55f, 0.58f, 0.72f);
        try
        {
            // At hour 12 no glow is drawn and the item takes the ambient modulate for that hour.
            ClientPacketHelper.KeyValueAction("game_hour", "12");
            Assert.Equal(0, GlowDraws());
            Assert.Equal(WorldLightingManager.GetAmbientModulate(12), BgItemTint());
            ClientPacketHelper.KeyValueAction("game_hour", "22");
            // The glow and its brighter core.
            Assert.Equal(2, GlowDraws());
            Assert.Equal(night, BgItemTint());
            // Back at noon, setting is_dark still gives both glow draws, the same as at night.
            ClientPacketHelper.KeyValueAction("game_hour", "12");
            ClientPacketHelper.KeyValueAction("is_dark", "1");
            Assert.Equal(2, GlowDraws());
        }
        finally
        {
            // Clears the night-sky flag, the added item and the effects so that later tests start
            // without them.
            GameCanvas.isNightSky = false;
            TileMap.vCurrItem.removeAllElements();
            EffecMn.vEff.removeAllElements();
            GameCanvas.currentScreen = screen;
        }
    }

    /// <summary>Middle of my shadow in game pixels, or null when none is drawn.</summary>
    private float? ShadowMiddle()
    {
        // The shadow is found by reference to TileMap.bong's texture. SingleOrDefault returns null
        // when none is drawn but throws on two, which is why the map's other characters are
        // removed.
        var call = Frame().SingleOrDefault(c => c.Method == "DrawTextureRect" && c.Args[0] == TileMap.bong.texture);
        // The rect is in screen pixels: middle = x + width / 2, divided by the zoom. At zoom 2, a
        // rect at x 396 with width 8 gives (396 + 4) / 2 = 200.
        return call == null ? null : (((Rect2)call.Args[1]!).Position.X + ((Rect2)call.Args[1]!).Size.X / 2) / mGraphics.zoomLevel;
    }

    [Fact]
    public void MyShadowFallsAwayFromTheMorningSunUnderMeAtNightAndNotInRain()
    {
        var me = Me();
        (me.cx, me.cy, me.ch, GameScr.cmx, GameScr.cmy) = (200, 100, 30, 0, 0);
        // An empty 4 x 2 image. Only its texture's identity matters for finding the draw.
        TileMap.bong = RALDARO.ClientNew.Infrastructure.GodotAdapters.Image.createRGBImage(new int[8], 4, 2, true);
        // Alone in the map, so the one shadow is mine.
        var others = GameScr.vCharInMap;
        GameScr.vCharInMap = new MyVector();
        var screen = GameCanvas.currentScreen;
        GameScr.gI().switchToMe();
        try
        {
            ClientPacketHelper.KeyValueAction("weather", "Clear");
            ClientPacketHelper.KeyValueAction("game_hour", "8");
            // At hour 8 the middle is expected more than 10 px right of my x of 200. At hour 22 it
            // is exactly under me, and in light rain no shadow is drawn.
            Assert.True(ShadowMiddle() > 210);
            ClientPacketHelper.KeyValueAction("game_hour", "22");
            Assert.Equal(200, ShadowMiddle());
            ClientPacketHelper.KeyValueAction("weather", "RainLight");
            Assert.Null(ShadowMiddle());
        }
        finally
        {
            // Weather is restored through the same key/value path that set it.
            ClientPacketHelper.KeyValueAction("weather", "Clear");
            GameScr.vCharInMap = others;
            TileMap.bong = null;
            GameCanvas.currentScreen = screen;
        }
    }

    [Fact]
    public void PanelAndNoticeDrawnInTheLoadedThemeWithClassicShadesRemapped()
    {
        // The theme file selects "dark" and gives three colours. LoadTheme reads it from the cache
        // after the download.
        Download(client, "mainImage/theme.json", System.Text.Encoding.UTF8.GetBytes(
            """{"selectedTheme": "dark", "themes": [{"id": "dark", "panelBackground": "#101820", "slotNormal": "#303030", "popupBackground": "#404040"}]}"""));
        UITheme.LoadTheme();
        var panel = GameCanvas.panel;
        // A new shown panel plus an InfoDlg notice, so a single frame draws both.
        GameCanvas.panel = new Panel { isShow = true };
        InfoDlg.show("Saved", null, 10);
        try
        {
            // DrawRect calls whose third argument is true are the filled ones. Their second
            // argument is the colour.
            var fills = Frame().Where(c => c.Method == "DrawRect" && (bool)c.Args[2]!).Select(c => (Godot.Color)c.Args[1]!).ToList();
            // panelBackground #101820, with each channel divided by 255.
            Assert.Contains(new Godot.Color(0x10 / 255f, 0x18 / 255f, 0x20 / 255f), fills);
            // The bottom bar keeps the classic 0xB49F84, which the theme maps to its slot colour.
            Assert.Contains(new Godot.Color(0x30 / 255f, 0x30 / 255f, 0x30 / 255f), fills);
            // popupBackground #404040 is expected among the fills, coming from the notice.
            Assert.Contains(new Godot.Color(0x40 / 255f, 0x40 / 255f, 0x40 / 255f), fills);
        }
        finally
        {
            GameCanvas.panel = panel;
            InfoDlg.hide();
            // Selecting "classic" before ResetToDefault means later tests draw in the classic
            // colours.
            UITheme.SelectedThemeId = "classic";
            UITheme.ResetToDefault();
        }
    }

    /// <summary>A 1 x 1 PNG (chunk CRCs left zero).</summary>
    private static byte[] Png()
    {
        // The single scanline is one filter byte followed by four RGBA bytes, zlib-compressed.
        // leaveOpen keeps pixels readable after the block closes and flushes the compressor.
        using var pixels = new MemoryStream();
        using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true)) z.Write([0, 255, 0, 0, 255]);
        using var m = new MemoryStream();
        // Standard PNG signature. Each chunk is a 4-byte big-endian length, the type, the body,
        // then four zero CRC bytes.
        m.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        void Chunk(string type, byte[] body)
        {
            m.Write([(byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length]);
            m.Write(System.Text.Encoding.ASCII.GetBytes(type));
            m.Write(body);
            m.Write([0, 0, 0, 0]);
        }
        // The IHDR body gives width 1, height 1, bit depth 8 and colour type 6 (RGBA).
        Chunk("IHDR", [0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0]);
        Chunk("IDAT", pixels.ToArray());
        Chunk("IEND", []);
        return m.ToArray();
    }

    [Fact]
    public void EquippingASkillBookPreloadsItsSkillFrames()
    {
        // Book 1425 gives skill 24 painted as type 2, five frames, kept by name as the server sent them.
        for (int i = 0; i < 5; i++)
            ImgByName.saveRMS($"Skills_24_2_{i}", 0, Png(), 0, 0);
        // The five frames are saved before the book arrives, so equipping it has images to load by
        // name.
        client.FeedItems(1425, (35, "Book"));

        // My worn items (-37): the book alone.
        client.Feed(-37, ClientHarness.Payload(m => m.writeByte(0).writeShort(1).writeByte(1)
            .writeShort(1425).writeInt(1).writeUTF("").writeUTF("").writeByte(0)));
        for (int i = 0; i < 5; i++)
            Assert.True(ImgByName.hashImagePath.containsKey($"Skills_24_2_{i}"));
        // A frame of another type for the same skill was never saved and must not appear.
        Assert.False(ImgByName.hashImagePath.containsKey("Skills_24_0_0"));
    }
}
