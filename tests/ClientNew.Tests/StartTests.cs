using ElleVia.Extensions;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

[Collection("Client")]
public class StartTests(ClientHarness client)
{
    [Fact]
    public void FedFrameReachesItsHandler()
    {
        Service.curCheckMap = 0;
        client.Feed(-121, []);
        Assert.True(Service.curCheckMap > 0);
    }
}
