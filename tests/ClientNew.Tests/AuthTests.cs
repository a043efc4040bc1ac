/*
 * Drives the started client through its login-stage commands. Each test builds a payload with
 * ClientHarness.Payload, feeds it under a command number with client.Feed, and checks the static
 * state the handler changes: screens, Rms records and fields on GameCanvas, GameScr, LoginScr and
 * the like. Tests that expect the client to answer open a LoopbackServer through Peer, point
 * GameMidlet.IP and PORT at it and read the frames the client sends. Frames sent over that socket
 * are handled only when Handled pumps CmdModel.Update. The collection shares one client and that
 * state is static, so flags a test sets are reset in finally blocks and objects it adds to the map
 * are removed again.
 */
using RALDARO.ClientNew.Assets.src.g;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

/// <summary>
/// AuthClientHandler's commands, each fed as a frame to the started client.
/// </summary>
[Collection("Client")]
public class AuthTests(ClientHarness client)
{
    /// <summary>
    /// The writer lambda puts the fields in the order the handler reads them; P only shortens the
    /// call.
    /// </summary>
    private static byte[] P(Action<CmdModel> write) => ClientHarness.Payload(write);

    [Fact]
    public void CharacterListOpensChooseScreen()
    {
        // A leading byte, then two character records (int, name, three shorts, long); the asserts
        // expect both in playerData and nChar.
        client.Feed(0, P(m =>
        {
            m.writeByte(2);
            foreach (var name in new[] { "ana", "bo" })
                m.writeInt(7).writeUTF(name).writeShort(1).writeShort(2).writeShort(3).writeLong(1000);
        }));

        Assert.Same(GameCanvas.chooseCharScr, GameCanvas.currentScreen);
        Assert.Equal(2, ChooseCharScr.playerData.Length);
        Assert.Equal(2, GameCanvas.chooseCharScr.nChar);
    }

    [Fact]
    public void InputDialogNamesAndTypesItsFields()
    {
        // Chat is shown first so the test can see the input dialog hide it.
        ChatTextField.gI().isShow = true;
        // Title, a count of 3, then name and type pairs: type 0 gives numeric, 2 password, and 9,
        // an unlisted code, INPUT_TYPE_ANY.
        client.Feed(-125, P(m => m.writeUTF("Gift code").writeByte(3)
            .writeUTF("Code").writeByte(0).writeUTF("Secret").writeByte(2).writeUTF("Other").writeByte(9)));

        var input = ClientInput.gI();
        Assert.False(ChatTextField.gI().isShow);
        Assert.Equal("Gift code", input.title);
        Assert.Equal(["Code", "Secret", "Other"], input.tf.Select(f => f.name));
        Assert.Equal([TField.INPUT_TYPE_NUMERIC, TField.INPUT_TYPE_PASSWORD, TField.INPUT_TYPE_ANY], input.tf.Select(f => f.inputType));
    }

    [Fact]
    public void LoginTimerStartsAndClosesDialog()
    {
        // An OK dialog is opened first so the null dlgText shows that the timer command closes it.
        GameCanvas.startOK("wait", 1, null);
        client.Feed(122, P(m => m.writeShort(30)));

        Assert.Equal(30, LoginScr.timeLogin);
        Assert.True(LoginScr.currTimeLogin > 0);
        // Right after the timer starts, the current and last times hold the same value.
        Assert.Equal(LoginScr.lastTimeLogin, LoginScr.currTimeLogin);
        Assert.Null(GameCanvas.dlgText);
    }

    [Fact]
    public void DataArraysAndVersionKeptInRms()
    {
        // A stale NRdata record is saved first so the test can see the command delete it.
        Rms.saveRMS("NRdata", [1]);
        // The flag is on only while the frame is fed, and the finally block resets it so it does
        // not leak into later tests.
        GameScr.isLoadAllData = true;
        try
        {
            client.Feed(-87, P(m =>
            {
                // Version 9, then five length-prefixed arrays whose first byte is the array's
                // index: the first lands in NR_dart, the last in NR_skill, and the version in
                // NRdataVersion and vsData.
                m.writeByte(9);
                for (int i = 0; i < 5; i++)
                    m.writeInt(2).write(new byte[] { (byte)i, 0x7F });
            }));
        }
        finally { GameScr.isLoadAllData = false; }

        Assert.Equal(new byte[] { 0, 0x7F }, Rms.loadRMS("NR_dart"));
        Assert.Equal(new byte[] { 4, 0x7F }, Rms.loadRMS("NR_skill"));
        Assert.Null(Rms.loadRMS("NRdata"));
        Assert.Equal(new byte[] { 9 }, Rms.loadRMS("NRdataVersion"));
        Assert.Equal(9, GameScr.vsData);
    }

