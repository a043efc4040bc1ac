/*
 * Feeds frames whose inner bytes are written raw and checks only the effects around them: the
 * client's reply to the data arrays, and what monster data does to a template and a live mob.
 */
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

/// <summary>
/// Data whose layout nothing in the project gives (the -87 arrays, cmd 11's monster data, the
/// charms and events/nature JSON values): what their commands do around it still runs.
/// </summary>
[Collection("Client")]
public class DataTests(ClientHarness client)
{
    [Fact]
    public void DataArraysWithAllVersionsMatchingTellTheServerTheClientIsReady()
    {
        // A connected loopback server, so the client's reply can be read.
        using var server = AuthTests.Connected();
        GameScr.isLoadAllData = false;
        (GameScr.vsData, GameScr.vsMap, GameScr.vcMap, GameScr.vsSkill, GameScr.vcSkill, GameScr.vsItem, GameScr.vcItem) = (4, 1, 1, 2, 2, 3, 3);

        // A byte 4, then five one-byte arrays, each preceded by an int length.
        client.Feed(-87, ClientHarness.Payload(m =>
        {
            m.writeByte(4);
            for (int i = 0; i < 5; i++)
                m.writeInt(1).write(new byte[] { (byte)i });
        }));

        var (cmd, payload) = server.ReadFrame();
        Assert.Equal(Service.CMD_REQUEST, cmd);
        Assert.Empty(payload);
    }

    [Fact]
    public void MonsterDataKeepsItsTypeAndBossFramesForTheLiveMob()
    {
        try
        {
            // Two mob templates, so that template id 1 exists for cmd 11 to fill.
            client.FeedMapCatalog([], [], "", "");
            var mob = new Mob { templateId = 1, frameCache = [] };
            GameScr.vMob.removeAllElements();
            GameScr.vMob.addElement(mob);

            client.Feed(11, ClientHarness.Payload(m => m.writeByte(1).writeByte(0).writeInt(2).write(new byte[] { 5, 6 }).writeInt(0)
                .writeByte(1).writeByte(1).writeByte(2).writeByte(3).writeByte(4)));

            Assert.Equal(1, Mob.arrMobTemplate[1].data.typeData);
            Assert.Equal([3, 4], ((int[][])CmdModel.frameHT_NEWBOSS.get("1"))[0]);
            // The live mob of that template is expected to lose its frame cache.
            Assert.Null(mob.frameCache);
        }
        finally
        {
            // Runs even when an assertion fails, so later tests do not meet this mob.
            GameScr.vMob.removeAllElements();
        }
    }
}
