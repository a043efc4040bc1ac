/*
 * Feeds server messages for worn and boxed items, trade, shop, purchase and sale results, timed
 * items, captcha and the server screen through the shared harness, then checks the static client
 * state that the handlers leave. The constructor runs before every test: it attaches a panel,
 * loads three item templates from id 300 (Armor, Pants, Bean at 300, 301, 302), and sets parts 41
 * and 42 on the first two. Stored writes the item layout that the box and worn-item payloads
 * share. Tests that open the panel close it again so the next one starts from a hidden panel.
 */
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

[Collection("Client")]
public class ItemTests
{
    private readonly ClientHarness client;

    public ItemTests(ClientHarness harness)
    {
        // xUnit builds a new instance for each test, so this setup repeats every time.
        client = harness.WithPanel();
        client.FeedItems(300, (0, "Armor"), (1, "Pants"), (12, "Bean"));
        // No frame carries a template's part.
        (ItemTemplates.get(300).part, ItemTemplates.get(301).part) = (41, 42);
    }

    /// <summary>A worn or boxed item: template, quantity, info, content, then its options.</summary>
    private static CmdModel Stored(CmdModel m, short template, int quantity, params (byte id, int param)[] options)
    {
        // The option count is a single byte, so at most 255 options fit. Each option is an id byte
        // followed by an int param.
        m.writeShort(template).writeInt(quantity).writeUTF("info").writeUTF("content").writeByte(options.Length);
        foreach (var (id, param) in options)
            m.writeByte(id).writeInt(param);
        return m;
    }

    [Fact]
    public void BoxItemsListedThenBoxOpenedAndASlotEmptied()
    {
        client.Feed(-35, ClientHarness.Payload(m =>
        {
            // Sub-command 0 with 3 slots: Bean x5 with two options, an empty slot, then Armor.
            m.writeByte(0).writeShort(3);
            Stored(m, 302, 5, (6, 100), (7, 20));
            // A template of -1 marks an empty slot, which is read back as null.
            m.writeShort(-1);
            Stored(m, 300, 1);
        }));
        var box = Char.myCharz().arrItemBox;
        Assert.Equal(3, box.Length);
        Assert.Null(box[1]);
        Assert.Equal(("Bean", 5, 2), (box[0].template.name, box[0].quantity, GameCanvas.panel.hasUse));
        // The options keep their sent order: the second is id 7 with param 20.
        Assert.Equal((7, 20), ((int)box[0].itemOption[1].optionId, box[0].itemOption[1].param[0]));

        // Sub-command 1 with a clan byte of 1 opens the box as the clan box. The list length 3
        // matches the box size.
        client.Feed(-35, ClientHarness.Payload(m => m.writeByte(1).writeByte(1)));
        Assert.Equal((Panel.TYPE_BOX, true, true, 3), (GameCanvas.panel.type, GameCanvas.panel.isBoxClan, GameCanvas.panel.isShow, GameCanvas.panel.currentListLength));
        // Without the clan byte the personal box opens.
        client.Feed(-35, ClientHarness.Payload(m => m.writeByte(1)));
        Assert.False(GameCanvas.panel.isBoxClan);
        GameCanvas.panel.isShow = false;

        // Sub-command 2 for slot 0 with an int of 0 leaves slot 0 null.
        client.Feed(-35, ClientHarness.Payload(m => m.writeByte(2).writeByte(0).writeInt(0)));
        Assert.Null(Char.myCharz().arrItemBox[0]);
    }

    [Fact]
    public void WornItemsDressTheCharacterOverItsDefaultParts()
    {
        var me = Char.myCharz();
        // Gender 0 selects charId[0] as the default parts 10, 11, 12. The result traced: head 7
        // from the payload, body 41 from Armor's part, and leg 12 kept from the defaults.
        me.cgender = 0;
        GameScr.info1.charId[0] = [10, 11, 12];
        client.Feed(-37, ClientHarness.Payload(m =>
        {
            m.writeByte(0).writeShort(7).writeByte(3);
            Stored(m, 300, 1, (47, 300));
            // Slot 1 is empty, so no part comes from it.
            m.writeShort(-1);
            Stored(m, 302, 1);
        }));
        Assert.Equal((7, 41, 12), ((int)me.head, (int)me.body, (int)me.leg));
        Assert.Equal(300, me.arrItemBody[0].itemOption[0].param[0]);
        Assert.Null(me.arrItemBody[1]);
    }

