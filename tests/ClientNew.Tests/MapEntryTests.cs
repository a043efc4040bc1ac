using Godot;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Network.Core;
using RALDARO.ClientNew.Network.Handlers;

namespace ClientNew.Tests;

/// <summary>
/// Entering a map: ClientPacketHelper.LoadInfoMap, the one way into the map screen. No command
/// routes to it in the tree, so its frame is parsed by the client and handed to it here.
/// </summary>
[Collection("Client")]
public class MapEntryTests(ClientHarness client)
{
    [Fact]
    public void MapInfoOpensTheMapScreenAroundMeWithMyHudAndRightDragMovesTheView()
    {
        GameCanvas.panel ??= new Panel();
        GameScr.nClasss = [new NClass()];
        client.Feed(-30, ClientHarness.Payload(m => m.writeByte(0).writeInt(5).writeByte(0).writeShort(0).writeShort(1)
            .writeUTF("Hero").writeShort(0).writeShort(0).writeLong(150).writeShort(0).writeShort(0).writeShort(0).writeByte(0)
            .writeLong(100).writeInt(1).writeInt(2).writeByte(0).writeShort(0).writeShort(0).writeShort(0)
            .writeShort(0).writeShort(0).writeShort(0).writeByte(0).writeInt(0).writeByte(0)));
        client.Feed(-42, ClientHarness.Payload(m => m.writeLong(100).writeLong(50).writeLong(7)
            .writeLong(1200).writeLong(800).writeLong(900).writeLong(600).writeByte(5).writeByte(1).writeByte(1).writeByte(1)
            .writeLong(70).writeLong(30).writeByte(2).writeLong(1).writeShort(10).writeLong(4).writeByte(3)));
        // A map of 100 x 30 tiles of 24 px; I stand at (700, 200).
        var saved = (TileMap.size, TileMap.tmw, TileMap.tmh, GameCanvas.currentScreen);
        (TileMap.size, TileMap.tmw, TileMap.tmh) = (24, 100, 30);
        GameMidlet.gameCanvas.pointerPressed(5, 5);
        try
        {
            client.Feeder.Receive(ClientHarness.Frame(0, ClientHarness.Payload(m => m.writeShort(700).writeShort(200)
                .writeShort(0).writeShort(0).writeShort(0).writeShort(0).writeShort(0).writeShort(0).writeShort(0)
                .writeByte(0).writeByte(0))));
            Assert.True(CmdModel.cmdChannel.Reader.TryRead(out var item));
            using (item.packet)
                ClientPacketHelper.LoadInfoMap(item.packet);

            Assert.Same(GameScr.gI(), GameCanvas.currentScreen);
            Assert.False(GameCanvas.isPointerDown);
            // Centred on me, then held inside the map: y stops at its top.
            Assert.Equal((700 - GameCanvas.w / 2, 0), (GameScr.cmx, GameScr.cmy));
            client.Step();
            var texts = client.Node.DrawCalls.Where(c => c.Method == "DrawString").Select(c => (string)c.Args[2]!).ToHashSet();
            Assert.Superset(new HashSet<string> { "Hero", "900/1.2K", "600/800", "Lv.2 (16.6%)" }, texts);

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
}