    [Fact]
    public void LinkDefaultSyncSelectsSavedServer()
    {
        // Entries are name:host:port:flag, separated by commas; the saved index 1 fits the
        // two-entry list, so it is kept and serverName becomes Two.
        Rms.saveRMSInt("svselect", 1);
        client.Feed(-29, P(m => m.writeByte(2).writeUTF("One:127.0.0.1:14445:0,Two:127.0.0.1:40000:1").writeByte(1).writeByte(5)));

        Assert.Equal(["One", "Two"], ServerListScreen.nameServer);
        Assert.Equal(1, ServerListScreen.ipSelect);
        Assert.Equal("Two", LoginScr.serverName);
        // The two trailing bytes end as CanNapTien true and AdminLink 5.
        Assert.True(Panel.CanNapTien);
        Assert.Equal(5, Rms.loadRMSInt("AdminLink"));

        // A saved selection outside the new list falls back to the first server.
        Rms.saveRMSInt("svselect", 4);
        // This frame stops after the list, so the trailing bytes may be left out.
        client.Feed(-29, P(m => m.writeByte(2).writeUTF("One:127.0.0.1:14445:0")));
        Assert.Equal(0, ServerListScreen.ipSelect);
    }

    [Fact]
    public void ServerChangeReturnsToServerScreenWithItsAddress()
    {
        // The list gives server 1 port 40000; command 48 with byte 1 selects it, sets that port,
        // raises waitToLogin and returns to the server screen.
        client.Feed(-29, P(m => m.writeByte(2).writeUTF("One:127.0.0.1:14445:0,Two:127.0.0.1:40000:1")));
        client.Feed(48, P(m => m.writeByte(1)));

        Assert.Equal(1, ServerListScreen.ipSelect);
        Assert.Same(GameCanvas.serverScreen, GameCanvas.currentScreen);
        Assert.Equal(40000, GameMidlet.PORT);
        Assert.True(ServerListScreen.waitToLogin);
    }

    [Fact]
    public void NpcDialogLineAndStatusGoToTheNpcInMap()
    {
        // NPC 31 is added to the map and removed in finally; the line for 32, which is not in the
        // map, adds nothing, so vInfo holds one entry.
        var npc = new Npc(31, 0, 0, 0, 1, 0);
        GameScr.vNpc.addElement(npc);
        try
        {
            client.Feed(124, P(m => m.writeShort(31).writeUTF("Xin chào")));
            client.Feed(124, P(m => m.writeShort(32).writeUTF("nobody")));
            // NPC id, a count of 2 with shorts 5 and 6 for duahau, then status 3 and time 600.
            client.Feed(-122, P(m => m.writeShort(31).writeByte(2).writeShort(5).writeShort(6).writeByte(3).writeInt(600)));
        }
        finally { GameScr.vNpc.removeElement(npc); }

        Assert.Equal(1, npc.vInfo.size());
        Assert.Equal("Xin chào", npc.vInfo.elementAt(0));
        Assert.Equal([5, 6], npc.duahau);
        Assert.Equal(3, npc.statusMe);
        Assert.Equal(600, npc.timeStatus);
    }

    [Fact]
    public void CrackBallScreenOpensThenShowsResults()
    {
        // Sub-command 0 opens the screen with two ball ids, 10 and 11.
        client.Feed(-127, P(m => m.writeByte(0).writeByte(2).writeShort(10).writeShort(11).writeByte(1).writeInt(60).writeShort(5)));
        var scr = CrackBallScr.gI();
        Assert.Same(scr, GameCanvas.currentScreen);
        Assert.Equal(new short[] { 10, 11 }, scr.idBalls);

        // Sub-command 1 replaces the results with its one id, 42.
        client.Feed(-127, P(m => m.writeByte(1).writeByte(1).writeShort(42)));
        Assert.Equal(new short[] { 42 }, scr.idResults);
    }