    [Fact]
    public void TradeOpensWithAPlayerOnTheMapAndTakesTheirOffer()
    {
        // Only the partner is in the map, so looking up id 900 finds it and id 901 finds no one.
        GameScr.vCharInMap.removeAllElements();
        var other = new Char { charID = 900, cName = "Yamcha" };
        GameScr.vCharInMap.addElement(other);
        GameCanvas.panel2 = null;
        Char.myCharz().arrItemBody = [new Item { template = ItemTemplates.get(300), itemOption = [new ItemOption(47, [100])] }];

        // Sub-command 0 only records who the trade is with.
        client.Feed(-86, ClientHarness.Payload(m => m.writeByte(0).writeInt(900)));
        Assert.Equal(900, GameScr.gI().giaoDichCharId);

        using (var server = AuthTests.Connected())
        {
            client.Feed(-86, ClientHarness.Payload(m => m.writeByte(1).writeInt(900)));
            // The other player's menu is asked for on the trade's own command.
            var (cmd, payload) = server.ReadFrame();
            Assert.Equal(-86, cmd);
            // The payload is 900 as a big-endian int: 0x00000384.
            Assert.Equal(new byte[] { 0, 0, 3, 0x84 }, payload);
        }
        Assert.Equal((Panel.TYPE_GIAODICH, other, true), (GameCanvas.panel.type, GameCanvas.panel.charMenu, GameCanvas.panel.isShow));

        // The tab is set before the offer arrives, and the list length is then expected to equal
        // the offer's 2 items.
        GameCanvas.panel.currentTabIndex = 2;
        // Sub-command 6: money 5000, then Armor with option 47 = 250 and Bean x3 with no options.
        client.Feed(-86, ClientHarness.Payload(m => m.writeByte(6).writeInt(5000).writeShort(2)
            .writeShort(300).writeInt(1).writeByte(1).writeByte(47).writeInt(250)
            .writeShort(302).writeInt(3).writeByte(0)));
        Assert.True(GameCanvas.panel.isFriendLock);
        Assert.Equal((5000, 2, 2), (GameCanvas.panel.friendMoneyGD, GameCanvas.panel.vFriendGD.size(), GameCanvas.panel.currentListLength));
        // 250 against my worn armor's 100 gives compare 1, while in the shop test 200 against 300
        // gives -1.
        Assert.Equal(1, ((Item)GameCanvas.panel.vFriendGD.elementAt(0)).compare);

        GameCanvas.panel.vMyGD.addElement(new Item { indexUI = 4 });
        GameCanvas.panel.vMyGD.addElement(new Item { indexUI = 4 });
        // Both entries have indexUI 4, but removing index 4 leaves one, so only one match is taken
        // out.
        client.Feed(-86, ClientHarness.Payload(m => m.writeByte(2).writeByte(4)));
        Assert.Equal(1, GameCanvas.panel.vMyGD.size());

        // Sub-command 7 closes the trade panel.
        client.Feed(-86, ClientHarness.Payload(m => m.writeByte(7)));
        Assert.False(GameCanvas.panel.isShow);

        // A player who left the map: nothing opens.
        client.Feed(-86, ClientHarness.Payload(m => m.writeByte(1).writeInt(901)));
        Assert.False(GameCanvas.panel.isShow);
    }

