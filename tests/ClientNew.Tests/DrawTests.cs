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
        var me = Char.myCharz();
        (me.cName, me.clevel, me.cLevelPercent) = ("Hero", 12, 4550);
        return me;
    }

    private List<DrawCall> Frame()
    {
        client.Step();
        return client.Node.DrawCalls.ToList();
    }

    private List<string> Texts() => Frame().Where(c => c.Method == "DrawString").Select(c => (string)c.Args[2]!).ToList();

    private int GlowDraws() => Frame().Count(c => c.Method == "DrawTextureRect" && c.Args[0] == WorldLightingManager.GetRadialGlowTexture());

    [Fact]
    public void GameScreenDrawsHudOfMyCharacterAndItsTarget()
    {
        var me = Me();
        (me.cHP, me.cHPFull, me.cMP, me.cMPFull) = (1500, 3000, 200, 400);
        Mob.arrMobTemplate = [new MobTemplate { name = "Slime" }];
        me.mobFocus = new Mob(1, false, false, false, false, false, 0, 5, 700, 0, 1000, 50, 50, 5, 0);
        GameScr.gI().switchToMe();
        try
        {
            var texts = Texts();
            Assert.Superset(new HashSet<string> { "Hero", "Lv.12 (45.5%)", "1.5K/3K", "200/400" }, texts.ToHashSet());
            Assert.Superset(new HashSet<string> { "Slime", "Lv.5", "700/1K", "∞/∞" }, texts.ToHashSet());

            me.mobFocus = null;
            me.charFocus = new Char { charID = 7, cName = "Rival", clevel = 3, cHP = 10, cHPFull = 20 };
            texts = Texts();
            Assert.DoesNotContain("Slime", texts);
            Assert.Superset(new HashSet<string> { "Rival", "Lv.3", "10/20" }, texts.ToHashSet());
        }
        finally
        {
            me.mobFocus = null;
            me.charFocus = null;
            GameCanvas.currentScreen = null;
        }
    }

    [Fact]
    public void MapLightsDrawnAtNightAndUnderTheNightSkyButNotByDay()
    {
        // A map effect with a light, as the map's key/values bring it.
        Me();
        ClientPacketHelper.KeyValueAction("eff", "1.0.100.100.-1.1.0.0.0.1.90.FF9933.1.0");
        GameScr.gI().switchToMe();
        try
        {
            TileMap.currGameHour = 12;
            Assert.Equal(0, GlowDraws());
            TileMap.currGameHour = 22;
            // The glow and its brighter core.
            Assert.Equal(2, GlowDraws());
            TileMap.currGameHour = 12;
            ClientPacketHelper.KeyValueAction("is_dark", "1");
            Assert.Equal(2, GlowDraws());
        }
        finally
        {
            GameCanvas.isNightSky = false;
            EffecMn.vEff.removeAllElements();
            GameCanvas.currentScreen = null;
        }
    }

    [Fact]
    public void PanelDrawnInTheLoadedThemeWithClassicShadesRemapped()
    {
        string dir = Path.Combine(client.UserDir, "resources_cache", "mainImage");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "theme.json"),
            """{"selectedTheme": "dark", "themes": [{"id": "dark", "panelBackground": "#101820", "slotNormal": "#303030"}]}""");
        RALDARO.ClientNew.Infrastructure.GodotAdapters.Resources.InvalidateCache();
        UITheme.LoadTheme();
        GameCanvas.panel = new Panel { isShow = true };
        try
        {
            var fills = Frame().Where(c => c.Method == "DrawRect" && (bool)c.Args[2]!).Select(c => (Godot.Color)c.Args[1]!).ToList();
            Assert.Contains(new Godot.Color(0x10 / 255f, 0x18 / 255f, 0x20 / 255f), fills);
            // The bottom bar keeps the classic 0xB49F84, which the theme maps to its slot colour.
            Assert.Contains(new Godot.Color(0x30 / 255f, 0x30 / 255f, 0x30 / 255f), fills);
        }
        finally
        {
            GameCanvas.panel = null;
            UITheme.SelectedThemeId = "classic";
            UITheme.ResetToDefault();
        }
    }
}