    [Fact]
    public void ImageSourceListDropsImagesWhoseVersionChanged()
    {
        // The first list gives a and b version 1; both records are saved after it, then the second
        // list raises a to 2, so only a's record is deleted and the list still holds two entries.
        client.Feed(-111, P(m => m.writeShort(2).writeUTF("a").writeByte(1).writeUTF("b").writeByte(1)));
        Rms.saveRMS("a", [1]);
        Rms.saveRMS("b", [1]);

        client.Feed(-111, P(m => m.writeShort(2).writeUTF("a").writeByte(2).writeUTF("b").writeByte(1)));

        Assert.Null(Rms.loadRMS("a"));
        Assert.NotNull(Rms.loadRMS("b"));
        Assert.Equal(2, ImageSource.vSource.size());
    }

    [Fact]
    public void AdsKeepTheirIdsAndShowNothing()
    {
        // The ad ids are stored as sent; the test checks nothing beyond them.
        client.Feed(121, P(m => m.writeUTF("pub").writeUTF("unit")));

        Assert.Equal("pub", RALDARO.ClientNew.Infrastructure.GodotAdapters.mSystem.publicID);
        Assert.Equal("unit", RALDARO.ClientNew.Infrastructure.GodotAdapters.mSystem.strAdmob);
    }

    /// <summary>A game-server peer the client is connected to, as after the cluster JSON.</summary>
    internal static Peer Connected()
    {
        // The client connects to the loopback port and Accept takes that connection on the server
        // side; callers dispose the Peer with using.
        var peer = new Peer();
        (GameMidlet.IP, GameMidlet.PORT) = ("127.0.0.1", peer.Server.Port);
        GameCanvas.connect();
        peer.Server.Accept();
        return peer;
    }

    /// <summary>
    /// Disposing disconnects the client first, so its disconnect reset runs now and not in a
    /// later test.
    /// </summary>
    internal sealed class Peer : IDisposable
    {
        public readonly LoopbackServer Server = new();
        public (sbyte cmd, byte[] payload) ReadFrame() => Server.ReadFrame();
        public void Send(byte[] bytes) => Server.Send(bytes);

        public void Dispose()
        {
            ElleVia.Extensions.DIExtensions.GetModelI<RaldaroClientTransport>().Disconnect();
            Server.Dispose();
        }
    }

    /// <summary>Handles received frames, as _Process does, until the condition holds (5 s at most).</summary>
    private static bool Handled(Func<bool> condition) =>
        SpinWait.SpinUntil(() => { CmdModel.Update(); return condition(); }, 5000);

    private static string Utf(byte[] payload, ref int at)
    {
        // A big-endian two-byte length, then that many UTF-8 bytes: guest7 is 0x00 0x06 and six
        // bytes, so at moves by 8.
        int len = payload[at] << 8 | payload[at + 1];
        string s = System.Text.Encoding.UTF8.GetString(payload, at + 2, len);
        at += 2 + len;
        return s;
    }

    [Fact]
    public void ReconnectSendsLoginForTheGivenUser()
    {
        // The Peer is made directly, not through Connected, because command -101 itself makes the
        // client connect; Accept follows the feed.
        using var server = new Peer();
        (GameMidlet.IP, GameMidlet.PORT) = ("127.0.0.1", server.Server.Port);
        ServerListScreen.ipSelect = 0;
        // The old password is set so the test can see the reconnect clear it.
        GameCanvas.loginScr.tfPass.setText("old");

        client.Feed(-101, P(m => m.writeUTF("guest7")));
        server.Server.Accept();

        // The client first echoes -101, then sends a login request holding guest7 and an empty
        // string.
        Assert.Equal(-101, server.ReadFrame().cmd);
        var (cmd, payload) = server.ReadFrame();
        int at = 0;
        Assert.Equal(Service.CMD_REQUEST, cmd);
        Assert.Equal("guest7", Utf(payload, ref at));
        Assert.Equal("", Utf(payload, ref at));
        Assert.Equal("guest7", Rms.loadRMSString("userAo0"));
        Assert.True(GameCanvas.loginScr.isLogin2);
        Assert.Equal("", GameCanvas.loginScr.tfPass.text);
    }

