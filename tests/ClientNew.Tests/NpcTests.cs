/*
 * Tests for the client's handling of NPC dialog, menu, task, task-order, top-list and trade-wait
 * packets, each fed through ClientHarness and checked against the static game state. The
 * constructor installs an NPC catalog and empties the map's NPC list. Focused then places one NPC
 * and makes it the player's focus, because the dialog and menu handlers act on whichever NPC is
 * focused.
 */
using RALDARO.ClientNew.Engine;

namespace ClientNew.Tests;

/// <summary>
/// Tests in the Client collection share one harness and the engine's static state, so xUnit runs
/// them one after another and never in parallel.
/// </summary>
[Collection("Client")]
public class NpcTests
{
    private readonly ClientHarness client;

    public NpcTests(ClientHarness harness)
    {
        // Template 5 gets two menu entries and template 9 gets none; the other eight slots hold
        // empty names and menus so that indexes 0 to 9 all resolve.
        client = harness.WithPanel();
        var npcs = new (string name, string[][] menu)[10];
        Array.Fill(npcs, ("", []));
        npcs[5] = ("Mira", [["Shop", "1"], ["Upgrade", "2"]]);
        npcs[9] = ("Elder", []);
        client.FeedMapCatalog([], npcs);
        // Clears the NPCs left by earlier tests, so each test sees only the NPC its Focused call
        // adds.
        GameScr.vNpc.removeAllElements();
    }

    private static Npc Focused(int templateId)
    {
        // The template id is also used as the NPC id, so packets that name NPC 5 or 9 match the
        // NPC built here.
        var npc = new Npc(templateId, 0, 100, 200, templateId, 0);
        GameScr.vNpc.addElement(npc);
        Char.myCharz().npcFocus = npc;
        return npc;
    }

    /// <summary>
    /// Reads item i of the open menu; it throws if fewer items have been built.
    /// </summary>
    private static Command MenuItem(int i) => (Command)GameCanvas.menu.menuItems.elementAt(i);

    [Fact]
    public void FocusedNpcSaysItsTextWithItsMenu()
    {
        var npc = Focused(5);
        // Packet layout: NPC id, dialog text, caption count, then one string per caption.
        client.Feed(32, ClientHarness.Payload(m => m.writeShort(5).writeUTF("Need anything?").writeByte(2).writeUTF("Buy").writeUTF("Leave")));
        Assert.Same(npc, ChatPopup.currChatPopup.c);
        Assert.Equal(["Need anything?"], ChatPopup.currChatPopup.says);
        Assert.Equal(2, GameCanvas.menu.menuItems.size());
        // A menu item's p holds its index as a boxed short, so the second caption carries
        // (short)1.
        Assert.Equal(("Leave", 88819, (object)(short)1), (MenuItem(1).caption, MenuItem(1).idAction, MenuItem(1).p));
    }

    [Fact]
    public void NpcNotOnTheMapIsMadeForTheDialog()
    {
        Char.myCharz().npcFocus = null;
        Char.myCharz().cgender = 1;
        // With no NPC focused the handler builds NPC 9 from the catalog, and 44 is the avatar it
        // is expected to take from the slot set for gender 1.
        GameScr.info1.charId[1][2] = 44;
        client.Feed(32, ClientHarness.Payload(m => m.writeShort(9).writeUTF("Train harder").writeByte(1).writeUTF("OK")));
        Assert.Equal((9, 44, "Elder"), (ChatPopup.currChatPopup.c.npcId, ChatPopup.currChatPopup.c.avatar, ChatPopup.currChatPopup.c.template.name));

        // The avatar sent after the menu wins.
        client.Feed(32, ClientHarness.Payload(m => m.writeShort(9).writeUTF("Again").writeByte(0).writeInt(3001)));
        // A zero caption count followed by an int sets that int as the avatar, replacing the 44
        // from the catalog lookup.
        Assert.Equal(3001, ChatPopup.currChatPopup.c.avatar);
        Assert.Equal(0, GameCanvas.menu.menuItems.size());
    }

    [Fact]
    public void ServerMenuComesBeforeTheNpcsOwnEntries()
    {
        Focused(5);
        // The key held here must be released by the menu packet.
        GameCanvas.keyHold.Add(3);
        client.Feed(33, ClientHarness.Payload(m => m.writeUTF("Quest").writeUTF("Gift")));
        Assert.Empty(GameCanvas.keyHold);
        // The two server captions come first, then template 5's own Shop and Upgrade entries, four
        // items in all.
        Assert.Equal(4, GameCanvas.menu.menuItems.size());
        Assert.Equal(("Gift", 88822), (MenuItem(1).caption, MenuItem(1).idAction));
        Assert.Equal(("Upgrade", 88820), (MenuItem(3).caption, MenuItem(3).idAction));
        // An NPC entry carries its template's menu row itself as p, so the test checks identity
        // rather than equality.
        Assert.Same(Npc.arrNpcTemplate[5].menu[1], MenuItem(3).p);

        // Without a focused npc the menu is read and dropped.
        Char.myCharz().npcFocus = null;
        // The stale count of 4 shows that an unfocused menu packet builds nothing and leaves the
        // old menu alone.
        client.Feed(33, ClientHarness.Payload(m => m.writeUTF("Other")));
        Assert.Equal(4, GameCanvas.menu.menuItems.size());
    }

