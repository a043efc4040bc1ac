using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

[Collection("Client")]
public class ConnectionTests(ClientHarness client)
{
    private LoopbackServer Connect()
    {
        var server = new LoopbackServer();
        GameMidlet.IP = "127.0.0.1";
        GameMidlet.PORT = server.Port;
        GameCanvas.connect();
        server.Accept();
        Assert.True(client.StepUntil(() => CmdModel.isConnectOK));
        return server;
    }

    [Fact]
    public void ServerFramesAreRoutedWholeAndRequestsArriveFramed()
    {
        using var server = Connect();

        // cmd -121 reaches its handler, whose reply goes back on -121.
        Service.curCheckMap = 0;
        server.Send(ClientHarness.Frame(-121, []));
        Assert.True(client.StepUntil(() => Service.curCheckMap > 0));
        Assert.Equal(-121, server.ReadFrame().cmd);

        // A frame split across two receives is handled once it is whole.
        byte[] frame = ClientHarness.Frame(-120, [1, 2, 3]);
        Service.curCheckController = 0;
        server.Send(frame[..3]);
        Thread.Sleep(100);
        client.Step();
        Assert.Equal(0, Service.curCheckController);
        server.Send(frame[3..]);
        Assert.True(client.StepUntil(() => Service.curCheckController > 0));
        Assert.Equal(-120, server.ReadFrame().cmd);

        // A request of the client's own: login on Service's request number.
        Service.gI().login("user", "pass", "1.0", 0);
        var (cmd, payload) = server.ReadFrame();
        Assert.Equal(Service.CMD_REQUEST, cmd);
        Assert.Equal(ClientHarness.Payload(m => m.writeUTF("user").writeUTF("pass").writeUTF("1.0").writeInt(0)), payload);
    }

    [Fact]
    public void ALengthPastTheLimitDisconnects()
    {
        using var server = Connect();
        // Length 10,000,001: one past what the parser accepts.
        server.Send([5, 0x00, 0x98, 0x96, 0x81]);
        Assert.True(client.StepUntil(() => CmdModel.isDisconnected));
        Assert.False(CmdModel.isConnectOK);
    }
}