    [Fact]
    public void ChecksAndServerDataAreAnswered()
    {
        using var server = Connected();
        // Each check with an empty payload is answered with a frame of the same command, in feed
        // order.
        client.Feed(-121, []);
        client.Feed(-120, []);
        Assert.Equal(-121, server.ReadFrame().cmd);
        Assert.Equal(-120, server.ReadFrame().cmd);

        // Sub-command 0 stores three bytes under id 77; each lookup is answered starting with int
        // 1, known id 77 with its length 3 and bytes, unknown 78 with id -1 (all bits set) and
        // length 0.
        client.Feed(-110, P(m => m.writeByte(0).writeInt(77).writeShort(3).write(new byte[] { 1, 2, 3 })));
        client.Feed(-110, P(m => m.writeByte(1).writeInt(77)));
        client.Feed(-110, P(m => m.writeByte(1).writeInt(78)));

        var known = server.ReadFrame();
        Assert.Equal(-110, known.cmd);
        Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 77, 0, 0, 0, 3, 1, 2, 3 }, known.payload);
        Assert.Equal(new byte[] { 0, 0, 0, 1, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0 }, server.ReadFrame().payload);
    }

    [Fact]
    public void ResourceDownloadRunsFromVersionCheckToReload()
    {
        using var server = Connected();
        // Clearing these makes every wait condition start false, and the cleared version makes
        // version 5 new.
        Rms.DeleteStorage("ResVersion");
        (ServerListScreen.isGetData, ServerListScreen.nBig) = (false, 0);
        GameCanvas.currentScreen = null;
        // Frames go through the socket, so they are handled only inside Handled.
        void Send(Action<CmdModel> write) => server.Send(ClientHarness.Frame(-74, P(write)));
        // Each step's reply is -74 with the action as a four-byte big-endian int.
        void Next(sbyte action)
        {
            var (cmd, payload) = server.ReadFrame();
            Assert.Equal(-74, cmd);
            Assert.Equal(new byte[] { 0, 0, 0, (byte)action }, payload);
        }

        // Version 5 is answered with action 1; a count of 2 with action 2; the two files follow;
        // the end message with version 5 saves ResVersion and is answered with action 3.
        Send(m => m.writeByte(0).writeInt(5));
        Assert.True(Handled(() => ServerListScreen.isGetData));
        Next(1);
        Send(m => m.writeByte(1).writeShort(2));
        Assert.True(Handled(() => ServerListScreen.nBig == 2));
        Next(2);
        // Each file is a path, a length of 1 and one byte.
        Send(m => m.writeByte(2).writeUTF("/mainImage/new.png").writeInt(1).write(new byte[] { 7 }));
        // A path leading out of the cache folder is not written there; the record is still kept.
        Send(m => m.writeByte(2).writeUTF("/a/../../escape.txt").writeInt(1).write(new byte[] { 8 }));
        Send(m => m.writeByte(3).writeInt(5));
        Assert.True(Handled(() => Rms.loadRMSString("ResVersion") == "5"));
        Next(3);

        // Both of the two announced files arrived, so the percentage reaches 100.
        Assert.Equal(100, ServerListScreen.percent);
        string cache = Godot.ProjectSettings.GlobalizePath("user://resources_cache");
        Assert.True(File.Exists(Path.Combine(cache, "mainImage", "new.png")));
        Assert.False(File.Exists(Path.Combine(cache, "..", "escape.txt")));
        // The escaping file's bytes are still saved in Rms, under x, the zoom level and its file
        // name.
        Assert.Equal(new byte[] { 8 }, Rms.loadRMS("x" + mGraphics.zoomLevel + "escape.txt"));
        Assert.Equal("5", Rms.loadRMSString("ResVersion"));
        Assert.False(string.IsNullOrEmpty(RALDARO.ClientNew.Localization.mResources.playNew));
        Assert.Same(GameCanvas.serverScreen, GameCanvas.currentScreen);

        // The same version again goes straight to the server list without a download.
        GameCanvas.currentScreen = null;
        Send(m => m.writeByte(0).writeInt(5));
        Assert.True(Handled(() => GameCanvas.currentScreen == GameCanvas.serverScreen));
    }

    [Fact]
    public void WithoutServerResourcesLoginFollows()
    {
        // The flag is restored in finally since it is static; with it off and an acc record saved,
        // an empty -74 leads to the login screen.
        ServerConfig.AutoDownloadResource = false;
        try
        {
            Rms.saveRMSString("acc", "a");
            client.Feed(-74, []);
        }
        finally { ServerConfig.AutoDownloadResource = true; }

        Assert.Same(GameCanvas.loginScr, GameCanvas.currentScreen);
        Assert.True(LoginScr.isContinueToLogin);
    }

    [Fact]
    public void CharacterCreationOpensCreateScreen()
    {
        // The flag is on only for this feed and reset afterwards.
        GameScr.isLoadAllData = true;
        try { client.Feed(2, []); }
        finally { GameScr.isLoadAllData = false; }

        Assert.Same(CreateCharScr.gI(), GameCanvas.currentScreen);
        Assert.True(CreateCharScr.isCreateChar);
    }

    [Fact]
    public void DungeonInfoFollowsLifePointsTimeAndEnd()
    {
        // Sub-command 0 sets up the info with max life 3; 4 sets lives 2 and 1, 1 the points 10
        // and 20, and 5 the time limit 90, all on the object read once.
        client.Feed(20, P(m => m.writeByte(0).writeByte(0).writeShort(21).writeUTF("a").writeUTF("b").writeInt(0).writeShort(0).writeByte(3)));
        var info = GameScr.phuban_Info;
        client.Feed(20, P(m => m.writeByte(0).writeByte(4).writeByte(2).writeByte(1)));
        client.Feed(20, P(m => m.writeByte(0).writeByte(1).writeInt(10).writeInt(20)));
        client.Feed(20, P(m => m.writeByte(0).writeByte(5).writeShort(90)));
        Assert.Equal((3, 2, 1, 10, 20, 90), (info.maxLife, info.life1, info.life2, info.point1, info.point2, info.timeLimit));

        int effects = EffecMn.vEff.size();
        // Ending the dungeon clears the info and adds one effect.
        client.Feed(20, P(m => m.writeByte(0).writeByte(2).writeByte(1)));
        Assert.Null(GameScr.phuban_Info);
        Assert.Equal(effects + 1, EffecMn.vEff.size());
    }

    [Fact]
    public void ServerExtrasSetHatTitleWaterAndMessage()
    {
        // Hat 12; water id 9, which also fills imgNew at 9; and a message appended last to
        // messageServer.
        client.Feed(24, P(m => m.writeByte(0).writeShort(12)));
        client.Feed(24, P(m => m.writeByte(3).writeShort(9)));
        client.Feed(24, P(m => m.writeByte(4).writeUTF("maintenance")));

        Assert.Equal(12, Char.myCharz().idHat);
        Assert.Equal(9, BackgroudEffect.id_water1);
        Assert.NotNull(SmallImage.imgNew[9]);
        Assert.Equal("maintenance", GameCanvas.messageServer.elementAt(GameCanvas.messageServer.size() - 1));
    }

    [Fact]
    public void FusionGoesToMeOrTheCharInMap()
    {
        // Char 555 is added and removed in finally; the first frame names my own id, the second
        // 555 with four shorts.
        var other = new Char { charID = 555 };
        GameScr.vCharInMap.addElement(other);
        try
        {
            client.Feed(125, P(m => m.writeByte(1).writeInt(Char.myCharz().charID)));
            client.Feed(125, P(m => m.writeByte(1).writeInt(555).writeShort(1).writeShort(2).writeShort(3).writeShort(4)));
        }
        finally { GameScr.vCharInMap.removeElement(other); }

        Assert.True(Char.myCharz().isNhapThe);
        Assert.True(other.isNhapThe);
    }

    [Fact]
    public void BagListAndQuantityKeepPotionCount()
    {
        // FeedItems is given template 300, 6 and potion, so the bag list can name item 300.
        client.FeedItems(300, (6, "potion"));
        // A bag of two: slot 0 empty (-1), slot 1 item 300 with quantity 10, counted into
        // hpPotion.
        client.Feed(-36, P(m => m.writeByte(0).writeShort(2).writeShort(-1)
            .writeShort(300).writeInt(10).writeUTF("i").writeUTF("c").writeByte(0)));
        Assert.Null(Char.myCharz().arrItemBag[0]);
        Assert.Equal(10, GameScr.hpPotion);

        // Sub-command 2 sets slot 1 to 7, lowering hpPotion to 7; a quantity of 0 empties the
        // slot.
        client.Feed(-36, P(m => m.writeByte(2).writeByte(1).writeInt(7)));
        Assert.Equal(7, GameScr.hpPotion);
        client.Feed(-36, P(m => m.writeByte(2).writeByte(1).writeInt(0)));
        Assert.Null(Char.myCharz().arrItemBag[1]);
    }

    [Fact]
    public void ShortFrameIsLoggedAndNextFrameHandled()
    {
        // Command 122 with one byte is too short for its short and 99 has three stray bytes; the
        // valid 122 that follows still sets 7, so handling goes on.
        LoginScr.timeLogin = 0;
        client.Feed(122, [1]);
        client.Feed(99, [1, 2, 3]);
        client.Feed(122, P(m => m.writeShort(7)));

        Assert.Equal(7, LoginScr.timeLogin);
    }
}