    [Fact]
    public void TaskListKeepsEmptyStepsAndMissingCounts()
    {
        var mira = Focused(5);
        // Three steps are sent for task 12, each as name, NPC template, map and info. The middle
        // step has an empty name, and the short tail after the steps holds the counts.
        client.Feed(40, ClientHarness.Payload(m => m.writeShort(12).writeByte(0).writeUTF("Find the balls").writeUTF("Seven of them").writeByte(3)
            .writeUTF("Go to Mira").writeByte(5).writeShort(21).writeUTF("She waits")
            .writeUTF("").writeByte(9).writeShort(22).writeUTF("hidden tip")
            .writeUTF("Come back").writeByte(5).writeShort(21).writeUTF("Done")
            .writeShort(5).writeShort(0).writeShort(7)));

        var task = Char.myCharz().taskMaint;
        Assert.Equal((12, 0), (task.taskId, task.index));
        // The step with the empty name becomes null in subNames and in contentInfo, even though it
        // was sent with info text.
        Assert.Equal(["Go to Mira", null, "Come back"], task.subNames);
        Assert.Equal(["She waits", null, "Done"], task.contentInfo);
        // Only two per-step counts, 0 and 7, arrive in the tail, so the third step gets -1.
        Assert.Equal(new short[] { 0, 7, -1 }, task.counts);
        Assert.Equal(new[] { 5, 9, 5 }, GameScr.tasks);
        Assert.Equal(new[] { 21, 22, 21 }, GameScr.mapTasks);
        Assert.Equal("Find the balls", ((InfoMe.Info)GameScr.info1.vInfo.elementAt(GameScr.info1.vInfo.size() - 1)).text);
        // Step 0 leads to template 5, so the focused Mira is marked.
        Assert.True(mira.isTaskEff);

        // The next step leads elsewhere: the mark moves with it.
        client.Feed(41, []);
        // Packet 41 moves to step 1, whose NPC is template 9, so Mira's mark is cleared.
        Assert.Equal((1, 0), (task.index, (int)task.count));
        Assert.False(mira.isTaskEff);

        // Without the tail no count was sent.
        client.Feed(40, ClientHarness.Payload(m => m.writeShort(13).writeByte(0).writeUTF("Rest").writeUTF("").writeByte(1)
            .writeUTF("Sleep").writeByte(5).writeShort(1).writeUTF("")));
        // This payload ends after its only step, so both the current count and the single per-step
        // count fall back to -1.
        Assert.Equal((short)-1, Char.myCharz().taskMaint.count);
        Assert.Equal(new short[] { -1 }, Char.myCharz().taskMaint.counts);
    }

    [Fact]
    public void TaskOrdersAreCountedById()
    {
        Char.myCharz().taskOrders.removeAllElements();
        // Adds one order with id 4; packet 97 then updates the order whose id matches.
        client.Feed(96, ClientHarness.Payload(m => m.writeByte(4).writeShort(2).writeShort(10).writeUTF("Hunt").writeUTF("Wolves").writeByte(0).writeByte(1)));
        client.Feed(97, ClientHarness.Payload(m => m.writeByte(4).writeShort(6)));
        client.Feed(97, ClientHarness.Payload(m => m.writeByte(8).writeShort(9)));
        var order = (TaskOrder)Char.myCharz().taskOrders.elementAt(0);
        // The update for id 8 matches no order and changes nothing, so order 4 keeps the count of
        // 6.
        Assert.Equal((4, 6), ((int)order.taskId, (int)order.count));
    }

    [Fact]
    public void TopListReplacesTheOldOneAndOpensThePanel()
    {
        // A stale entry that the next top list must remove.
        GameCanvas.panel.vTop.addElement(new TopInfo());
        // Layout: type, title, entry count; each entry holds rank, player id, four shorts, name,
        // info and info2.
        client.Feed(-96, ClientHarness.Payload(m => m.writeByte(2).writeUTF("Strongest").writeByte(2)
            .writeInt(1).writeInt(501).writeShort(1).writeShort(2).writeShort(3).writeShort(4).writeUTF("Ana").writeUTF("9000").writeUTF("North")
            .writeInt(2).writeInt(502).writeShort(1).writeShort(2).writeShort(3).writeShort(4).writeUTF("Bo").writeUTF("8999").writeUTF("South")));
        // Two entries and not three, so the old list was cleared before the new entries were
        // added.
        Assert.Equal(2, GameCanvas.panel.vTop.size());
        var second = (TopInfo)GameCanvas.panel.vTop.elementAt(1);
        Assert.Equal((2, 502, "Bo", "8999", "South"), (second.rank, second.pId, second.name, second.info, second.info2));
        Assert.Equal(("Strongest", Panel.TYPE_TOP, 2, 2, true), (GameCanvas.panel.topName, GameCanvas.panel.type, (int)GameCanvas.panel.typeTop, GameCanvas.panel.currentListLength, GameCanvas.panel.isShow));

        // An empty ranking still replaces the old one.
        client.Feed(-96, ClientHarness.Payload(m => m.writeByte(3).writeUTF("Richest").writeByte(0)));
        Assert.Equal((0, 0, "Richest"), (GameCanvas.panel.vTop.size(), GameCanvas.panel.currentListLength, GameCanvas.panel.topName));
        // Closes the panel that the top list opened, so later tests do not start with it showing.
        GameCanvas.panel.isShow = false;
    }

    [Fact]
    public void TradeOrderWaitsOnlyWhileATradeIsOpen()
    {
        InfoDlg.hide();
        // With typeTrade 0, packet 39 shows no dialog.
        GameScr.gI().typeTrade = 0;
        client.Feed(39, []);
        Assert.False(InfoDlg.isShow);
        GameScr.gI().typeTrade = 2;
        client.Feed(39, []);
        // With typeTrade set to 2, the same packet opens a waiting InfoDlg.
        Assert.True(InfoDlg.isShow && InfoDlg.isWait);
        InfoDlg.hide();
    }
}