    [Fact]
    public void ThreeHourFlagAndCaptchaMobState()
    {
        // Byte 1 sets the three-hour flag and byte 2 clears it.
        client.Feed(-89, ClientHarness.Payload(m => m.writeByte(1)));
        Assert.True(GameCanvas.open3Hour);
        client.Feed(-89, ClientHarness.Payload(m => m.writeByte(2)));
        Assert.False(GameCanvas.open3Hour);

        var scr = GameScr.gI();
        scr.cmdFocus = new Command("Focus", 1, null);
        // Captcha sub-command 0: a short length of 3, three bytes, then the string "abcd". The key
        // length follows the string, the input starts as five dashes, and the right command is
        // cleared.
        client.Feed(-85, ClientHarness.Payload(m => m.writeByte(0).writeShort(3).write(new byte[] { 1, 2, 3 }).writeUTF("abcd")));
        Assert.Equal(("abcd", 4, "-----"), (scr.strCapcha, scr.keyCapcha.Length, scr.keyInput));
        Assert.NotNull(scr.mobCapcha);
        Assert.Null(scr.right);

        client.Feed(-85, ClientHarness.Payload(m => m.writeByte(1)));
        client.Feed(-85, ClientHarness.Payload(m => m.writeByte(2)));
        // After sub-commands 1 and 2 the mob attacks and explodes, and the saved focus command is
        // back on the right.
        Assert.True(MobCapcha.isAttack && MobCapcha.explode);
        Assert.Same(scr.cmdFocus, scr.right);
    }

    [Fact]
    public void ShopOpenedFromItsItemList()
    {
        // My worn armor with 47 = 300 is what the shop item's 200 is compared against.
        Char.myCharz().arrItemBody = [new Item { template = ItemTemplates.get(300), itemOption = [new ItemOption(47, [300])] }];
        // The tab name "Armor\nshop" is split on the newline into two lines. The second item slot
        // is -1 and is read back as null.
        client.Feed(-44, ClientHarness.Payload(m => m.writeByte(0).writeByte(1).writeUTF("Armor\nshop").writeShort(2)
            .writeShort(300).writeInt(1000).writeInt(5).writeByte(1).writeByte(47).writeInt(200).writeByte(1).writeByte(1)
            .writeShort(10).writeShort(41).writeShort(12).writeShort(-1)
            .writeShort(-1)));
        var armor = Char.myCharz().arrItemShop[0][0];
        Assert.Equal(("Armor", 1000, 5, true, -1), (armor.template.name, armor.buyCoin, armor.buyGold, armor.newItem, armor.compare));
        // The body part 41 sent with the item becomes bodyTemp.
        Assert.Equal(41, armor.bodyTemp);
        Assert.Null(Char.myCharz().arrItemShop[0][1]);
        Assert.Equal(["Armor", "shop"], GameCanvas.panel.tabName[Panel.TYPE_SHOP][0]);
        Assert.Equal((Panel.TYPE_SHOP, 0, true), (GameCanvas.panel.type, (int)GameCanvas.panel.shopType, GameCanvas.panel.isShow));
        GameCanvas.panel.isShow = false;
    }

    [Fact]
    public void BuyAndSellResultsAndTimedItems()
    {
        // The -43 result fills the panel's request fields in the order they were written.
        client.Feed(-43, ClientHarness.Payload(m => m.writeByte(1).writeByte(3).writeByte(10).writeUTF("Bring 10 tails")));
        Assert.Equal((1, 3, 10, "Bring 10 tails"), ((int)GameCanvas.panel.requestResult, (int)GameCanvas.panel.requestMonNeed, (int)GameCanvas.panel.requestMonCountNeed, GameCanvas.panel.requestText));
        client.Feed(7, ClientHarness.Payload(m => m.writeByte(0).writeShort(4).writeUTF("Sell 4 beans?")));
        Assert.Equal((0, 4, "Sell 4 beans?"), ((int)GameCanvas.panel.saleInfo, (int)GameCanvas.panel.saleQuantity, GameCanvas.panel.saleContent));

        Char.vItemTime.removeAllElements();
        client.Feed(-106, ClientHarness.Payload(m => m.writeShort(15).writeShort(600)));
        // The same id 15 sent twice updates the one entry to 1800 seconds rather than adding a
        // second.
        client.Feed(-106, ClientHarness.Payload(m => m.writeShort(15).writeShort(1800)));
        Assert.Equal(1, Char.vItemTime.size());
        Assert.Equal(1800, ItemTime.getItemById(15).seconds);
    }

    [Fact]
    public void ServerScreenComesBack()
    {
        GameCanvas.currentScreen = null;
        // An empty -88 payload puts the server screen back as current.
        client.Feed(-88, []);
        Assert.Same(GameCanvas.serverScreen, GameCanvas.currentScreen);
    }
}
