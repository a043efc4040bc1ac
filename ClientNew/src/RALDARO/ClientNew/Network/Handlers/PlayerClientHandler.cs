/*
 * Decodes server command messages and applies them to the running game. Each routed method reads
 * its fields from the CmdModel packet in the exact order the sender wrote them, then updates
 * shared static state such as Char.myCharz(), Char.myPetz(), GameScr, TileMap, GameCanvas.panel
 * and the Rms store. No handler keeps instance state, so what a message does depends on what
 * earlier messages left in those globals, such as the map's character and mob lists. Many handlers
 * test packet.RemainingBytes before reading trailing fields, so shorter and longer layouts of one
 * command share one method. Route /-30 branches on a leading sub-code and passes some sub-codes to
 * private helpers.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using ElleVia.Network.Client;
using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Gameplay.Effects;
using RALDARO.ClientNew.GameplayModes;
using RALDARO.ClientNew.Infrastructure.Codec;
using RALDARO.ClientNew.Localization;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Network.Core;
using RALDARO.ClientNew.Network.Message;
using RALDARO.ClientNew.Network.Networking;
using RALDARO.ClientNew.Network.Sessions;
using Godot;
using Assets.src.d;
using Assets.src.e;
using Small = Assets.src.e.Small;
using Image = RALDARO.ClientNew.Infrastructure.GodotAdapters.Image;

namespace RALDARO.ClientNew.Network.Handlers;

/// <summary>
/// Each public method below has a Route attribute naming one command number. The class keeps no
/// fields, so all reads and writes go through static game objects and the packet passed in.
/// </summary>
[Handler("v1", "cmd")]
public class PlayerClientHandler
{
    /// <summary>
    /// Applies effect, aura and back-decoration changes to one character. The target is the local
    /// player when the id matches myCharz, otherwise a character found in the map. An unknown id
    /// drops the message before any sub-code fields are read.
    /// </summary>
    [Route("MSG", "/-128")]
    public void HandleCmd_Minus128(RaldaroClientTransport client, CmdModel packet)
    {
        var blInfo = packet.Read<sbyte>();
        var charId = packet.Read<int>();
        var ch = ((charId != Char.myCharz().charID) ? GameScr.findCharInMap(charId) : Char.myCharz());
        if (ch == null)
        {
            return;
        }
        switch (blInfo)
        {
            // Sub-code 0 builds an effect from five fields read in this order: short id, two
            // sbytes, a short and an sbyte.
            case 0:
            {
                var num = packet.Read<short>();
                var b = packet.Read<sbyte>();
                var b2 = packet.Read<sbyte>();
                var b3 = packet.Read<short>();
                var b4 = packet.Read<sbyte>();
                var effect = new Effect(num, ch, b, b2, b3, b4);
                // Ids 201 to 255 inclusive are marked with typeEff 5; for example id 210 is marked
                // and id 200 is not.
                if (num >= 201 && num <= 255)
                {
                    effect.typeEff = 5;
                }
                ch.addEffChar(effect);
                break;
            }
            // Sub-code 1 removes one effect by the short id read here, passing 0 as the first
            // argument; sub-code 2 reads nothing and passes -1 for both arguments.
            case 1:
                ch.removeEffChar(0, packet.Read<short>());
                break;
            case 2:
                ch.removeEffChar(-1, -1);
                break;
            // Sub-codes 10 to 13 keep ch.auras free of repeats: 10 skips an id already present, 11
            // removes one id, 12 clears the list, and 13 replaces the whole list.
            case 10:
            {
                var num2 = packet.Read<short>();
                if (!ch.auras.Contains(num2))
                {
                    ch.auras.Add(num2);
                }
                break;
            }
            case 11:
                ch.auras.Remove(packet.Read<short>());
                break;
            case 12:
                ch.auras.Clear();
                break;
            case 13:
            {
                // The list is cleared before the loop, so a count of 0 leaves no auras, and an id
                // sent twice is stored once.
                var cnt13 = packet.Read<short>();
                ch.auras.Clear();
                for (int i13 = 0; i13 < cnt13; i13++)
                {
                    var id13 = packet.Read<short>();
                    if (!ch.auras.Contains(id13))
                    {
                        ch.auras.Add(id13);
                    }
                }
                break;
            }

            // Sub-code 14 rebuilds the back decorations. Each entry is a short id and an sbyte
            // z-index; negative ids are read but dropped, and the first non-negative id becomes
            // backBag.
            case 14:
            {
                var bag = packet.Read<short>();
                var backCount = packet.Read<sbyte>();
                ch.clanBag = bag;
                ch.backDecos.Clear();
                short backBag = -1;
                for (int i = 0; i < backCount; i++)
                {
                    var backId = packet.Read<short>();
                    var z = packet.Read<sbyte>();
                    if (backId >= 0)
                    {
                        ch.backDecos.Add(new Char.BackDeco { id = backId, zIndex = z });
                        if (backBag < 0)
                        {
                            backBag = backId;
                        }
                    }
                }
                ch.backBag = backBag;
                // The visible bag prefers the back decoration over the clan bag: backBag 12 with
                // clan bag 5 gives bag 12, and no valid decoration gives bag 5.
                ch.bag = backBag >= 0 ? backBag : bag;
                if (ch.backDecos.Count > 1)
                {
                    // Sorting by zIndex ascending puts decorations in drawing order, and a single
                    // entry needs no sort. backBag was chosen before the sort, so it stays the
                    // first valid id in packet order, not the one with the lowest zIndex.
                    ch.backDecos.Sort((a, b) => a.zIndex.CompareTo(b.zIndex));
                }
                break;
            }
        }
    }

    /// <summary>
    /// Stores the local player's rank from a single int.
    /// </summary>
    [Route("MSG", "/-119")]
    public void HandleCmd_Minus119(RaldaroClientTransport client, CmdModel packet)
    {
        Char.myCharz().rank = packet.Read<int>();
    }

    /// <summary>
    /// Updates the companion's base stats and, optionally, its per-point gains. When myPetz is null
    /// nothing is read and the message has no effect.
    /// </summary>
    [Route("MSG", "/-109")]
    public void HandleCmd_Minus109(RaldaroClientTransport client, CmdModel packet)
    {
        if (Char.myPetz() == null)
        {
            return;
        }
        // Four longs and an int take 36 bytes; the int layout (four ints and a byte, 33 with the
        // per-point block) never does.
        var isLong = packet.RemainingBytes >= 36;
        // All four base stats use the width chosen once above; an int value widens to long
        // unchanged.
        Char.myPetz().cHPGoc = isLong ? packet.Read<long>() : packet.Read<int>();
        Char.myPetz().cMPGoc = isLong ? packet.Read<long>() : packet.Read<int>();
        Char.myPetz().cDamGoc = isLong ? packet.Read<long>() : packet.Read<int>();
        Char.myPetz().cDefGoc = isLong ? packet.Read<long>() : packet.Read<int>();
        // The critical base is an int when at least four bytes remain, otherwise a single sbyte.
        Char.myPetz().cCriticalGoc = ((packet.RemainingBytes >= 4) ? packet.Read<int>() : packet.Read<sbyte>());
        // Per-point gains are read only when sixteen bytes remain. Each of the four ints is
        // clamped into 1..32767 before the cast to short, so 0 becomes 1 and 40000 becomes 32767.
        if (packet.RemainingBytes >= 16)
        {
            Char.myPetz().hpPerPoint = (short)Math.Clamp(packet.Read<int>(), 1, short.MaxValue);
            Char.myPetz().mpPerPoint = (short)Math.Clamp(packet.Read<int>(), 1, short.MaxValue);
            Char.myPetz().damPerPoint = (short)Math.Clamp(packet.Read<int>(), 1, short.MaxValue);
            Char.myPetz().defPerPoint = (short)Math.Clamp(packet.Read<int>(), 1, short.MaxValue);
        }
    }

    /// <summary>
    /// Handles whether a companion exists and its full stat sheet. petType 0 removes the companion
    /// and clears the party, 1 only marks that one exists, any value other than 2 just hides the
    /// info dialog, and 2 carries the full data that follows.
    /// </summary>
    [Route("MSG", "/-107")]
    public void HandleCmd_Minus107(RaldaroClientTransport client, CmdModel packet)
    {
        var petType = packet.Read<sbyte>();
        if (petType == 0)
        {
            // The dialog state is read before hide(), so the notice opens only if a dialog was
            // showing; mResources.language 0 picks the first of the two texts.
            var wasShow = InfoDlg.isShow;
            InfoDlg.hide();
            Char.myCharz().havePet = false;
            Char.companionParty.Clear();
            if (wasShow)
            {
                GameCanvas.startOKDlg(mResources.language == 0 ? "Bạn chưa có đệ tử hoặc đồng hành!" : "You do not have a disciple or companion!");
            }
            return;
        }
        if (petType == 1)
        {
            Char.myCharz().havePet = true;
            return;
        }
        if (petType != 2)
        {
            InfoDlg.hide();
            return;
        }
        InfoDlg.hide();
        Char.myCharz().havePet = true;
        // The server combat extras are reset to -1 before reading. If a shorter message leaves out
        // the optional tail, these fields stay at -1 instead of keeping values from an earlier
        // sheet.
        Char.myPetz().cReflectServer = -1;
        Char.myPetz().cNeDonServer = -1;
        Char.myPetz().cDmgReduceServer = -1;
        Char.myPetz().cCritDameServer = -1;
        Char.myPetz().cMaxDmgCapServer = -1;
        Char.myPetz().cRegenIntervalServer = -1;
        // setDefaultPart runs after the head is set and before the equipment is read, so body and
        // leg from equipped items below replace the defaults.
        Char.myPetz().head = packet.Read<short>();
        Char.myPetz().setDefaultPart();
        // The slot count is an unsigned byte. A template id of -1 leaves that slot null and no
        // further fields are read for it.
        var num2 = packet.Read<byte>();
        Char.myPetz().arrItemBody = new Item[num2];
        var num3 = 0;
        while (num3 < num2)
        {
            var templateId = packet.Read<short>();
            if (templateId != -1)
            {
                Char.myPetz().arrItemBody[num3] = new Item();
                Char.myPetz().arrItemBody[num3].template = ItemTemplates.get(templateId);
                // The template type decides which part an item sets: type 0 sets body, type 1 sets
                // leg, and other types set neither.
                var type = Char.myPetz().arrItemBody[num3].template.type;
                Char.myPetz().arrItemBody[num3].quantity = packet.Read<int>();
                Char.myPetz().arrItemBody[num3].info = packet.ReadString();
                Char.myPetz().arrItemBody[num3].content = packet.ReadString();
                // An option count of 0 leaves itemOption null rather than allocating an empty
                // array.
                var num4 = packet.Read<byte>();
                if (num4 != 0)
                {
                    Char.myPetz().arrItemBody[num3].itemOption = new ItemOption[num4];
                    for (var i = 0; i < Char.myPetz().arrItemBody[num3].itemOption.Length; i++)
                    {
                        Char.myPetz().arrItemBody[num3].itemOption[i] = ItemOption.ReadPacket(packet);
                    }
                }
                if (type == 0)
                {
                    Char.myPetz().body = Char.myPetz().arrItemBody[num3].template.part;
                }
                else if (type == 1)
                {
                    Char.myPetz().leg = Char.myPetz().arrItemBody[num3].template.part;
                }
            }
            num3++;
        }
        // Skill assets are preloaded once the equipment is in place and before the numeric stats
        // are read.
        SkillAssetPreloader.PreloadAllEquippedSkills();
        Char.myPetz().cHP = packet.Read<long>();
        Char.myPetz().cHPFull = packet.Read<long>();
        Char.myPetz().cMP = packet.Read<long>();
        Char.myPetz().cMPFull = packet.Read<long>();
        Char.myPetz().cDamFull = packet.Read<long>();
        Char.myPetz().cName = packet.ReadString();
        Char.myPetz().currStrLevel = packet.ReadString();
        // applyCharLevelPercent is called right after cExp and currStrLevel are assigned, so it
        // works from the new values.
        Char.myPetz().cExp = packet.Read<long>();
        Char.myPetz().applyCharLevelPercent();
        Char.myPetz().statPoint = packet.Read<long>();
        Char.myPetz().petStatus = packet.Read<sbyte>();
        Char.myPetz().cStamina = packet.Read<short>();
        Char.myPetz().cMaxStamina = packet.Read<short>();
        Char.myPetz().cCriticalFull = packet.Read<sbyte>();
        Char.myPetz().cDefull = packet.Read<long>();
        // The skill array length is an sbyte. Skill id -1 marks an empty slot: a description
        // string follows it and is passed through LocalizationBridge.Resolve, and the skill's
        // template is null.
        Char.myPetz().arrPetSkill = new Skill[packet.Read<sbyte>()];
        for (var i = 0; i < Char.myPetz().arrPetSkill.Length; i++)
        {
            var num5 = packet.Read<short>();
            if (num5 != -1)
            {
                Char.myPetz().arrPetSkill[i] = Skills.get(num5);
            }
            else
            {
                Char.myPetz().arrPetSkill[i] = new Skill
                {
                    template = null,
                    moreInfo = LocalizationBridge.Resolve(packet.ReadString())
                };
            }
        }
        // Everything after the skills is optional. The party block opens with three sbytes; a
        // fourth selected-slot sbyte is read only if a byte remains, otherwise it is -1.
        if (packet.RemainingBytes > 0)
        {
            var companionCount = packet.Read<sbyte>();
            var vanguardIndex = packet.Read<sbyte>();
            var maxSlots = packet.Read<sbyte>();
            var selectedSlot = packet.RemainingBytes >= 1 ? packet.Read<sbyte>() : (sbyte)-1;
            // The party list is replaced as a whole. Each entry is read in the order name, avatar,
            // level, exp and vanguard flag.
            Char.companionParty.Clear();
            Char.companionVanguardIndex = vanguardIndex;
            Char.companionMaxSlots = maxSlots;
            for (var i = 0; i < companionCount; i++)
            {
                Char.companionParty.Add(new Char.CompanionSlotInfo
                {
                    name = packet.ReadString(),
                    avatar = packet.Read<short>(),
                    level = packet.Read<int>(),
                    exp = packet.Read<long>(),
                    isVanguard = packet.ReadBool()
                });
            }
            // A valid slot from the server is used. Otherwise the previous choice is kept if it
            // still indexes the new list; if not, the vanguard index is used. For example, 3
            // entries with an old choice of 5 fall back to companionVanguardIndex.
            if (selectedSlot >= 0 && selectedSlot < Char.companionParty.Count)
            {
                Char.selectedCompanionSlot = selectedSlot;
            }
            else if (Char.selectedCompanionSlot < 0 || Char.selectedCompanionSlot >= Char.companionParty.Count)
            {
                Char.selectedCompanionSlot = Char.companionVanguardIndex;
            }

            // The intrinsic list is replaced. The first slot's icon and raw name become the
            // companion's main intrinsic; an empty list leaves the previous values in place.
            if (packet.RemainingBytes > 0)
            {
                var intrinsicCount = packet.Read<sbyte>();
                Char.myPetz().petIntrinsicSlots.Clear();
                for (var i = 0; i < intrinsicCount; i++)
                {
                    Char.myPetz().petIntrinsicSlots.Add(new Panel.IntrinsicSlotInfo
                    {
                        slotIndex = packet.Read<sbyte>(),
                        icon = packet.Read<short>(),
                        rawName = packet.ReadString(),
                        rawDescription = packet.ReadString(),
                        countOpen = packet.Read<int>()
                    });
                }
                if (Char.myPetz().petIntrinsicSlots.Count > 0)
                {
                    Char.myPetz().petIntrinsicIcon = Char.myPetz().petIntrinsicSlots[0].icon;
                    Char.myPetz().petIntrinsicName = Char.myPetz().petIntrinsicSlots[0].rawName;
                }
            }
            // The combat extras need eight bytes: three sbytes and two shorts make seven. The
            // optional int for crit damage is checked for separately after them.
            if (packet.RemainingBytes >= 8)
            {
                Char.myPetz().cDmgReduceServer = packet.Read<sbyte>();
                Char.myPetz().cGiamST = Char.myPetz().cDmgReduceServer;
                Char.myPetz().cNeDonServer = packet.Read<sbyte>();
                Char.myPetz().cMaxDmgCapServer = packet.Read<sbyte>();
                Char.myPetz().cReflectServer = packet.Read<short>();
                Char.myPetz().cRegenIntervalServer = packet.Read<short>();
                if (packet.RemainingBytes >= 4)
                {
                    Char.myPetz().cCritDameServer = packet.Read<int>();
                    Char.myPetz().cCritDameFull = Char.myPetz().cCritDameServer;
                }
            }
        }

        // The panel refresh is chosen in this order. An open intrinsic panel for the companion is
        // redrawn. An open companion panel on tab 0 rebuilds its inventory only if the slot count
        // changed. Otherwise a new companion panel is opened, with a second body panel when the
        // screen is wider than two panels.
        if (Panel.isShowingPetIntrinsic && GameCanvas.panel.type == Panel.TYPE_INTRINSIC)
        {
            GameCanvas.panel.showIntrinsicPanel(true);
        }
        else if (GameCanvas.panel != null && GameCanvas.panel.isShow && GameCanvas.panel.type == Panel.TYPE_PET_MAIN)
        {
            if (GameCanvas.panel.currentTabIndex == 0)
            {
                // A null equipment array counts as 0 slots, so the comparison never dereferences
                // it.
                var num11 = (Char.myPetz().arrItemBody != null) ? Char.myPetz().arrItemBody.Length : 0;
                if (GameCanvas.panel.currentListLength != num11)
                {
                    GameCanvas.panel.setTabPetInventory();
                }
            }
        }
        else if (GameCanvas.w > 2 * Panel.WIDTH_PANEL)
        {
            // On wide screens a second panel shows the body tab, with a single blank tab name,
            // beside the companion panel.
            GameCanvas.panel2 = new Panel();
            GameCanvas.panel2.tabName[Panel.TYPE_BODY] = new string[1][] { new string[1] { string.Empty } };
            GameCanvas.panel2.setTypeBodyOnly();
            GameCanvas.panel2.show();
            GameCanvas.panel.setTypePetMain();
            GameCanvas.panel.show();
        }
        else
        {
            // On narrow screens only the main panel opens, and its companion tab names are set
            // before the type.
            GameCanvas.panel.tabName[Panel.TYPE_PET_MAIN] = mResources.petMainTab;
            GameCanvas.panel.setTypePetMain();
            GameCanvas.panel.show();
        }
    }

    /// <summary>
    /// Starts or restarts a timed item. An id already tracked has its countdown re-initialised with
    /// the new seconds; a new id is appended to Char.vItemTime, so this path never adds a second
    /// entry for the same id.
    /// </summary>
    [Route("MSG", "/-106")]
    public void HandleCmd_Minus106(RaldaroClientTransport client, CmdModel packet)
    {
        var num = packet.Read<short>();
        var seconds = packet.Read<short>();
        if (ItemTime.isExistItem(num))
        {
            ItemTime.getItemById(num).initTime(seconds);
        }
        else
        {
            Char.vItemTime.addElement(new ItemTime(num, seconds));
        }
    }

    /// <summary>
    /// Opens the transport screen with a maximum time and a type.
    /// </summary>
    [Route("MSG", "/-105")]
    public void HandleCmd_Minus105(RaldaroClientTransport client, CmdModel packet)
    {
        // Resets the transport timer: time goes to 0, and last and curr both take the current
        // clock, so elapsed time starts from zero against the new maxTime.
        TransportScr.gI().time = 0;
        TransportScr.gI().maxTime = packet.Read<short>();
        TransportScr.gI().last = (TransportScr.gI().curr = mSystem.currentTimeMillis());
        TransportScr.gI().type = packet.Read<sbyte>();
        // switchToMe runs last, so the screen is activated only after all its fields are set.
        TransportScr.gI().switchToMe();
    }

    /// <summary>
    /// Handles flags. Sub-code 0 fills the flag chooser and opens it, 1 sets one character's flag,
    /// and 2 registers a flag image and applies it to characters already carrying that flag.
    /// </summary>
    [Route("MSG", "/-103")]
    public void HandleCmd_Minus103(RaldaroClientTransport client, CmdModel packet)
    {
        var blInfo = packet.Read<sbyte>();
        if (blInfo == 0)
        {
            GameCanvas.panel.vFlag.removeAllElements();
            var num = packet.Read<sbyte>();
            for (var i = 0; i < num; i++)
            {
                var item = new Item();
                // Template id -1 still adds an Item, without a template, so list positions stay
                // aligned with the packet.
                var num2 = packet.Read<short>();
                if (num2 != -1)
                {
                    item.template = ItemTemplates.get(num2);
                    var num3 = packet.Read<sbyte>();
                    // An option count of -1 leaves itemOption null; a count of 0 allocates an
                    // empty array.
                    if (num3 != -1)
                    {
                        item.itemOption = new ItemOption[num3];
                        for (var j = 0; j < item.itemOption.Length; j++)
                        {
                            item.itemOption[j] = ItemOption.ReadPacket(packet);
                        }
                    }
                }
                GameCanvas.panel.vFlag.addElement(item);
            }
            GameCanvas.panel.setTypeFlag();
            GameCanvas.panel.show();
        }
        else
        {
            if (blInfo == 1)
            {
                var charId = packet.Read<int>();
                var flag = packet.Read<short>();
                if (charId == Char.myCharz().charID)
                {
                    // The short flag is cast to sbyte and only its low byte is kept, so 300
                    // becomes 44.
                    Char.myCharz().cFlag = (sbyte)flag;
                }
                else if (GameScr.findCharInMap(charId) != null)
                {
                    GameScr.findCharInMap(charId).cFlag = (sbyte)flag;
                }
                // getFlagImage is called with the raw id and flag even when the character is not
                // in the map.
                GameScr.gI().getFlagImage(charId, flag);
                return;
            }
            if (blInfo != 2)
            {
                return;
            }
            var flag2 = packet.Read<short>();
            var num4 = packet.Read<short>();
            // A new PKFlag is appended each time. The loop then sets flagImage on every in-map
            // character whose cFlag equals the flag, and the local player is checked on its own
            // afterwards.
            GameScr.vFlag.addElement(new PKFlag
            {
                cflag = (sbyte)flag2,
                IDimageFlag = num4
            });
            for (var i = 0; i < GameScr.vCharInMap.size(); i++)
            {
                var ch = (Char)GameScr.vCharInMap.elementAt(i);
                if (ch != null)
                {
                    if (ch.cFlag == flag2)
                    {
                        ch.flagImage = num4;
                    }
                }
            }
            if (Char.myCharz().cFlag == flag2)
            {
                Char.myCharz().flagImage = num4;
            }
        }
    }

    /// <summary>
    /// A value of 1 starts an automatic login with the account and password stored in Rms under
    /// "acc" and "pass"; any other value does nothing.
    /// </summary>
    [Route("MSG", "/-102")]
    public void HandleCmd_Minus102(RaldaroClientTransport client, CmdModel packet)
    {
        if (packet.Read<sbyte>() == 1)
        {
            GameCanvas.loginScr.isLogin2 = false;
            Service.gI().login(Rms.loadRMSString("acc"), Rms.loadRMSString("pass"), GameMidlet.VERSION, 0);
            LoginScr.isLoggingIn = true;
        }
    }

    /// <summary>
    /// Fills the enemy list and opens it. The wait dialog is hidden for any sub-code, but only
    /// sub-code 0 carries a list.
    /// </summary>
    [Route("MSG", "/-99")]
    public void HandleCmd_Minus99(RaldaroClientTransport client, CmdModel packet)
    {
        InfoDlg.hide();
        if (packet.Read<sbyte>() == 0)
        {
            GameCanvas.panel.vEnemy.removeAllElements();
            // The count is an unsigned byte, so up to 255 entries. Each entry is a display-only
            // Char built from seven fields, followed by an info string and an online flag.
            var num = packet.Read<byte>();
            for (var i = 0; i < num; i++)
            {
                var charInfo = new Char
                {
                    charID = packet.Read<int>(),
                    head = packet.Read<short>(),
                    headICON = packet.Read<short>(),
                    body = packet.Read<short>(),
                    leg = packet.Read<short>(),
                    bag = packet.Read<short>(),
                    cName = packet.ReadString()
                };
                var item = new InfoItem(packet.ReadString())
                {
                    charInfo = charInfo,
                    isOnline = packet.ReadBool()
                };
                GameCanvas.panel.vEnemy.addElement(item);
            }
            GameCanvas.panel.setTypeEnemy();
            GameCanvas.panel.show();
        }
    }

    /// <summary>
    /// Handles a character's summoned mob. Sub-codes: 0 spawn, 1 attack a mob, 2 attack a
    /// character, 3 hit a mob with an HP update, 5 a character's skill hitting a mob, 6 death, 7
    /// removal.
    /// </summary>
    [Route("MSG", "/-95")]
    public void HandleCmd_Minus95(RaldaroClientTransport client, CmdModel packet)
    {
        var blInfo = packet.Read<sbyte>();
        if (blInfo == 0)
        {
            var num = packet.Read<int>();
            var num2 = packet.Read<short>();
            var num3 = packet.Read<long>();
            SoundMn.gI().explode_1();
            if (num == Char.myCharz().charID)
            {
                // The local player's mob spawns 40 pixels toward the facing side: cdir 1 places it
                // at cx+40, any other direction at cx-40. A spawn effect then plays and tMobMeBorn
                // starts at 30.
                Char.myCharz().mobMe = new Mob(num, false, false, false, false, false, num2, 1, num3, 0, num3, (short)(Char.myCharz().cx + ((Char.myCharz().cdir != 1) ? (-40) : 40)), (short)Char.myCharz().cy, 4, 0)
                {
                    isMobMe = true
                };
                EffecMn.addEff(new Effect(18, Char.myCharz().mobMe.x, Char.myCharz().mobMe.y, 2, 10, -1));
                Char.myCharz().tMobMeBorn = 30;
                GameScr.vMob.addElement(Char.myCharz().mobMe);
                return;
            }
            // Another character's mob spawns at that character's position. If the owner is not in
            // the map and no mob with that id exists, one is still added at -100,-100.
            var ch = GameScr.findCharInMap(num);
            if (ch != null)
            {
                ch.mobMe = new Mob(num, false, false, false, false, false, num2, 1, num3, 0, num3, (short)ch.cx, (short)ch.cy, 4, 0)
                {
                    isMobMe = true
                };
                GameScr.vMob.addElement(ch.mobMe);
                return;
            }
            if (GameScr.findMobInMap(num) == null)
            {
                GameScr.vMob.addElement(new Mob(num, false, false, false, false, false, num2, 1, num3, 0, num3, -100, -100, 4, 0)
                {
                    isMobMe = true
                });
            }
            return;
        }
        if (blInfo == 1)
        {
            var num4 = packet.Read<int>();
            // The target mob id here is an sbyte, unlike the int ids in the other sub-codes. If
            // that mob is missing, nothing happens.
            var mobInMap = GameScr.findMobInMap(packet.Read<sbyte>());
            if (mobInMap != null)
            {
                if (num4 == Char.myCharz().charID)
                {
                    Char.myCharz().mobMe.attackOtherMob(mobInMap);
                }
                else
                {
                    GameScr.findCharInMap(num4)?.mobMe.attackOtherMob(mobInMap);
                }
                return;
            }
        }
        else if (blInfo == 2)
        {
            var num5 = packet.Read<int>();
            var c = packet.Read<int>();
            var num6 = packet.Read<long>();
            var num7 = packet.Read<long>();
            // In sub-code 2 the attacker id is first taken as the local player's id, meaning its
            // mob attacks; otherwise it is looked up as a mob id. Either way the victim's cHPNew
            // is set. Damage lands at once if the attacker is busy; otherwise it is stored on the
            // attacker and played through setAttack.
            if (num5 == Char.myCharz().charID)
            {
                var ch2 = GameScr.findCharInMap(c);
                if (ch2 != null)
                {
                    ch2.cHPNew = num7;
                    if (Char.myCharz().mobMe.isBusyAttackSomeOne)
                    {
                        ch2.doInjure(num6, 0L, false, true);
                    }
                    else
                    {
                        Char.myCharz().mobMe.dame = num6;
                        Char.myCharz().mobMe.setAttack(ch2);
                    }
                    return;
                }
            }
            else
            {
                var mobInMap2 = GameScr.findMobInMap(num5);
                if (mobInMap2 != null)
                {
                    var ch3 = ((c != Char.myCharz().charID) ? GameScr.findCharInMap(c) : Char.myCharz());
                    if (ch3 != null)
                    {
                        ch3.cHPNew = num7;
                        if (mobInMap2.isBusyAttackSomeOne)
                        {
                            ch3.doInjure(num6, 0L, false, true);
                        }
                        else
                        {
                            mobInMap2.dame = num6;
                            mobInMap2.setAttack(ch3);
                        }
                        return;
                    }
                }
            }
        }
        else if (blInfo == 3)
        {
            // Sub-code 3 sets the mob's HP directly. Damage 0 moves the mob back to its spawn
            // point and shows a miss; any other value shows "-" followed by the damage.
            var num8 = packet.Read<int>();
            var num9 = packet.Read<int>();
            var hp = packet.Read<long>();
            var num10 = packet.Read<long>();
            var ch4 = ((Char.myCharz().charID != num8) ? GameScr.findCharInMap(num8) : Char.myCharz());
            if (ch4 != null)
            {
                var mobInMap3 = GameScr.findMobInMap(num9);
                ch4.mobMe?.attackOtherMob(mobInMap3);
                if (mobInMap3 != null)
                {
                    mobInMap3.hp = hp;
                    mobInMap3.updateHp_bar();
                    if (num10 == 0L)
                    {
                        mobInMap3.x = mobInMap3.xFirst;
                        mobInMap3.y = mobInMap3.yFirst;
                        GameScr.startFlyText(mResources.miss, mobInMap3.x, mobInMap3.y - mobInMap3.h, 0, -2, mFont.MISS);
                    }
                    else
                    {
                        GameScr.startFlyText("-" + num10.ToString(), mobInMap3.x, mobInMap3.y - mobInMap3.h, 0, -2, mFont.ORANGE);
                    }
                    return;
                }
            }
        }
        else if (blInfo == 5)
        {
            var charId = packet.Read<int>();
            var blSkillId = packet.Read<sbyte>();
            var mobId = packet.Read<int>();
            var damage = packet.Read<long>();
            var mobHp = packet.Read<long>();
            var ch5 = ((charId != Char.myCharz().charID) ? GameScr.findCharInMap(charId) : Char.myCharz());
            if (ch5 == null)
            {
                return;
            }
            var isMe = ch5 == Char.myCharz();
            // While auto-train is on, the local player's skill animation, facing and focus are
            // left unchanged; other characters are updated in every case.
            if (!isMe || !AutoTrainMode.isAutoTrain)
            {
                // The second argument is 0 when the tile under the character has bit 2 set,
                // otherwise 1.
                ch5.setSkillPaint(GameScr.sks[blSkillId], ((TileMap.tileTypeAtPixel(ch5.cx, ch5.cy) & 2) != 2) ? 1 : 0);
            }
            var mob = GameScr.findMobInMap(mobId);
            if (mob != null)
            {
                if (!isMe || !AutoTrainMode.isAutoTrain)
                {
                    // The character faces 1 when at or left of the mob's x, otherwise -1.
                    ch5.cdir = ((ch5.cx <= mob.x) ? 1 : (-1));
                }
                mob.hp = mobHp;
                mob.updateHp_bar();
                // A mob at 0 HP or below starts dying and is not made the focus. In auto-train the
                // local player takes the mob as focus only when it has no focus yet.
                if (mobHp <= 0L)
                {
                    mob.startDie();
                }
                else if (!isMe || (!AutoTrainMode.isAutoTrain && ch5.mobFocus == null))
                {
                    ch5.mobFocus = mob;
                }

                if (damage == 0L)
                {
                    mob.x = mob.xFirst;
                    mob.y = mob.yFirst;
                    GameScr.startFlyText(mResources.miss, mob.x, mob.y - mob.h, 0, -2, mFont.MISS);
                }
                else
                {
                    GameScr.startFlyText("-" + damage.ToString(), mob.x, mob.y - mob.h, 0, -2, mFont.ORANGE);
                }
                return;
            }
        }
        else
        {
            if (blInfo == 6)
            {
                var num16 = packet.Read<int>();
                if (num16 == Char.myCharz().charID)
                {
                    Char.myCharz().mobMe.startDie();
                }
                else
                {
                    GameScr.findCharInMap(num16)?.mobMe.startDie();
                }
                return;
            }
            if (blInfo == 7)
            {
                var mobId = packet.Read<int>();
                // Mobs whose mobId equals the id are removed from vMob, then the owner's mobMe is
                // cleared; the same id is used as the owner's character id.
                for (var i = 0; i < GameScr.vMob.size(); i++)
                {
                    if (((Mob)GameScr.vMob.elementAt(i)).mobId == mobId)
                    {
                        GameScr.vMob.removeElementAt(i);
                    }
                }
                if (mobId == Char.myCharz().charID)
                {
                    Char.myCharz().mobMe = null;
                }
                else
                {
                    var ch6 = GameScr.findCharInMap(mobId);
                    if (ch6 != null)
                    {
                        ch6.mobMe = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces BgItem.newSmallVersion with one byte per background image, indexed by image id.
    /// HandleHotReloadMapPatch checks cached background data against these bytes.
    /// </summary>
    [Route("MSG", "/-93")]
    public void HandleCmd_Minus93(RaldaroClientTransport client, CmdModel packet)
    {
        var count = packet.Read<short>();
        BgItem.newSmallVersion = new byte[count];
        for (int i = 0; i < count; i++)
        {
            BgItem.newSmallVersion[i] = packet.Read<byte>();
        }
    }

    /// <summary>
    /// Stores the client type and the current zoom level. If no "ResVersion" entry exists, all
    /// stored data is cleared first, and after the two values are saved the player is asked to
    /// restart.
    /// </summary>
    [Route("MSG", "/-92")]
    public void HandleCmd_Minus92(RaldaroClientTransport client, CmdModel packet)
    {
        Main.typeClient = packet.Read<sbyte>();
        if (Rms.loadRMSString("ResVersion") == null)
        {
            Rms.clearAll();
        }
        Rms.saveRMSInt("clienttype", Main.typeClient);
        Rms.saveRMSInt("lastZoomlevel", mGraphics.zoomLevel);
        if (Rms.loadRMSString("ResVersion") == null)
        {
            GameCanvas.startOK(mResources.plsRestartGame, 8885, null);
        }
    }

    /// <summary>
    /// transformType -1 removes the mask from the character. Any other value reads head, body, leg
    /// and a type; the four fields are read whether or not the character is found, and a part of -1
    /// keeps the current one.
    /// </summary>
    [Route("MSG", "/-90")]
    public void HandleCmd_Minus90(RaldaroClientTransport client, CmdModel packet)
    {
        var transformType = packet.Read<sbyte>();
        var charId = packet.Read<int>();
        var ch = ((Char.myCharz().charID != charId) ? GameScr.findCharInMap(charId) : Char.myCharz());
        if (transformType != -1)
        {
            var headId = packet.Read<short>();
            var bodyId = packet.Read<short>();
            var legId = packet.Read<short>();
            var typeMonkey = packet.Read<sbyte>();
            if (ch != null)
            {
                ch.isMask = true;
                ch.isMonkey = typeMonkey;
                // A non-zero type clears isWaitMonkey and isLockMove.
                if (ch.charID == charId && ch.isMonkey != 0)
                {
                    ch.isWaitMonkey = false;
                    ch.isLockMove = false;
                }
                if (headId != -1)
                {
                    ch.head = headId;
                }
                if (bodyId != -1)
                {
                    ch.body = bodyId;
                }
                if (legId != -1)
                {
                    ch.leg = legId;
                }
            }
        }
        else
        {
            if (ch != null)
            {
                ch.isMask = false;
                ch.isMonkey = 0;
            }
        }
    }

    /// <summary>
    /// Dragon summon state. Sub-code 0 records map, background, zone, owner, remaining time and
    /// position. Sub-code 1 hides the dragon, with the effect version when the player is still in
    /// the recorded map and zone.
    /// </summary>
    [Route("MSG", "/-83")]
    public void HandleCmd_Minus83(RaldaroClientTransport client, CmdModel packet)
    {
        var blInfo = packet.Read<sbyte>();
        if (blInfo == 0)
        {
            var mapId = packet.Read<short>();
            var bgId = packet.Read<short>();
            var zoneId = packet.Read<byte>();
            var ownerCharId = packet.Read<int>();
            var time = packet.ReadString();
            int posX = packet.Read<short>();
            int posY = packet.Read<short>();
            sbyte thienNhiType = packet.Read<sbyte>();
            int timeRong;
            // The wire type selects the effect id: 0→17, 1→25, 2→59, 3→60, and any other value is
            // used as the id itself. isRongNamek is true only for 25.
            GameScr.gI().currentDragonEffId = thienNhiType switch
            {
                0 => 17,
                1 => 25,
                2 => 59,
                3 => 60,
                _ => thienNhiType
            };
            GameScr.gI().isRongNamek = GameScr.gI().currentDragonEffId == 25;
            GameScr.gI().xR = posX;
            GameScr.gI().yR = posY;
            // time is a decimal string of seconds: "30" sets the end 30000 ms from now. A value
            // that does not parse or is not positive leaves the old end time.
            if (int.TryParse(time, out timeRong) && timeRong > 0)
            {
                GameScr.gI().timeRongThanEnd = mSystem.currentTimeMillis() + timeRong * 1000L;
            }
            // Only a player in the same map and zone sees the summon, and owner id -1 also counts
            // as the player's own call. While a map is loading the dragon is placed directly;
            // otherwise the effect version runs.
            if (TileMap.mapID == mapId && TileMap.zoneID == zoneId)
            {
                var isOwner = Char.myCharz().charID == ownerCharId;
                GameScr.gI().activeRongThan = true;
                GameScr.gI().isMeCallRongThan = isOwner || ownerCharId == -1;
                if (isOwner)
                {
                    GameCanvas.panel.hideNow();
                }
                if (Char.isLoadingMap || GameCanvas.isLoading)
                {
                    GameScr.gI().callRongThan(posX, posY);
                }
                else
                {
                    GameScr.gI().activeRongThanEff(isOwner);
                }
            }
            else
            {
                GameScr.gI().activeRongThan = false;
                GameScr.gI().hideRongThan();
                GameScr.gI().doiMauTroi();
            }
            // Map, background and zone are stored whether or not the player is there, so sub-code
            // 1 can later compare against them.
            GameScr.gI().mapRID = mapId;
            GameScr.gI().bgRID = bgId;
            GameScr.gI().zoneRID = zoneId;
        }
        else
        {
            if (blInfo != 1)
            {
                return;
            }
            if (TileMap.mapID == GameScr.gI().mapRID && TileMap.zoneID == GameScr.gI().zoneRID)
            {
                GameScr.gI().hideRongThanEff();
            }
            else
            {
                GameScr.gI().hideRongThan();
            }
        }
    }

    /// <summary>
    /// Updates experience and level text for the character shown in the menu. The leading int is
    /// read and discarded, and nothing more is read when there is no menu character.
    /// </summary>
    [Route("MSG", "/-79")]
    public void HandleCmd_Minus79(RaldaroClientTransport client, CmdModel packet)
    {
        InfoDlg.hide();
        packet.Read<int>();
        var charMenu = GameCanvas.panel.charMenu;
        if (charMenu == null)
        {
            return;
        }
        charMenu.cExp = packet.Read<long>();
        charMenu.currStrLevel = packet.ReadString();
    }

    /// <summary>
    /// Resets the small-image tables to the server's count: one version byte per id and a new
    /// imgNew array, which drops every image loaded before.
    /// </summary>
    [Route("MSG", "/-77")]
    public void HandleCmd_Minus77(RaldaroClientTransport client, CmdModel packet)
    {
        var num = packet.Read<int>();
        SmallImage.newSmallVersion = new byte[num];
        SmallImage.maxSmall = num;
        // Re-create the array every logout/login cycle.
        SmallImage.imgNew = new Small[num];
        for (var i = 0; i < num; i++)
        {
            SmallImage.newSmallVersion[i] = packet.Read<byte>();
        }
    }

    /// <summary>
    /// Receives one small image by id, installs it in imgNew, and when zoom is above 1 saves the
    /// raw bytes to Rms.
    /// </summary>
    [Route("MSG", "/-67")]
    public void HandleCmd_Minus67(RaldaroClientTransport client, CmdModel packet)
    {
        var id = packet.Read<int>();
        // Grow the array to fit the id, then fall back to the shared empty
        // placeholder when the slot has no image yet.
        SmallImage.EnsureCapacity(id);
        // An entry that already exists is kept; only its img is replaced below.
        if (id >= 0 && SmallImage.imgNew[id] == null)
        {
            SmallImage.imgNew[id] = new Small(SmallImage.imgEmpty, id);
        }
        // A corrupt image from the server leaves a 1x1 placeholder in the slot.
        byte[] imgData = null;
        try
        {
            // Empty data installs a 1x1 image and leaves imgData null, so nothing is saved; a
            // decode failure in the catch does the same.
            var span = packet.ReadByteArray();
            if (!span.IsEmpty)
            {
                imgData = span.ToArray();
                SmallImage.imgNew[id].img = ClientPacketHelper.CreateImage(span);
            }
            else
            {
                SmallImage.imgNew[id].img = Image.createRGBImage(new int[1], 1, 1, true);
            }
        }
        catch
        {
            imgData = null;
            SmallImage.imgNew[id].img = Image.createRGBImage(new int[1], 1, 1, true);
        }
        // The Rms key joins zoom level, "Small" and id: zoom 2 and id 57 give "2Small57".
        if (imgData != null && mGraphics.zoomLevel > 1)
        {
            Rms.saveRMS(mGraphics.zoomLevel + "Small" + id, imgData);
        }
    }

    /// <summary>
    /// Teleport or hide for a character. blType 0 does nothing, 1 and 3 add a teleport animation,
    /// and 2 hides the character.
    /// </summary>
    [Route("MSG", "/-65")]
    public void HandleCmd_Minus65(RaldaroClientTransport client, CmdModel packet)
    {
        InfoDlg.hide();
        var charId = packet.Read<int>();
        var blType = packet.Read<sbyte>();
        if (blType == 0)
        {
            return;
        }
        if (Char.myCharz().charID == charId)
        {
            // For the local player, message reading is paused and lockTick set to 500, then
            // lowered to 50 for a hide.
            CmdModel.isStopReadMessage = true;
            GameScr.lockTick = 500;
            GameScr.gI().center = null;
            if (blType == 1 || blType == 3)
            {
                // The last Teleport argument is the player's gender for type 1 and the type value
                // itself for type 3.
                Teleport.addTeleport(new Teleport(Char.myCharz().cx, Char.myCharz().cy, Char.myCharz().head, Char.myCharz().cdir, 0, true, blType != 1 ? blType : Char.myCharz().cgender));
                return;
            }
            if (blType == 2)
            {
                GameScr.lockTick = 50;
                Char.myCharz().hide();
            }
            return;
        }
        var ch = GameScr.findCharInMap(charId);
        if (blType == 1 || blType == 3)
        {
            if (ch != null)
            {
                ch.isUsePlane = true;
                Teleport.addTeleport(new Teleport(ch.cx, ch.cy, ch.head, ch.cdir, 0, false, blType != 1 ? blType : ch.cgender)
                {
                    id = charId,
                    Char = ch
                });
                return;
            }
        }
        if (blType == 2 && ch != null)
        {
            ch.hide();
        }
    }

    /// <summary>
    /// Sets a character's back bag; 255 in either byte means none and becomes -1. With the optional
    /// clan-bag byte, the decorations are rebuilt as the back bag alone at zIndex 10, and bag falls
    /// back to the clan bag. Without that byte only bag is set.
    /// </summary>
    [Route("MSG", "/-64")]
    public void HandleCmd_Minus64(RaldaroClientTransport client, CmdModel packet)
    {
        var charId = packet.Read<int>();
        var backBag = packet.Read<byte>();
        var backBagId = backBag == 255 ? -1 : (short)backBag;
        var clanBag = -1;
        var hasClanBag = false;
        if (packet.RemainingBytes > 0)
        {
            var cb = packet.Read<byte>();
            clanBag = cb == 255 ? -1 : cb;
            hasClanBag = true;
        }
        var ch = ((Char.myCharz().charID != charId) ? GameScr.findCharInMap(charId) : Char.myCharz());
        if (ch == null)
        {
            return;
        }
        if (hasClanBag)
        {
            ch.backBag = backBagId;
            ch.clanBag = clanBag;
            ch.bag = backBagId >= 0 ? backBagId : clanBag;
            ch.backDecos.Clear();
            if (backBagId >= 0)
            {
                ch.backDecos.Add(new Char.BackDeco { id = (short)backBagId, zIndex = 10 });
            }
        }
        else
        {
            ch.bag = backBagId;
        }
        // Effects 201 through 254 are removed first. A bag id from 201 to 254 then adds its own
        // effect with typeEff 5, so this handler leaves at most one of them.
        for (int backEffId = 201; backEffId < 201 + 54; backEffId++)
        {
            ch.removeEffChar(0, (short)backEffId);
        }
        if (ch.bag >= 201 && ch.bag < 200 + 55)
        {
            ch.addEffChar(new Effect(ch.bag, ch, 2, -1, 10, 1)
            {
                typeEff = 5
            });
        }
    }

    /// <summary>
    /// Registers a clan image by byte id. A positive count of image ids is stored under the id's
    /// string key, with dx and dy when four more bytes remain; a count of 0 or less stores nothing.
    /// </summary>
    [Route("MSG", "/-63")]
    public void HandleCmd_Minus63(RaldaroClientTransport client, CmdModel packet)
    {
        var id = packet.Read<byte>();
        var num = packet.Read<sbyte>();
        var clanImage = new ClanImage
        {
            ID = id
        };
        if (num > 0)
        {
            clanImage.idImage = new short[num];
            for (int i = 0; i < num; i++)
            {
                clanImage.idImage[i] = packet.Read<short>();
            }
            if (packet.RemainingBytes >= 4)
            {
                clanImage.dx = packet.Read<short>();
                clanImage.dy = packet.Read<short>();
            }
            ClanImage.idImages.put(id + string.Empty, clanImage);
        }
    }

    /// <summary>
    /// Refreshes the image ids of a clan image already registered; an unknown id or a non-positive
    /// count is ignored. Each positive image id is queued in SmallImage.vKeys as a string.
    /// </summary>
    [Route("MSG", "/-62")]
    public void HandleCmd_Minus62(RaldaroClientTransport client, CmdModel packet)
    {
        var id = packet.Read<byte>();
        var imageCount = packet.Read<sbyte>();
        if (imageCount <= 0)
        {
            return;
        }
        var clanImage = ClanImage.getClanImage(id);
        if (clanImage == null)
        {
            return;
        }
        clanImage.idImage = new short[imageCount];
        for (int i = 0; i < imageCount; i++)
        {
            clanImage.idImage[i] = packet.Read<short>();
            if (clanImage.idImage[i] > 0)
            {
                SmallImage.vKeys.addElement(clanImage.idImage[i] + string.Empty);
            }
        }
    }

    /// <summary>
    /// Player-versus-player hit. For another attacker, a skill id and target list follow; an
    /// attacker in mid-move jumps to the end of that move, leaving a shadow, before the skill is
    /// painted. For the local player one target is assumed: the skill and count bytes are skipped
    /// and only the target id is kept.
    /// </summary>
    [Route("MSG", "/-60")]
    public void HandleCmd_Minus60(RaldaroClientTransport client, CmdModel packet)
    {
        var charId = packet.Read<int>();
        var targetCharId = -1;
        if (charId != Char.myCharz().charID)
        {
            var ch = GameScr.findCharInMap(charId);
            if (ch == null)
            {
                return;
            }
            if (ch.currentMovePoint != null)
            {
                ch.createShadow(ch.cx, ch.cy, 10);
                ch.cx = ch.currentMovePoint.xEnd;
                ch.cy = ch.currentMovePoint.yEnd;
            }
            var skillTempId = packet.Read<byte>();
            ch.setSkillPaint(GameScr.sks[skillTempId], ((TileMap.tileTypeAtPixel(ch.cx, ch.cy) & 2) != 2) ? 1 : 0);
            var chArray = new Char[packet.Read<sbyte>()];
            var count = 0;
            for (; count < chArray.Length; count++)
            {
                targetCharId = packet.Read<int>();
                var attackedCh = targetCharId == Char.myCharz().charID ? Char.myCharz() : GameScr.findCharInMap(targetCharId);
                // Being hit during auto-play sends one zone change request; isChangeZone then
                // blocks further requests.
                if (targetCharId == Char.myCharz().charID && !GameScr.isChangeZone && GameScr.isAutoPlay && GameScr.canAutoPlay)
                {
                    Service.gI().requestChangeZone(-1, -1);
                    GameScr.isChangeZone = true;
                }
                chArray[count] = attackedCh;
                // The attacker turns toward the first target only: 1 when at or left of it,
                // otherwise -1.
                if (count == 0 && attackedCh != null)
                {
                    ch.cdir = ((ch.cx <= attackedCh.cx) ? 1 : -1);
                }
            }
            // Targets not found in the map stay as null entries in attChars, and charFocus takes
            // the first entry, which may be null.
            if (count > 0)
            {
                ch.attChars = new Char[count];
                for (int j = 0; j < count; j++)
                {
                    ch.attChars[j] = chArray[j];
                }
                ch.mobFocus = null;
                ch.charFocus = ch.attChars[0];
            }
        }
        else
        {
            packet.Read<sbyte>();
            packet.Read<sbyte>();
            targetCharId = packet.Read<int>();
        }
        // The damage block uses the last target id read above. After one byte is skipped,
        // hpLoseType 0 plays the injury; other types only record damage and the death and crit
        // flags. The death of the local player locks input.
        if (packet.RemainingBytes >= 2)
        {
            packet.Read<sbyte>();
            var hpLoseType = packet.Read<sbyte>();
            var attackedCh = targetCharId == Char.myCharz().charID ? Char.myCharz() : GameScr.findCharInMap(targetCharId);
            if (attackedCh == null)
            {
                return;
            }
            long hpLoss = packet.Read<long>();
            attackedCh.isDie = packet.ReadBool();
            if (attackedCh == Char.myCharz() && attackedCh.isDie)
            {
                Char.isLockKey = true;
            }
            bool isCrit = attackedCh.isCrit = packet.ReadBool();
            attackedCh.isMob = false;
            attackedCh.damHP = hpLoss;
            if (hpLoseType == 0)
            {
                attackedCh.doInjure(hpLoss, 0L, isCrit, false);
            }
        }
    }

    /// <summary>
    /// Skill painting and charge states. The first three fields are shared. Sub-codes 20 and 21
    /// carry the newer paint layouts, 0 a cast with freeze lists, and 1 to 8 charge and auto-skill
    /// changes.
    /// </summary>
    [Route("MSG", "/-45")]
    public void HandleCmd_Minus45(RaldaroClientTransport client, CmdModel packet)
    {
        var blInfo = packet.Read<sbyte>();
        var charId = packet.Read<int>();
        var skillId = packet.Read<short>();
        var ch = ((Char.myCharz().charID != charId) ? GameScr.findCharInMap(charId) : Char.myCharz());
        if (blInfo == 20)
        {
            var blChargeEffect = packet.Read<sbyte>();
            var blTypeSkill = packet.Read<sbyte>();
            var skillId2 = packet.Read<short>();
            var isPaint = packet.Read<sbyte>() != 0;
            var cachedChargeId = packet.Read<sbyte>();
            // The variant byte is optional and defaults to -1.
            var cachedVariant = packet.RemainingBytes >= 1 ? packet.Read<sbyte>() : (sbyte)-1;
            if (ch != null)
            {
                ch.SetSkillPaint_NEW(skillId, isPaint, blChargeEffect, cachedChargeId, blTypeSkill, skillId2, cachedVariant);
            }
        }
        else if (blInfo == 21)
        {
            var batchStart = new Point
            {
                x = packet.Read<short>(),
                y = packet.Read<short>()
            };
            var timeFinish = packet.Read<short>();
            var batchEnd = packet.Read<short>();
            sbyte batchSize = 0;
            sbyte packetSize = -1;
            Point[] array = null;
            // The point list is optional. Each point's id is a short for type 0 and an int
            // otherwise, read only while enough bytes remain. A short packet leaves later ids at 0
            // and stops the loop, leaving the remaining array entries null.
            if (packet.RemainingBytes >= 2)
            {
                batchSize = packet.Read<sbyte>();
                var num3 = packet.Read<sbyte>();
                if (num3 > 0)
                {
                    array = new Point[num3];
                    for (var j = 0; j < array.Length && packet.RemainingBytes > 0; j++)
                    {
                        var pointType = packet.Read<sbyte>();
                        var num6 = 0;
                        if (pointType == 0 && packet.RemainingBytes >= 2)
                        {
                            num6 = packet.Read<short>();
                        }
                        else if (packet.RemainingBytes >= 4)
                        {
                            num6 = packet.Read<int>();
                        }
                        array[j] = new Point
                        {
                            type = pointType,
                            id = num6
                        };
                    }
                }
            }
            if (packet.RemainingBytes >= 1)
            {
                packetSize = packet.Read<sbyte>();
            }
            if (ch != null)
            {
                ch.SetSkillPaint_STT(1, skillId, batchStart, timeFinish, batchEnd, batchSize, array, packetSize);
                return;
            }
        }
        else if (blInfo == 0)
        {
            // When another caster stands on a tile with bit 2 set, variant 0 is painted; otherwise
            // variant 1 with a 20-tick fall delay. When the caster is the local player or is not
            // found, the local player's previous skill is restored instead.
            if ((((Char.myCharz().charID != charId) ? ch : null) != null))
            {
                if ((TileMap.tileTypeAtPixel(ch.cx, ch.cy) & 2) == 2)
                {
                    ch.setSkillPaint(GameScr.sks[skillId], 0);
                }
                else
                {
                    ch.setSkillPaint(GameScr.sks[skillId], 1);
                    ch.delayFall = 20;
                }
            }
            else
            {
                Char.myCharz().saveLoadPreviousSkill();
            }
            // Both freeze lists are read in full for any skill id, but freezing applies only to
            // skill ids 42 to 48.
            var num7 = packet.Read<short>();
            for (var k = 0; k < num7; k++)
            {
                var num8 = packet.Read<short>();
                var num9 = packet.Read<sbyte>();
                if (skillId >= 42 && skillId <= 48)
                {
                    // Mob entries index vMob by position, not by mob id.
                    var mob = (Mob)GameScr.vMob.elementAt(num8);
                    mob.isFreez = true;
                    mob.seconds = num9;
                    mob.last = (mob.cur = mSystem.currentTimeMillis());
                }
            }
            var num10 = packet.Read<sbyte>();
            for (var l = 0; l < num10; l++)
            {
                var num11 = packet.Read<int>();
                var num12 = packet.Read<sbyte>();
                if (skillId >= 42 && skillId <= 48)
                {
                    if (num11 == Char.myCharz().charID)
                    {
                        // Characters charging in flight or while standing are skipped. Others
                        // freeze for the sent seconds starting now, and the local player also has
                        // movement locked.
                        if (!Char.myCharz().isFlyAndCharge && !Char.myCharz().isStandAndCharge)
                        {
                            GameScr.gI().isFreez = true;
                            Char.myCharz().isFreez = true;
                            Char.myCharz().freezSeconds = num12;
                            Char.myCharz().lastFreez = (Char.myCharz().currFreez = mSystem.currentTimeMillis());
                            Char.myCharz().isLockMove = true;
                        }
                    }
                    else
                    {
                        var ch2 = GameScr.findCharInMap(num11);
                        if (ch2 != null)
                        {
                            if (!ch2.isFlyAndCharge && !ch2.isStandAndCharge)
                            {
                                ch2.isFreez = true;
                                ch2.seconds = num12;
                                ch2.freezSeconds = num12;
                                ch2.lastFreez = (ch2.currFreez = mSystem.currentTimeMillis());
                            }
                        }
                    }
                }
            }
            return;
        }
        // Sub-code 1 for another character starts a charge and cancels any freeze.
        if (blInfo == 1 && charId != Char.myCharz().charID)
        {
            var ch3 = GameScr.findCharInMap(charId);
            if (ch3 != null)
            {
                ch3.isCharge = true;
                ch3.isFreez = false;
                ch3.freezSeconds = 0;
                ch3.seconds = 0;
                return;
            }
        }
        else
        {
            if (blInfo == 3)
            {
                if (charId == Char.myCharz().charID)
                {
                    Char.myCharz().isCharge = false;
                    SoundMn.gI().taitaoPause();
                    Char.myCharz().saveLoadPreviousSkill();
                }
                else
                {
                    GameScr.findCharInMap(charId)?.isCharge = false;
                }
                return;
            }
            if (blInfo == 4)
            {
                if (charId == Char.myCharz().charID)
                {
                    // The local player's charge timer is stored 1000 below the sent value, so 3000
                    // becomes 2000; other characters keep the sent value.
                    Char.myCharz().seconds = packet.Read<short>() - 1000;
                    Char.myCharz().last = mSystem.currentTimeMillis();
                    return;
                }
                if (GameScr.findCharInMap(charId) != null)
                {
                    ch.skillTemplateId = skillId;
                    var s = Skills.get(skillId);
                    // Template 10 charges with false and 11 with true; other skills pass true for
                    // any gender other than 0. If the skill is unknown, its id is used as the
                    // template id.
                    var templateId = s != null && s.template != null ? s.template.id : skillId;
                    if (templateId == 10)
                    {
                        ch.useChargeSkill(false);
                    }
                    else if (templateId == 11)
                    {
                        ch.useChargeSkill(true);
                    }
                    else
                    {
                        ch.useChargeSkill(ch.cgender != 0);
                    }
                    ch.isUseSkillAfterCharge = false;
                    ch.seconds = packet.Read<short>();
                    ch.last = mSystem.currentTimeMillis();
                    return;
                }
            }
            else
            {
                if (blInfo == 5)
                {
                    if (charId == Char.myCharz().charID)
                    {
                        Char.myCharz().stopUseChargeSkill();
                    }
                    else
                    {
                        GameScr.findCharInMap(charId)?.stopUseChargeSkill();
                    }
                    return;
                }
                // Sub-codes 6 and 8 start auto-skill painting, and 7 starts a charge with a timer.
                // The gong sound plays only for other characters.
                if (blInfo == 6)
                {
                    if (charId == Char.myCharz().charID)
                    {
                        Char.myCharz().setAutoSkillPaint(GameScr.sks[skillId], 0);
                        return;
                    }
                    if (GameScr.findCharInMap(charId) != null)
                    {
                        GameScr.findCharInMap(charId).setAutoSkillPaint(GameScr.sks[skillId], 0);
                        SoundMn.gI().gong();
                        return;
                    }
                }
                else if (blInfo == 7)
                {
                    if (charId == Char.myCharz().charID)
                    {
                        Char.myCharz().seconds = packet.Read<short>();
                        Char.myCharz().last = mSystem.currentTimeMillis();
                        return;
                    }
                    if (GameScr.findCharInMap(charId) != null)
                    {
                        GameScr.findCharInMap(charId).useChargeSkill(true);
                        GameScr.findCharInMap(charId).seconds = packet.Read<short>();
                        GameScr.findCharInMap(charId).last = mSystem.currentTimeMillis();
                        SoundMn.gI().gong();
                        return;
                    }
                }
                else
                {
                    if (blInfo == 8 && charId != Char.myCharz().charID)
                    {
                        GameScr.findCharInMap(charId)?.setAutoSkillPaint(GameScr.sks[skillId], 0);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the shop tabs and items and opens the shop. blInfo selects each item's extra fields:
    /// 8 coin, gold and quantity; 4 a reason text; 0 coin and gold; 1 required level; 2 item id,
    /// prices, buy type, quantity and owner flag; 3 special icon and price.
    /// </summary>
    [Route("MSG", "/-44")]
    public void HandleCmd_Minus44(RaldaroClientTransport client, CmdModel packet)
    {
        // flag is true when the screen fits two panels. On narrow screens one extra tab name is
        // added for the inventory, so 3 shop tabs give 4 names.
        var flag = GameCanvas.w > 2 * Panel.WIDTH_PANEL;
        var blInfo = packet.Read<sbyte>();
        var num = packet.Read<byte>();
        Char.myCharz().arrItemShop = new Item[num][];
        GameCanvas.panel.shopTabName = new string[num + ((!flag) ? 1 : 0)][];
        for (var i = 0; i < GameCanvas.panel.shopTabName.Length; i++)
        {
            GameCanvas.panel.shopTabName[i] = new string[2];
        }
        if (blInfo == 2)
        {
            GameCanvas.panel.maxPageShop = new int[num];
            GameCanvas.panel.currPageShop = new int[num];
        }
        if (!flag)
        {
            GameCanvas.panel.shopTabName[num] = mResources.inventory;
        }
        for (var j = 0; j < num; j++)
        {
            // Each tab name is split on newlines. Two parts fill both lines, one part leaves the
            // second line empty, and any other count leaves the empty pair allocated above.
            var array = Res.split(LocalizationBridge.Resolve(packet.ReadString()), "\n", 0);
            if (blInfo == 2)
            {
                GameCanvas.panel.maxPageShop[j] = packet.Read<byte>();
            }
            if (array.Length == 2)
            {
                GameCanvas.panel.shopTabName[j] = array;
            }
            else if (array.Length == 1)
            {
                GameCanvas.panel.shopTabName[j][0] = array[0];
                GameCanvas.panel.shopTabName[j][1] = string.Empty;
            }
            var num2 = packet.Read<short>();
            Char.myCharz().arrItemShop[j] = new Item[num2];
            // strWantToBuy is assigned inside the loop but depends only on blInfo.
            Panel.strWantToBuy = ((blInfo == 1) ? mResources.say_wat_do_u_want_to_buy2 : mResources.say_wat_do_u_want_to_buy);
            for (int k = 0; k < num2; k++)
            {
                var num3 = packet.Read<short>();
                // Template id -1 leaves a null slot, and no further fields are read for it.
                if (num3 == -1)
                {
                    continue;
                }
                var item = new Item
                {
                    template = ItemTemplates.get(num3)
                };
                Char.myCharz().arrItemShop[j][k] = item;
                if (blInfo == 8)
                {
                    item.buyCoin = packet.Read<int>();
                    item.buyGold = packet.Read<int>();
                    item.quantity = packet.Read<int>();
                }
                else if (blInfo == 4)
                {
                    item.reason = LocalizationBridge.Resolve(packet.ReadString());
                }
                else if (blInfo == 0)
                {
                    item.buyCoin = packet.Read<int>();
                    item.buyGold = packet.Read<int>();
                }
                else if (blInfo == 1)
                {
                    item.levelRequire = packet.Read<long>();
                }
                else if (blInfo == 2)
                {
                    item.itemId = packet.Read<short>();
                    item.buyCoin = packet.Read<int>();
                    item.buyGold = packet.Read<int>();
                    item.buyType = packet.Read<sbyte>();
                    item.quantity = packet.Read<int>();
                    item.isMe = packet.Read<sbyte>();
                }
                else if (blInfo == 3)
                {
                    item.isBuySpec = true;
                    item.iconSpec = packet.Read<short>();
                    item.buySpec = packet.Read<int>();
                }
                var num4 = packet.Read<byte>();
                if (num4 != 0)
                {
                    item.itemOption = new ItemOption[num4];
                    for (var l = 0; l < item.itemOption.Length; l++)
                    {
                        // Options that read as null leave gaps in itemOption, and compare is
                        // recomputed after each option kept.
                        var itemOption = ItemOption.ReadPacket(packet);
                        if (itemOption != null)
                        {
                            item.itemOption[l] = itemOption;
                            item.compare = GameCanvas.panel.getCompare(item);
                        }
                    }
                }
                item.newItem = packet.Read<sbyte>() != 0;
                // A trailing marker of 1 adds four shorts that are passed to setPartTemp.
                if (packet.Read<sbyte>() != 1)
                {
                    continue;
                }
                item.setPartTemp(packet.Read<short>(), packet.Read<short>(), packet.Read<short>(), packet.Read<short>());
            }
        }
        // On wide screens a second panel opens beside the shop: the body tab, or the
        // setTypeKiGuiOnly view for type 2.
        if (flag)
        {
            GameCanvas.panel2 = new Panel();
            if (blInfo != 2)
            {
                GameCanvas.panel2.tabName[Panel.TYPE_BODY] = new string[1][] { new string[1] { string.Empty } };
                GameCanvas.panel2.setTypeBodyOnly();
            }
            else
            {
                GameCanvas.panel2.setTypeKiGuiOnly();
            }
            GameCanvas.panel2.show();
        }
        GameCanvas.panel.tabName[Panel.TYPE_SHOP] = GameCanvas.panel.shopTabName;
        if (blInfo == 2)
        {
            var array2 = GameCanvas.panel.tabName[Panel.TYPE_SHOP];
            // For type 2 only the first five tab names are kept on narrow screens and the first
            // four on wide ones, so the message must carry at least that many tabs.
            GameCanvas.panel.tabName[Panel.TYPE_SHOP] = ((!flag) ? new string[5][] { array2[0], array2[1], array2[2], array2[3], array2[4] } : new string[4][] { array2[0], array2[1], array2[2], array2[3] });
        }
        GameCanvas.panel.setTypeShop(blInfo);
        GameCanvas.panel.show();
    }

    /// <summary>
    /// Passes an item request result, two counts and a text to the panel, in that argument order.
    /// </summary>
    [Route("MSG", "/-43")]
    public void HandleCmd_Minus43(RaldaroClientTransport client, CmdModel packet)
    {
        var blResult = packet.Read<sbyte>();
        var blMonNeed = packet.Read<sbyte>();
        var blMonCountNeed = packet.Read<sbyte>();
        var text = packet.ReadString();
        GameCanvas.panel.itemRequest(blResult, text, blMonNeed, blMonCountNeed);
    }

    /// <summary>
    /// Loads the local player's full stat sheet in a fixed order, then optional extensions chosen
    /// by how many bytes remain.
    /// </summary>
    [Route("MSG", "/-42")]
    public void HandleCmd_Minus42(RaldaroClientTransport client, CmdModel packet)
    {
        Char.myCharz().cHPGoc = packet.Read<long>();
        Char.myCharz().cMPGoc = packet.Read<long>();
        Char.myCharz().cDamGoc = packet.Read<long>();
        Char.myCharz().cHPFull = packet.Read<long>();
        Char.myCharz().cMPFull = packet.Read<long>();
        Char.myCharz().cHP = packet.Read<long>();
        Char.myCharz().cMP = packet.Read<long>();
        Char.myCharz().cspeed = packet.Read<sbyte>();
        Char.myCharz().hpPerPoint = packet.Read<sbyte>();
        Char.myCharz().mpPerPoint = packet.Read<sbyte>();
        Char.myCharz().damPerPoint = packet.Read<sbyte>();
        Char.myCharz().cDamFull = packet.Read<long>();
        Char.myCharz().cDefull = packet.Read<long>();
        Char.myCharz().cCriticalFull = packet.Read<sbyte>();
        Char.myCharz().statPoint = packet.Read<long>();
        Char.myCharz().expForOneAdd = packet.Read<short>();
        Char.myCharz().cDefGoc = packet.Read<long>();
        Char.myCharz().cCriticalGoc = packet.Read<sbyte>();
        // Eight or more bytes mean an int crit damage followed by an int critical base that
        // replaces the sbyte read above. Four bytes mean the int crit damage alone, and two mean a
        // short crit damage.
        if (packet.RemainingBytes >= 8)
        {
            Char.myCharz().cCritDameServer = packet.Read<int>();
            Char.myCharz().cCritDameFull = Char.myCharz().cCritDameServer;
            Char.myCharz().cCriticalGoc = packet.Read<int>();
        }
        else if (packet.RemainingBytes >= 4)
        {
            Char.myCharz().cCritDameServer = packet.Read<int>();
            Char.myCharz().cCritDameFull = Char.myCharz().cCritDameServer;
        }
        else if (packet.RemainingBytes >= 2)
        {
            Char.myCharz().cCritDameServer = packet.Read<short>();
            Char.myCharz().cCritDameFull = Char.myCharz().cCritDameServer;
        }
        // The next block needs five bytes for three sbytes and the reflect short. Regen and the
        // four clamped per-point ints follow only when their bytes remain.
        if (packet.RemainingBytes >= 5)
        {
            Char.myCharz().cDmgReduceServer = packet.Read<sbyte>();
            Char.myCharz().cGiamST = Char.myCharz().cDmgReduceServer;
            Char.myCharz().cNeDonServer = packet.Read<sbyte>();
            Char.myCharz().cMaxDmgCapServer = packet.Read<sbyte>();
            Char.myCharz().cReflectServer = packet.Read<short>();
            if (packet.RemainingBytes >= 2)
            {
                Char.myCharz().cRegenIntervalServer = packet.Read<short>();
            }
            if (packet.RemainingBytes >= 16)
            {
                Char.myCharz().hpPerPoint = (short)Math.Clamp(packet.Read<int>(), 1, short.MaxValue);
                Char.myCharz().mpPerPoint = (short)Math.Clamp(packet.Read<int>(), 1, short.MaxValue);
                Char.myCharz().damPerPoint = (short)Math.Clamp(packet.Read<int>(), 1, short.MaxValue);
                Char.myCharz().defPerPoint = (short)Math.Clamp(packet.Read<int>(), 1, short.MaxValue);
            }
        }
        InfoDlg.hide();
    }

    /// <summary>
    /// Replaces the level-name table; the count is an sbyte.
    /// </summary>
    [Route("MSG", "/-41")]
    public void HandleCmd_Minus41(RaldaroClientTransport client, CmdModel packet)
    {
        var num = packet.Read<sbyte>();
        Char.myCharz().strLevel = new string[num];
        for (var i = 0; i < num; i++)
        {
            Char.myCharz().strLevel[i] = packet.ReadString();
        }
    }

    /// <summary>
    /// Rebuilds TileMap.vItemBg. Each item's id is its position in the message, and its tile
    /// offsets are sbytes widened to int.
    /// </summary>
    [Route("MSG", "/-31")]
    public void HandleCmd_Minus31(RaldaroClientTransport client, CmdModel packet)
    {
        TileMap.vItemBg.removeAllElements();
        var num = packet.Read<short>();
        for (var i = 0; i < num; i++)
        {
            var bgItem = new BgItem
            {
                id = i,
                idImage = packet.Read<short>(),
                layer = packet.Read<sbyte>(),
                dx = packet.Read<short>(),
                dy = packet.Read<short>()
            };
            var num2 = packet.Read<sbyte>();
            bgItem.tileX = new int[num2];
            bgItem.tileY = new int[num2];
            for (var j = 0; j < num2; j++)
            {
                bgItem.tileX[j] = packet.Read<sbyte>();
                bgItem.tileY[j] = packet.Read<sbyte>();
            }
            TileMap.vItemBg.addElement(bgItem);
        }
    }

    /// <summary>
    /// Branches on a leading sub-code covering local player state and updates to other characters;
    /// case 0, the largest, loads the whole character.
    /// </summary>
    [Route("MSG", "/-30")]
    public void HandleCmd_Minus30(RaldaroClientTransport client, CmdModel packet)
    {
        var blInfo = packet.Read<sbyte>();
        switch (blInfo)
        {
            // Builds the player menu for the focused character, and a count of 0 or less changes
            // nothing. menuSelect ends up holding the last id read.
            case 63:
            {
                var num = packet.Read<sbyte>();
                if (num <= 0)
                {
                    break;
                }
                GameCanvas.panel.vPlayerMenu_id.removeAllElements();
                InfoDlg.showWait();
                var vPlayerMenu = GameCanvas.panel.vPlayerMenu;
                for (var i = 0; i < num; i++)
                {
                    var text = packet.ReadString();
                    var caption = packet.ReadString();
                    var num2 = packet.Read<short>();
                    GameCanvas.panel.vPlayerMenu_id.addElement(num2 + string.Empty);
                    Char.myCharz().charFocus.menuSelect = num2;
                    vPlayerMenu.addElement(new Command(text, 11115, Char.myCharz().charFocus)
                    {
                        caption2 = caption
                    });
                }
                InfoDlg.hide();
                GameCanvas.panel.setTabPlayerMenu();
                break;
            }
            // Class change: the class is looked up in GameScr.nClasss by the sent index, and both
            // skill lists and myskill are cleared.
            case 1:
            {
                var num3 = packet.Read<sbyte>();
                Char.myCharz().nClass = GameScr.nClasss[num3];
                Char.myCharz().statPoint = packet.Read<long>();
                Char.myCharz().vSkill.removeAllElements();
                Char.myCharz().vSkillFight.removeAllElements();
                Char.myCharz().myskill = null;
                break;
            }
            case 2:
            {
                // HP and MP are refilled unless statusMe is 14 or 5. The skill lists are then
                // rebuilt from the sent ids and sorted.
                if (Char.myCharz().statusMe != 14 && Char.myCharz().statusMe != 5)
                {
                    Char.myCharz().cHP = Char.myCharz().cHPFull;
                    Char.myCharz().cMP = Char.myCharz().cMPFull;
                }
                Char.myCharz().vSkill.removeAllElements();
                Char.myCharz().vSkillFight.removeAllElements();
                var num4 = packet.Read<sbyte>();
                for (var j = 0; j < num4; j++)
                {
                    var skillTemplate = Skills.get(packet.Read<short>());
                    ClientPacketHelper.UseSkill(skillTemplate);
                }
                GameScr.gI().sortSkill();
                // While the player's info is painted, the row selection and the left and center
                // commands are cleared.
                if (GameScr.isPaintInfoMe)
                {
                    GameScr.indexRow = -1;
                    GameScr.gI().left = (GameScr.gI().center = null);
                }
                break;
            }
            case 19:
                Char.myCharz().boxSort();
                break;
            case 21:
            {
                // Moves coins from the box to the wallet by the sent amount and refreshes the
                // display string.
                var num5 = packet.Read<int>();
                Char.myCharz().xuInBox -= num5;
                Char.myCharz().xu += num5;
                Char.myCharz().xuStr = mSystem.numberTostring(Char.myCharz().xu);
                break;
            }
            case 0:
                // Full character load. The radar list, teleports, map characters, map items and
                // item timers are cleared first. Fields then follow in a fixed order: identity,
                // experience, class and skills, currencies, equipment, bag, box, head table,
                // gender avatar ids and trailing flags. An exception is logged and ends the load
                // where it failed, keeping the fields already set.
                try
                {
                    RadarScr.list = new MyVector();
                    Teleport.vTeleport.removeAllElements();
                    GameScr.vCharInMap.removeAllElements();
                    GameScr.vItemMap.removeAllElements();
                    Char.vItemTime.removeAllElements();
                    GameScr.loadImg();
                    GameScr.currentCharViewInfo = Char.myCharz();
                    Char.myCharz().charID = packet.Read<int>();
                    Char.myCharz().ctaskId = packet.Read<sbyte>();
                    Char.myCharz().cgender = packet.Read<short>();
                    Char.myCharz().head = packet.Read<short>();
                    Char.myCharz().cName = packet.ReadString();
                    Char.myCharz().cPk = packet.Read<short>();
                    Char.myCharz().cTypePk = packet.Read<short>();
                    Char.myCharz().cExp = packet.Read<long>();
                    Char.myCharz().applyCharLevelPercent();
                    // updateCaption is called here and again at the end, with the gender already
                    // known both times.
                    Service.gI().updateCaption((sbyte)Char.myCharz().cgender);
                    Char.myCharz().eff5BuffHp = packet.Read<short>();
                    Char.myCharz().eff5BuffMp = packet.Read<short>();
                    Char.myCharz().nClass = GameScr.nClasss[packet.Read<short>()];
                    Char.myCharz().vSkill.removeAllElements();
                    Char.myCharz().vSkillFight.removeAllElements();
                    // dHP and dMP copy the current cHP and cMP, which this message does not set.
                    GameScr.gI().dHP = Char.myCharz().cHP;
                    GameScr.gI().dMP = Char.myCharz().cMP;
                    var num6 = packet.Read<sbyte>();
                    var num7 = 0;
                    while (num7 < num6)
                    {
                        ClientPacketHelper.UseSkill(Skills.get(packet.Read<short>()));
                        num7++;
                    }
                    GameScr.gI().sortSkill();

                    GameScr.gI().loadSkillShortcut();
                    Char.myCharz().xu = packet.Read<long>();
                    Char.myCharz().luongKhoa = packet.Read<int>();
                    Char.myCharz().luong = packet.Read<int>();
                    Char.myCharz().xuStr = mSystem.numberTostring(Char.myCharz().xu);
                    Char.myCharz().luongStr = mSystem.numberTostring(Char.myCharz().luong);
                    Char.myCharz().luongKhoaStr = mSystem.numberTostring(Char.myCharz().luongKhoa);
                    // setDefaultPart runs after the equipment array is sized and before items are
                    // read, so items of type 0 and 1 replace the default body and leg.
                    Char.myCharz().arrItemBody = new Item[packet.Read<byte>()];
                    Char.myCharz().setDefaultPart();
                    var num8 = 0;
                    while (num8 < Char.myCharz().arrItemBody.Length)
                    {
                        var num9 = packet.Read<short>();
                        if (num9 != -1)
                        {
                            var itemTemplate = ItemTemplates.get(num9);
                            // A missing template counts as type 0, but the part is applied only
                            // when the template exists.
                            var num10 = ((itemTemplate == null) ? 0 : itemTemplate.type);
                            Char.myCharz().arrItemBody[num8] = new Item
                            {
                                template = itemTemplate,
                                quantity = packet.Read<int>(),
                                info = packet.ReadString(),
                                content = packet.ReadString()
                            };
                            var num11 = packet.Read<byte>();
                            if (num11 != 0)
                            {
                                Char.myCharz().arrItemBody[num8].itemOption = new ItemOption[num11];
                                for (var k = 0; k < num11; k++)
                                {
                                    Char.myCharz().arrItemBody[num8].itemOption[k] = ItemOption.ReadPacket(packet);
                                }
                            }
                            if (itemTemplate != null)
                            {
                                if (num10 == 0)
                                {
                                    Char.myCharz().body = itemTemplate.part;
                                }
                                else if (num10 == 1)
                                {
                                    Char.myCharz().leg = itemTemplate.part;
                                }
                            }
                        }
                        num8++;
                    }
                    Char.myCharz().checkHaveFoot();
                    Char.myCharz().checkHavePet();
                    SkillAssetPreloader.PreloadAllEquippedSkills();
                    Char.myCharz().arrItemBag = new Item[packet.Read<short>()];
                    // hpPotion sums the quantities of bag items whose template type is 6: stacks
                    // of 5 and 3 give 8.
                    GameScr.hpPotion = 0;
                    for (int l = 0; l < Char.myCharz().arrItemBag.Length; l++)
                    {
                        var templateId = packet.Read<short>();
                        if (templateId != -1)
                        {
                            var itemTemplate = ItemTemplates.get(templateId);
                            Char.myCharz().arrItemBag[l] = new Item
                            {
                                template = itemTemplate,
                                quantity = packet.Read<int>(),
                                info = packet.ReadString(),
                                content = packet.ReadString(),
                                indexUI = l
                            };
                            var num13 = packet.Read<byte>();
                            if (num13 != 0)
                            {
                                Char.myCharz().arrItemBag[l].itemOption = new ItemOption[num13];
                                for (var i = 0; i < num13; i++)
                                {
                                    var itemOption = ItemOption.ReadPacket(packet);
                                    if (itemOption != null)
                                    {
                                        Char.myCharz().arrItemBag[l].itemOption[i] = itemOption;
                                        Char.myCharz().arrItemBag[l].getCompare();
                                    }
                                }
                            }
                            if (itemTemplate != null && itemTemplate.type == 6)
                            {
                                GameScr.hpPotion += Char.myCharz().arrItemBag[l].quantity;
                            }
                        }
                    }
                    Char.myCharz().arrItemBox = new Item[packet.Read<short>()];
                    // hasUse counts the box slots that hold an item.
                    GameCanvas.panel.hasUse = 0;
                    for (int m = 0; m < Char.myCharz().arrItemBox.Length; m++)
                    {
                        var templateId = packet.Read<short>();
                        if (templateId != -1)
                        {
                            var itemTemplate = ItemTemplates.get(templateId);
                            // Box items get an option array even when the count is 0, unlike bag
                            // and equipment items.
                            Char.myCharz().arrItemBox[m] = new Item
                            {
                                template = itemTemplate,
                                quantity = packet.Read<int>(),
                                info = packet.ReadString(),
                                content = packet.ReadString(),
                                itemOption = new ItemOption[packet.Read<byte>()]
                            };
                            for (var i = 0; i < Char.myCharz().arrItemBox[m].itemOption.Length; i++)
                            {
                                var itemOption = ItemOption.ReadPacket(packet);
                                if (itemOption != null)
                                {
                                    Char.myCharz().arrItemBox[m].itemOption[i] = itemOption;
                                    Char.myCharz().arrItemBox[m].getCompare();
                                }
                            }
                            GameCanvas.panel.hasUse++;
                        }
                    }
                    Char.myCharz().statusMe = 4;
                    // Reads the "vci" value stored under the character's name; 1 or more turns
                    // isViewClanInvite on.
                    GameScr.isViewClanInvite = Rms.loadRMSInt(Char.myCharz().cName + "vci") >= 1;
                    // Head-to-avatar pairs fill two parallel arrays of equal length.
                    var num17 = packet.Read<short>();
                    Char.idHead = new short[num17];
                    Char.idAvatar = new int[num17];
                    for (int i = 0; i < num17; i++)
                    {
                        Char.idHead[i] = packet.Read<short>();
                        Char.idAvatar[i] = packet.Read<int>();
                    }
                    // Every row of info1.charId is reset to three zeros, then three avatar ids are
                    // stored for the player's gender only. When info1 is missing or the gender is
                    // out of range, the three shorts are read and discarded.
                    if (GameScr.info1 != null && GameScr.info1.charId != null)
                    {
                        for (var j = 0; j < GameScr.info1.charId.Length; j++)
                        {
                            GameScr.info1.charId[j] = new int[3];
                        }
                        var cGender = (int)Char.myCharz().cgender;
                        if (cGender >= 0 && cGender < GameScr.info1.charId.Length)
                        {
                            GameScr.info1.charId[cGender][0] = packet.Read<short>();
                            GameScr.info1.charId[cGender][1] = packet.Read<short>();
                            GameScr.info1.charId[cGender][2] = packet.Read<short>();
                        }
                        else
                        {
                            packet.Read<short>();
                            packet.Read<short>();
                            packet.Read<short>();
                        }
                    }
                    else
                    {
                        packet.Read<short>();
                        packet.Read<short>();
                        packet.Read<short>();
                    }
                    Char.myCharz().isNhapThe = packet.Read<sbyte>() == 1;
                    // deltaTime is the current time minus the sent seconds in milliseconds: 60
                    // gives now - 60000.
                    GameScr.deltaTime = mSystem.currentTimeMillis() - (long)packet.Read<int>() * 1000;
                    GameScr.isNewMember = packet.Read<sbyte>();
                    Service.gI().updateCaption((sbyte)Char.myCharz().cgender);
                    Service.gI().androidPack();
                    // Aura, set-item effect and hat ids need five bytes: a short, an sbyte and a
                    // short.
                    if (packet.RemainingBytes >= 5)
                    {
                        Char.myCharz().idAuraEff = packet.Read<short>();
                        Char.myCharz().idEff_Set_Item = packet.Read<sbyte>();
                        Char.myCharz().idHat = packet.Read<short>();
                    }
                }
                catch (Exception ex)
                {
                    GD.PrintErr("[CRITICAL HandleCmd_Minus30 Case 0 Error] " + ex);
                }
                break;
            // Refreshes the currencies and current HP and MP, then rebuilds the three display
            // strings.
            case 4:
                Char.myCharz().xu = packet.Read<long>();
                Char.myCharz().luong = packet.Read<int>();
                Char.myCharz().cHP = packet.Read<long>();
                Char.myCharz().cMP = packet.Read<long>();
                Char.myCharz().luongKhoa = packet.Read<int>();
                Char.myCharz().xuStr = mSystem.numberTostring(Char.myCharz().xu);
                Char.myCharz().luongStr = mSystem.numberTostring(Char.myCharz().luong);
                Char.myCharz().luongKhoaStr = mSystem.numberTostring(Char.myCharz().luongKhoa);
                break;
            // Shows the HP change as floating text. A gain shows "+" and the amount unless cTypePk
            // is 4, plays a sound, and fires a dart when the following pet's smallID is 5003. A
            // loss shows "-" and the amount: 100 to 150 shows +50.
            case 5:
            {
                var cHP = Char.myCharz().cHP;
                Char.myCharz().cHP = packet.Read<long>();
                if (Char.myCharz().cHP > cHP && Char.myCharz().cTypePk != 4)
                {
                    GameScr.startFlyText("+" + (Char.myCharz().cHP - cHP).ToString() + " " + mResources.HP, Char.myCharz().cx, Char.myCharz().cy - Char.myCharz().ch - 20, 0, -1, mFont.HP);
                    SoundMn.gI().HP_MPup();
                    if (Char.myCharz().petFollow != null && Char.myCharz().petFollow.smallID == 5003)
                    {
                        MonsterDart.addMonsterDart(Char.myCharz().petFollow.cmx + ((Char.myCharz().petFollow.dir != 1) ? (-10) : 10), Char.myCharz().petFollow.cmy + 10, true, -1L, -1L, Char.myCharz(), 29);
                    }
                }
                else if (Char.myCharz().cHP < cHP)
                {
                    GameScr.startFlyText("-" + (cHP - Char.myCharz().cHP).ToString() + " " + mResources.HP, Char.myCharz().cx, Char.myCharz().cy - Char.myCharz().ch - 20, 0, -1, mFont.HP);
                }
                GameScr.gI().dHP = Char.myCharz().cHP;
                break;
            }
            case 6:
            {
                // MP updates are ignored while statusMe is 14 or 5. Gains and losses show the same
                // way as HP, and the dart fires for pet smallID 5001.
                if (Char.myCharz().statusMe == 14 || Char.myCharz().statusMe == 5)
                {
                    break;
                }
                var cMP = Char.myCharz().cMP;
                Char.myCharz().cMP = packet.Read<long>();
                if (Char.myCharz().cMP > cMP)
                {
                    GameScr.startFlyText("+" + (Char.myCharz().cMP - cMP).ToString() + " " + mResources.KI, Char.myCharz().cx, Char.myCharz().cy - Char.myCharz().ch - 23, 0, -2, mFont.MP);
                    SoundMn.gI().HP_MPup();
                    if (Char.myCharz().petFollow != null && Char.myCharz().petFollow.smallID == 5001)
                    {
                        MonsterDart.addMonsterDart(Char.myCharz().petFollow.cmx + ((Char.myCharz().petFollow.dir != 1) ? (-10) : 10), Char.myCharz().petFollow.cmy + 10, true, -1L, -1L, Char.myCharz(), 29);
                    }
                }
                else if (Char.myCharz().cMP < cMP)
                {
                    GameScr.startFlyText("-" + (cMP - Char.myCharz().cMP).ToString() + " " + mResources.KI, Char.myCharz().cx, Char.myCharz().cy - Char.myCharz().ch - 23, 0, -2, mFont.MP);
                }
                GameScr.gI().dMP = Char.myCharz().cMP;
                break;
            }
            case 7:
            {
                // Full appearance of another character. Clan id -2 marks it as a copy, and the
                // common fields come from ReadCharInfo. With the five-byte tail, a bag id of 201
                // or more adds the bag effect; otherwise effect 201 is removed.
                var ch = GameScr.findCharInMap(packet.Read<int>());
                if (ch == null)
                {
                    break;
                }
                ch.clanID = packet.Read<int>();
                if (ch.clanID == -2)
                {
                    ch.isCopy = true;
                }
                ClientPacketHelper.ReadCharInfo(ch, packet);
                if (packet.RemainingBytes >= 5)
                {
                    ch.idAuraEff = packet.Read<short>();
                    ch.idEff_Set_Item = packet.Read<sbyte>();
                    ch.idHat = packet.Read<short>();
                    if (ch.bag >= 201)
                    {
                        ch.addEffChar(new Effect(ch.bag, ch, 2, -1, 10, 1)
                        {
                            typeEff = 5
                        });
                    }
                    else
                    {
                        ch.removeEffChar(0, 201);
                    }
                }
                break;
            }
            case 8:
            {
                var ch = GameScr.findCharInMap(packet.Read<int>());
                if (ch == null)
                {
                    break;
                }
                ch.cspeed = packet.Read<sbyte>();
                break;
            }
            // Sets HP and max HP of a character in the map; unlike sub-codes 13 and 14, the local
            // player is not matched here.
            case 9:
            {
                var ch = GameScr.findCharInMap(packet.Read<int>());
                if (ch == null)
                {
                    break;
                }
                ch.cHP = packet.Read<long>();
                ch.cHPFull = packet.Read<long>();
                break;
            }
            // Sub-codes 10, 11 and 12 share the HP and buff fields, then set weapon, body or leg;
            // a value of -1 restores that part's default.
            case 10:
            {
                var ch = GameScr.findCharInMap(packet.Read<int>());
                if (ch == null)
                {
                    break;
                }
                ch.cHP = packet.Read<long>();
                ch.cHPFull = packet.Read<long>();
                ch.eff5BuffHp = packet.Read<short>();
                ch.eff5BuffMp = packet.Read<short>();
                ch.wp = packet.Read<short>();
                if (ch.wp != -1)
                {
                    break;
                }
                ch.setDefaultWeapon();
                break;
            }
            case 11:
            {
                var ch = GameScr.findCharInMap(packet.Read<int>());
                if (ch == null)
                {
                    break;
                }
                ch.cHP = packet.Read<long>();
                ch.cHPFull = packet.Read<long>();
                ch.eff5BuffHp = packet.Read<short>();
                ch.eff5BuffMp = packet.Read<short>();
                ch.body = packet.Read<short>();
                if (ch.body != -1)
                {
                    break;
                }
                ch.setDefaultBody();
                break;
            }
            case 12:
            {
                var ch = GameScr.findCharInMap(packet.Read<int>());
                if (ch == null)
                {
                    break;
                }
                ch.cHP = packet.Read<long>();
                ch.cHPFull = packet.Read<long>();
                ch.eff5BuffHp = packet.Read<short>();
                ch.eff5BuffMp = packet.Read<short>();
                ch.leg = packet.Read<short>();
                if (ch.leg != -1)
                {
                    break;
                }
                ch.setDefaultLeg();
                break;
            }
            case 13:
            {
                var charId = packet.Read<int>();
                var ch = ((charId != Char.myCharz().charID) ? GameScr.findCharInMap(charId) : Char.myCharz());
                if (ch == null)
                {
                    break;
                }
                ch.cHP = packet.Read<long>();
                ch.cHPFull = packet.Read<long>();
                ch.eff5BuffHp = packet.Read<short>();
                ch.eff5BuffMp = packet.Read<short>();
                break;
            }
            // HP update with optional extras. Each long is read only while eight bytes remain, and
            // the level short needs two.
            case 14:
            {
                var charId = packet.Read<int>();
                var ch = ((charId != Char.myCharz().charID) ? GameScr.findCharInMap(charId) : Char.myCharz());
                if (ch == null)
                {
                    break;
                }
                ch.cHP = packet.Read<long>();
                var blType = packet.Read<sbyte>();
                // Type 1 plays server effects 11 and 104; type 2 plays an injury.
                if (blType == 1)
                {
                    ServerEffect.addServerEffect(11, ch, 5);
                    ServerEffect.addServerEffect(104, ch, 4);
                }
                else if (blType == 2)
                {
                    ch.doInjure();
                }
                if (packet.RemainingBytes >= 8)
                {
                    ch.cHPFull = packet.Read<long>();
                }
                if (packet.RemainingBytes >= 8)
                {
                    ch.cMP = packet.Read<long>();
                }
                if (packet.RemainingBytes >= 8)
                {
                    ch.cMPFull = packet.Read<long>();
                }
                if (packet.RemainingBytes >= 8)
                {
                    ch.cExp = packet.Read<long>();
                    ch.applyCharLevelPercent();
                }
                if (packet.RemainingBytes >= 2)
                {
                    ch.clevel = packet.Read<short>();
                }
                // The new exp and level are copied to the first party entry whose name matches,
                // ignoring leading $ and # marks, surrounding whitespace and case: "#Ally "
                // matches "ally".
                if (Char.companionParty != null && Char.companionParty.Count > 0)
                {
                    var charName = (ch.cName ?? "").TrimStart('$', '#').Trim();
                    for (int i = 0; i < Char.companionParty.Count; i++)
                    {
                        var comp = Char.companionParty[i];
                        if (comp != null)
                        {
                            var compName = (comp.name ?? "").TrimStart('$', '#').Trim();
                            if (!string.IsNullOrEmpty(charName) && !string.IsNullOrEmpty(compName))
                            {
                                if (string.Equals(charName, compName, StringComparison.OrdinalIgnoreCase))
                                {
                                    comp.exp = ch.cExp;
                                    comp.level = ch.clevel;
                                    break;
                                }
                            }
                        }
                    }
                }

                // When the name also matches the companion, its HP, MP, exp and level are copied
                // over and its level percent recomputed.
                if (Char.myPetz() == null)
                    break;
                var targetName = (ch.cName ?? "").TrimStart('$', '#').Trim();
                var petName = (Char.myPetz().cName ?? "").TrimStart('$', '#').Trim();
                bool isNameMatch = !string.IsNullOrEmpty(targetName) && !string.IsNullOrEmpty(petName) && string.Equals(targetName, petName, StringComparison.OrdinalIgnoreCase);

                if (!isNameMatch)
                    break;
                Char.myPetz().cHP = ch.cHP;
                Char.myPetz().cHPFull = ch.cHPFull;
                Char.myPetz().cMP = ch.cMP;
                Char.myPetz().cMPFull = ch.cMPFull;
                Char.myPetz().cExp = ch.cExp;
                Char.myPetz().clevel = ch.clevel;
                Char.myPetz().applyCharLevelPercent();
                break;
            }
            // Revives another character at the sent position with statusMe 1 and cp3 3, and plays
            // effect 109.
            case 15:
            {
                var ch = GameScr.findCharInMap(packet.Read<int>());
                if (ch == null)
                {
                    break;
                }
                ch.cHP = packet.Read<long>();
                ch.cMP = packet.Read<long>();
                ch.cx = packet.Read<short>();
                ch.cy = packet.Read<short>();
                ch.statusMe = 1;
                ch.cp3 = 3;
                ServerEffect.addServerEffect(109, ch, 2);
                break;
            }
            // PK type change. On a map where TileMap.isVoDaiMap() holds, starVS runs first. For
            // the local player, NPC and item focus are cleared, and the mob focus only if it can
            // no longer be attacked. Another character whose status now allows attacking becomes
            // the player's focus.
            case 35:
            {
                var charId = packet.Read<int>();
                if (TileMap.isVoDaiMap())
                {
                    GameScr.gI().starVS();
                }
                if (charId == Char.myCharz().charID)
                {
                    Char.myCharz().cTypePk = packet.Read<short>();
                    if (GameScr.gI().isVS() && Char.myCharz().cTypePk != 0)
                    {
                        GameScr.gI().starVS();
                    }
                    Char.myCharz().npcFocus = null;
                    if (!GameScr.gI().isMeCanAttackMob(Char.myCharz().mobFocus))
                    {
                        Char.myCharz().mobFocus = null;
                    }
                    Char.myCharz().itemFocus = null;
                    break;
                }
                var ch2 = GameScr.findCharInMap(charId);
                if (ch2 != null)
                {
                    ch2.cTypePk = packet.Read<short>();
                    if (ch2.isAttacPlayerStatus())
                    {
                        Char.myCharz().charFocus = ch2;
                    }
                }
                break;
            }
            // Reads a named list of shorts and routes it by exact name "KSkill", "OSkill" or
            // "CSkill". A count of 0 or less passes null, and any other name is ignored.
            case 61:
            {
                var blSkillName = packet.ReadString();
                var num21 = packet.Read<int>();
                var array = ((num21 > 0) ? new short[num21] : null);
                for (var c = 0; c < num21; c++)
                {
                    array[c] = packet.Read<short>();
                }
                if (blSkillName.Equals("KSkill"))
                {
                    GameScr.gI().onKSkill(array);
                }
                else if (blSkillName.Equals("OSkill"))
                {
                    GameScr.gI().onOSkill(array);
                }
                else if (blSkillName.Equals("CSkill"))
                {
                    GameScr.gI().onCSkill(array);
                }
                break;
            }
            // Learns a skill; templates 0, 14 and 28 are added without the learned-skill message.
            case 23:
            {
                var templateId = packet.Read<short>();
                var skill = Skills.get(templateId);
                ClientPacketHelper.UseSkill(skill);
                switch (templateId)
                {
                    case 0:
                    case 14:
                    case 28:
                        break;
                    default:
                        GameScr.info1.addInfo(mResources.LEARN_SKILL + " " + skill.template.name);
                        break;
                }
                break;
            }
            case 62:
            {
                HandleUpdateSkillSub(packet);
                break;
            }
            // Sub-codes 62, 125, 126 and 127 go to the private helpers below, which read the rest
            // of the packet themselves.
            case 125:
            {
                HandleHotReloadMapPatch(packet);
                break;
            }
            case 126:
            {
                HandleSyncRegisteredAccount(packet);
                break;
            }
            case 127:
            {
                HandleI18nSync(packet);
                break;
            }
        }
    }

    /// <summary>
    /// Server-pushed localization update for /-30 sub=127. Wire layout:
    ///   sbyte subType   1=full, 2=delta
    /// subType=1 full:
    ///   int   version
    ///   int   jsonSize
    ///   bytes json
    /// subType=2 delta:
    ///   sbyte op        0=upsert, 1=delete
    ///   int   beforeVersion
    ///   ushort section  LocalizationSections value
    ///   utf   key
    ///   utf   text      (empty for delete)
    ///   sbyte paramCount
    ///   utf[] params
    /// </summary>
    private static void HandleI18nSync(CmdModel packet)
    {
        // A message with no bytes after the sub-code is ignored.
        if (packet.RemainingBytes < 1)
        {
            return;
        }
        var subType = packet.Read<sbyte>();
        // A full sync needs eight bytes for version and size. The body must be positive and fit in
        // what remains; otherwise nothing is written.
        if (subType == 1 && packet.RemainingBytes >= 8)
        {
            var version = packet.Read<int>();
            var size = packet.Read<int>();
            if (size <= 0 || packet.RemainingBytes < size)
            {
                return;
            }
            var bytes = packet.ReadBytes(size).ToArray();
            // The JSON is written to the config path before the cache is reloaded from it, so the
            // reload sees the new file.
            Infrastructure.GodotAdapters.Resources.WriteConfigBytes("configs/i18n/i18n.json", bytes);
            RALDARO.ClientNew.Localization.LocalizationBridge.TryLoadCachedI18n();
            GD.Print($"[I18N] Synced full i18n.json v{version} ({size} bytes).");
            return;
        }
        // A delta needs seven bytes for op, version and section. The parameter count is optional;
        // when absent it is 0 and the parameter array is empty.
        if (subType == 2 && packet.RemainingBytes >= 7)
        {
            var op = packet.Read<sbyte>();
            var beforeVersion = packet.Read<int>();
            var section = packet.Read<ushort>();
            var key = packet.ReadString();
            var text = packet.ReadString();
            var paramCount = packet.RemainingBytes >= 1 ? packet.Read<sbyte>() : (sbyte)0;
            var paramsArr = paramCount > 0 ? new string[paramCount] : Array.Empty<string>();
            for (var i = 0; i < paramCount; i++)
            {
                paramsArr[i] = packet.ReadString();
            }
            // op and beforeVersion are passed on unchanged, and LocalizationBridge applies or
            // rejects the entry.
            RALDARO.ClientNew.Localization.LocalizationBridge.ApplyPulledEntry(
                op, beforeVersion, section, key, text, paramsArr);
        }
    }

    /// <summary>
    /// Updates a skill after progress or an upgrade. The flag byte is optional and defaults to -1:
    /// 0 sets experience and points, 1 requests twenty image paths, and -1 puts the upgraded skill
    /// into each list that holds it.
    /// </summary>
    private static void HandleUpdateSkillSub(CmdModel packet)
    {
        var skillTemplateId = packet.Read<short>();
        var specialSkillFlag = packet.RemainingBytes >= 1 ? packet.Read<sbyte>() : (sbyte)-1;
        if (specialSkillFlag == 0)
        {
            var curExp = packet.Read<short>();
            // withSpecialSkill picks the targets: 1 updates only the companion, 0 only the player,
            // and any other value, including the default -1, updates both.
            var withSpecialSkill = packet.RemainingBytes >= 1 ? packet.Read<sbyte>() : (sbyte)-1;
            var point = packet.RemainingBytes >= 1 ? packet.Read<sbyte>() : (sbyte)-1;
            var targetSkill = Skills.get(skillTemplateId);
            // A point value of 0 or less keeps the existing points.
            if (targetSkill != null && point > 0)
            {
                targetSkill.point = point;
            }
            if (withSpecialSkill != 1)
            {
                for (var i = 0; i < Char.myCharz().vSkill.size(); i++)
                {
                    var skill = (Skill)Char.myCharz().vSkill.elementAt(i);
                    // A player skill matches by skill id, or by the same template and point as the
                    // looked-up skill; only the first match is changed.
                    if (skill.skillId == skillTemplateId || (targetSkill != null && skill.template != null && skill.template.id == targetSkill.template.id && skill.point == targetSkill.point))
                    {
                        skill.curExp = curExp;
                        if (point > 0)
                        {
                            skill.point = point;
                        }
                        break;
                    }
                }
            }
            if (withSpecialSkill != 0)
            {
                if (Char.myPetz()?.arrPetSkill != null)
                {
                    for (var i = 0; i < Char.myPetz().arrPetSkill.Length; i++)
                    {
                        var skill = Char.myPetz().arrPetSkill[i];
                        if (skill == null)
                        {
                            continue;
                        }
                        // Companion skills match by skill id or by template alone, without the
                        // point check.
                        if (skill.skillId == skillTemplateId || (targetSkill != null && skill.template != null && skill.template.id == targetSkill.template.id))
                        {
                            skill.curExp = curExp;
                            if (point > 0)
                            {
                                skill.point = point;
                            }
                            break;
                        }
                    }
                }

                // Templates 24, 25 and 26 also become the companion's bookSkill, with the same
                // experience and points applied.
                if (targetSkill != null && (targetSkill.template?.id is 24 or 25 or 26) && Char.myPetz() != null)
                {
                    Char.myPetz().bookSkill = targetSkill;
                    Char.myPetz().bookSkill.curExp = curExp;
                    if (point > 0)
                    {
                        Char.myPetz().bookSkill.point = point;
                    }
                }
            }
            return;
        }
        if (specialSkillFlag == 1)
        {
            var imgId = packet.Read<sbyte>();
            for (var i = 0; i < Char.myCharz().vSkill.size(); i++)
            {
                var skill = (Skill)Char.myCharz().vSkill.elementAt(i);
                if (skill.skillId == skillTemplateId)
                {
                    // Twenty frame paths, indexes 0 to 19, are requested for the matched skill's
                    // template and image id, such as "Skills_7_2_0" to "Skills_7_2_19".
                    for (var j = 0; j < 20; j++)
                    {
                        ImgByName.getImagePath("Skills_" + skill.template.id + "_" + imgId + "_" + j, ImgByName.hashImagePath);
                    }
                    break;
                }
            }
            return;
        }
        if (specialSkillFlag == -1)
        {
            // The new instance from Skills.get replaces the first skill with the same template id
            // in vSkill, vSkillFight, onScreenSkill and keySkill, and myskill too if it matches,
            // before the upgrade message is shown.
            var skill = Skills.get(skillTemplateId);
            for (var i = 0; i < Char.myCharz().vSkill.size(); i++)
            {
                if (((Skill)Char.myCharz().vSkill.elementAt(i)).template.id == skill.template.id)
                {
                    Char.myCharz().vSkill.setElementAt(skill, i);
                    break;
                }
            }
            for (var i = 0; i < Char.myCharz().vSkillFight.size(); i++)
            {
                if (((Skill)Char.myCharz().vSkillFight.elementAt(i)).template.id == skill.template.id)
                {
                    Char.myCharz().vSkillFight.setElementAt(skill, i);
                    break;
                }
            }
            for (var i = 0; i < GameScr.onScreenSkill.Length; i++)
            {
                if (GameScr.onScreenSkill[i] != null && GameScr.onScreenSkill[i].template.id == skill.template.id)
                {
                    GameScr.onScreenSkill[i] = skill;
                    break;
                }
            }
            for (var i = 0; i < GameScr.keySkill.Length; i++)
            {
                if (GameScr.keySkill[i] != null && GameScr.keySkill[i].template.id == skill.template.id)
                {
                    GameScr.keySkill[i] = skill;
                    break;
                }
            }
            if (Char.myCharz().myskill?.template.id == skill.template.id)
            {
                Char.myCharz().myskill = skill;
            }
            GameScr.info1.addInfo(mResources.hasJustUpgrade1 + skill.template.name + mResources.hasJustUpgrade2 + skill.point);
        }
    }

    /// <summary>
    /// Stores credentials pushed by the server. The login fields are filled when the login screen
    /// exists, the values are saved under "acc" and "pass" where /-102 reads them, and the "userAo"
    /// entry for the selected server index is deleted.
    /// </summary>
    private static void HandleSyncRegisteredAccount(CmdModel packet)
    {
        var username = packet.ReadString();
        var password = packet.ReadString();
        if (GameCanvas.loginScr != null)
        {
            GameCanvas.loginScr.isLogin2 = false;
            GameCanvas.loginScr.tfUser?.setText(username);
            GameCanvas.loginScr.tfPass?.setText(password);
        }
        Rms.saveRMSString("acc", username);
        Rms.saveRMSString("pass", password);
        Rms.DeleteStorage("userAo" + ServerListScreen.ipSelect.ToString());
    }

    /// <summary>
    /// Applies a runtime map patch sent by the server. When the patched map is the
    /// one currently loaded, the tile map, background items, map extras, waypoints,
    /// NPCs and monsters are rebuilt or removed in place; otherwise the data is read
    /// and discarded.
    /// </summary>
    private static void HandleHotReloadMapPatch(CmdModel packet)
    {
        // flags is a bit set: 1 tiles, 2 background items, 4 map extras, 8 waypoints and NPCs, 16
        // monsters. Sections appear in that order when their bit is set. Each is read in full even
        // when loaded is false, so the next section starts at the right byte.
        var mapId = packet.Read<int>();
        var flags = packet.Read<byte>();
        var loaded = GameScr.isLoadAllData && TileMap.mapID == mapId;
        string dirPatch = null;
        string evtPatch = null;
        // Section 1: tile map
        if ((flags & 1) != 0)
        {
            var tileId = packet.Read<int>();
            var bgId = packet.Read<int>();
            var bgType = packet.Read<int>();
            var mapBytes = packet.ReadByteArray();
            if (loaded && mapBytes.Length >= 4)
            {
                // The tile blob is big-endian: width and height as ushorts, then width*height tile
                // ids, then an optional type table of the same length. A 3x2 map needs 4 + 12
                // bytes for tiles and 12 more for types.
                var off = 0;
                var tmw = BinaryPrimitives.ReadUInt16BigEndian(mapBytes.Slice(off, 2)); off += 2;
                var tmh = BinaryPrimitives.ReadUInt16BigEndian(mapBytes.Slice(off, 2)); off += 2;
                var size = tmw * tmh;
                var maps = new int[size];
                // Tile reading stops at the end of the blob, so a short blob leaves the remaining
                // tiles at 0.
                for (var k = 0; k < size && off + 2 <= mapBytes.Length; k++, off += 2)
                {
                    maps[k] = BinaryPrimitives.ReadUInt16BigEndian(mapBytes.Slice(off, 2));
                }
                // Types array may be empty (all zeros) in the patch.
                var types = new int[size];
                // Types are read only when the whole table fits; a partial table is ignored.
                if (off + size * 2 <= mapBytes.Length)
                {
                    for (var k = 0; k < size; k++, off += 2)
                    {
                        types[k] = BinaryPrimitives.ReadUInt16BigEndian(mapBytes.Slice(off, 2));
                    }
                }
                // Capture background change before TileMap fields are updated.
                var bgChanged = TileMap.lastBgID != bgId || TileMap.lastType != bgType;
                var tileChanged = TileMap.tileID != tileId;

                TileMap.tileID = tileId;
                TileMap.bgID = bgId;
                TileMap.bgType = bgType;
                TileMap.tmw = tmw;
                TileMap.tmh = tmh;
                TileMap.maps = maps;
                TileMap.types = types;

                // The main tile sheet is reloaded only when the tile set changed, while loadMap
                // runs each time with the new arrays.
                if (tileChanged)
                {
                    TileMap.loadMainTile();
                }
                TileMap.loadMap(tileId);

                // Re-create the background only when it actually changed.
                if (bgChanged && bgId != -1)
                {
                    // lastBgID is reset to -1 before loadBG, and a background id of -1 never
                    // triggers a reload.
                    TileMap.lastBgID = -1;
                    GameCanvas.loadBG(bgId);
                }

                // Camera limits follow the new size: with 60 columns, a tile size of 24 and a
                // 400-pixel view, cmxLim is 59*24-400 = 1016. The camera and its target are then
                // clamped, x to at least 24 and y to at least 0, then to the limits.
                GameScr.cmxLim = (TileMap.tmw - 1) * TileMap.size - GameScr.gW;
                GameScr.cmyLim = (TileMap.tmh - 1) * TileMap.size - GameScr.gH;
                if (GameScr.cmx < 24) { GameScr.cmx = GameScr.cmtoX = 24; }
                if (GameScr.cmx > GameScr.cmxLim) { GameScr.cmx = GameScr.cmtoX = GameScr.cmxLim; }
                if (GameScr.cmy < 0) { GameScr.cmy = GameScr.cmtoY = 0; }
                if (GameScr.cmy > GameScr.cmyLim) { GameScr.cmy = GameScr.cmtoY = GameScr.cmyLim; }
            }
        }
        // Section 2: bg items
        if ((flags & 2) != 0)
        {
            var count = packet.Read<short>();
            // Background items are applied unless low graphics are on, except on maps where
            // TileMap.isVoDaiMap() holds and on map ids 45 to 48.
            var lowGfx = GameCanvas.lowGraphic && TileMap.isVoDaiMap();
            var dark47 = !GameCanvas.lowGraphic || lowGfx || TileMap.mapID == 45 || TileMap.mapID == 46 || TileMap.mapID == 47 || TileMap.mapID == 48;
            if (loaded && dark47)
            {
                // The current items and the new-key list are emptied first, and at zoom 1 the
                // image hash table is cleared too.
                TileMap.vCurrItem.removeAllElements();
                if (mGraphics.zoomLevel == 1)
                {
                    BgItem.clearHashTable();
                }
                BgItem.vKeysNew.removeAllElements();
            }
            for (var i = 0; i < count; i++)
            {
                var id = packet.Read<short>();
                var bgX = packet.Read<short>();
                var bgY = packet.Read<short>();
                if (loaded && dark47)
                {
                    var item = TileMap.getBIById(id);
                    var newItem = new BgItem
                    {
                        id = id,
                        idImage = (item != null ? item.idImage : ((short)((id < 456) ? id : (346 + id - 456)))),
                        dx = ((item != null) ? item.dx : ((short)0)),
                        dy = ((item != null) ? item.dy : ((short)0)),
                        layer = (item != null) ? item.layer : ((sbyte)0),
                        x = bgX,
                        y = bgY
                    };
                    if (TileMap.isExistMoreOne(newItem.id))
                    {
                        // Items that appear more than once alternate their flip by position, 2 for
                        // odd and 0 for even indexes, except on map 45, where none is flipped.
                        newItem.trans = ((i % 2 != 0) ? 2 : 0);
                        if (TileMap.mapID == 45)
                        {
                            newItem.trans = 0;
                        }
                    }
                    if (!BgItem.imgNew.containsKey(newItem.idImage + string.Empty))
                    {
                        // At zoom 1 images load from the packaged path; at other zooms the Rms
                        // cache is tried first.
                        if (mGraphics.zoomLevel == 1)
                        {
                            var image = GameCanvas.loadImage("/mapBackGround/" + newItem.idImage + ".png");
                            if (image == null)
                            {
                                image = Image.createRGBImage(new int[1], 1, 1, true);
                                Service.gI().getBgTemplate(newItem.idImage);
                            }
                            BgItem.imgNew.put(newItem.idImage + string.Empty, image);
                        }
                        else
                        {
                            var needReload = false;
                            var data = Rms.loadRMS("bgItem_" + newItem.idImage);
                            if (data != null)
                            {
                                // Cached data is stale when its byte length modulo 127 differs
                                // from the version byte for that image. 1000 bytes give 111, so
                                // version 111 keeps the cache and any other version reloads.
                                if (BgItem.newSmallVersion != null && newItem.idImage >= 0 && newItem.idImage < BgItem.newSmallVersion.Length && data.Length % 127 != BgItem.newSmallVersion[newItem.idImage])
                                {
                                    needReload = true;
                                }
                                if (!needReload)
                                {
                                    var decoded = Image.createImage(data, 0, data.Length);
                                    if (decoded != null)
                                    {
                                        BgItem.imgNew.put(newItem.idImage + string.Empty, decoded);
                                    }
                                    else
                                    {
                                        needReload = true;
                                    }
                                }
                            }
                            else
                            {
                                needReload = true;
                            }
                            if (needReload)
                            {
                                var image2 = GameCanvas.loadImage("/mapBackGround/" + newItem.idImage + ".png");
                                if (image2 == null)
                                {
                                    // When the image cannot be loaded, a 1x1 image is stored and
                                    // the template is requested from the server.
                                    image2 = Image.createRGBImage(new int[1], 1, 1, true);
                                    Service.gI().getBgTemplate(newItem.idImage);
                                }
                                BgItem.imgNew.put(newItem.idImage + string.Empty, image2);
                            }
                        }
                        // Newly loaded keys are recorded in vKeysLast, and each key this map uses
                        // is added once to vKeysNew.
                        BgItem.vKeysLast.addElement(newItem.idImage + string.Empty);
                    }
                    if (!BgItem.isExistKeyNews(newItem.idImage + string.Empty))
                    {
                        BgItem.vKeysNew.addElement(newItem.idImage + string.Empty);
                    }
                    newItem.changeColor();
                    TileMap.vCurrItem.addElement(newItem);
                }
            }
            if (loaded && dark47)
            {
                // Images whose keys are in vKeysLast but not in vKeysNew are dropped with their
                // blend1 and blend3 variants. keyIdx steps back after each removal so the key that
                // shifts into its place is not skipped.
                for (int keyIdx = 0; keyIdx < BgItem.vKeysLast.size(); keyIdx++)
                {
                    var key = (string)BgItem.vKeysLast.elementAt(keyIdx);
                    if (!BgItem.isExistKeyNews(key))
                    {
                        BgItem.imgNew.remove(key);
                        if (BgItem.imgNew.containsKey(key + "blend1"))
                        {
                            BgItem.imgNew.remove(key + "blend1");
                        }
                        if (BgItem.imgNew.containsKey(key + "blend3"))
                        {
                            BgItem.imgNew.remove(key + "blend3");
                        }
                        BgItem.vKeysLast.removeElementAt(keyIdx);
                        keyIdx--;
                    }
                }
            }
            // Animation, prop and event metadata that belongs to the new background.
            var bgAnimsRaw = packet.ReadString();
            var bgPropsRaw = packet.ReadString();
            var bgEventsRaw = packet.ReadString();
            if (loaded && dark47)
            {
                // The three metadata strings are read in every case but applied only when the
                // items were rebuilt.
                ClientPacketHelper.KeyValueAction("bganim", bgAnimsRaw);
                ClientPacketHelper.KeyValueAction("bgprops", bgPropsRaw);
                ClientPacketHelper.KeyValueAction("bgevents", bgEventsRaw);
            }
        }
        // Section 3: map extras (npcdir / npcevents).
        // Clear any per-map static effects from the previous map so they don't
        // linger as ghost sprites after a map transition.
        if ((flags & 4) != 0)
        {
            var npcDirValue = packet.ReadString();
            if (loaded)
            {
                dirPatch = npcDirValue;
                // Going from the end backwards keeps the remaining indexes valid while static map
                // effects are removed.
                for (var i = EffecMn.vEff.size() - 1; i >= 0; i--)
                {
                    var eff = EffecMn.vEff.elementAt(i) as Effect;
                    if (eff != null && eff.isMapStaticEff)
                    {
                        EffecMn.vEff.removeElementAt(i);
                    }
                }
            }
            var count = packet.Read<short>();
            for (var i = 0; i < count; i++)
            {
                var key = packet.ReadString();
                var value = packet.ReadString();
                if (loaded)
                {
                    // npcdir and npcevents are held until the NPCs exist in section 4, and any
                    // other key applies at once. A later "npcdir" key replaces the value from the
                    // fixed field.
                    if (key == "npcdir") dirPatch = value;
                    else if (key == "npcevents") evtPatch = value;
                    else ClientPacketHelper.KeyValueAction(key, value);
                }
            }
        }
        // Section 4: waypoints + NPC.
        if ((flags & 8) != 0)
        {
            var wpCount = packet.Read<short>();
            if (loaded)
            {
                TileMap.vGo.removeAllElements();
            }
            for (var i = 0; i < wpCount; i++)
            {
                var xMin = packet.Read<short>();
                var yMin = packet.Read<short>();
                var xMax = packet.Read<short>();
                var yMax = packet.Read<short>();
                var status = packet.ReadBool();
                var isOffline = packet.ReadBool();
                var name = packet.ReadString();
                if (loaded)
                {
                    new Waypoint(xMin, yMin, xMax, yMax, status, isOffline, name);
                }
            }
            // NPC
            var ngCount = packet.Read<short>();
            if (loaded)
            {
                GameScr.vNpc.removeAllElements();
                GameScr.gI().magicTree = null;
            }
            for (var i = 0; i < ngCount; i++)
            {
                var npcStatus = packet.Read<short>();
                var cx = packet.Read<short>();
                var cy = packet.Read<short>();
                var templateId = packet.Read<short>();
                var avatar = packet.Read<int>();
                if (loaded)
                {
                    // Template 4 becomes the magic tree, stored in GameScr and followed by a
                    // magicTree(2) request; other NPCs are placed at cy + 3.
                    if (templateId == 4)
                    {
                        GameScr.gI().magicTree = new MagicTree(i, npcStatus, cx, cy, templateId, avatar);
                        Service.gI().magicTree(2);
                        GameScr.vNpc.addElement(GameScr.gI().magicTree);
                    }
                    else
                    {
                        GameScr.vNpc.addElement(new Npc(i, npcStatus, cx, cy + 3, templateId, avatar));
                    }
                }
            }
            // Apply the npcdir / npcevents overrides from section 3 once the NPCs exist.
            if (loaded)
            {
                // The held npcdir and npcevents values are applied only here, so they take effect
                // only when section 4 is present as well.
                if (dirPatch != null)
                {
                    ClientPacketHelper.KeyValueAction("npcdir", dirPatch);
                }
                if (evtPatch != null)
                {
                    ClientPacketHelper.KeyValueAction("npcevents", evtPatch);
                }
            }
        }
        // Section 5: monsters
        if ((flags & 16) != 0)
        {
            var monsterCount = packet.Read<short>();
            // Remove existing non-me monsters before loading new ones.
            if (loaded)
            {
                // Only mobs that are not summoned by characters are removed, going backwards;
                // mobMe entries stay.
                for (int i = GameScr.vMob.size() - 1; i >= 0; i--)
                {
                    var existing = GameScr.vMob.elementAt(i) as Mob;
                    if (existing != null && !existing.isMobMe)
                    {
                        GameScr.vMob.removeElementAt(i);
                    }
                }
            }
            for (var i = 0; i < monsterCount; i++)
            {
                bool isNPC = packet.ReadBool();
                bool isAttack = packet.ReadBool();
                bool isFromDead = packet.ReadBool();
                bool isBlind = packet.ReadBool();
                bool isDontMove = packet.ReadBool();
                var templateId = packet.Read<short>();
                var status = packet.Read<short>();
                var hp = packet.Read<long>();
                int levelBoss = packet.Read<int>();
                long maxHp = packet.Read<long>();
                var x = packet.Read<short>();
                var y = packet.Read<short>();
                var level = packet.Read<short>();
                var bossState = packet.Read<short>();
                // Each monster's index in the message becomes its id, and its shadow position
                // starts at its spawn. Bosses are added as NewBoss objects built from the parsed
                // values.
                var monster = new Mob(i, isNPC, isAttack, isFromDead, isBlind, isDontMove, templateId, status, hp, levelBoss, maxHp, x, y, level, bossState);
                monster.xSd = monster.x;
                monster.ySd = monster.y;
                monster.isBoss = packet.ReadBool();

                if (loaded)
                {
                    if (monster.isBoss)
                    {
                        GameScr.vMob.addElement(new NewBoss(i, (short)monster.x, (short)monster.y, monster.templateId, monster.hp, monster.maxHp, monster.sys));
                    }
                    else
                    {
                        GameScr.vMob.addElement(monster);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Revives the local player. A pending position in wdx and wdy is applied and cleared first,
    /// but only when either is non-zero, so 0,0 means no position is pending.
    /// </summary>
    [Route("MSG", "/-16")]
    public void HandleCmd_Minus16(RaldaroClientTransport client, CmdModel packet)
    {
        if (Char.myCharz().wdx != 0 || Char.myCharz().wdy != 0)
        {
            Char.myCharz().cx = Char.myCharz().wdx;
            Char.myCharz().cy = Char.myCharz().wdy;
            Char.myCharz().wdy = (Char.myCharz().wdx = 0);
        }
        Char.myCharz().liveFromDead();
        Char.myCharz().isLockMove = false;
        Char.myCharz().meDead = false;
    }

    /// <summary>
    /// Drops an item at a character's feet. If the character is not in the map, the item fields are
    /// left unread.
    /// </summary>
    [Route("MSG", "/-14")]
    public void HandleCmd_Minus14(RaldaroClientTransport client, CmdModel packet)
    {
        var charId = packet.Read<int>();
        var ch = GameScr.findCharInMap(charId);
        if (ch == null)
        {
            return;
        }
        // The constructor gets two shorts, the character's x and y, then two more shorts.
        GameScr.vItemMap.addElement(new ItemMap(packet.Read<short>(), packet.Read<short>(), ch.cx, ch.cy, packet.Read<short>(), packet.Read<short>()));
    }

    /// <summary>
    /// Respawns a mob by its position in vMob; an index outside the list is ignored.
    /// </summary>
    [Route("MSG", "/-13")]
    public void HandleCmd_Minus13(RaldaroClientTransport client, CmdModel packet)
    {
        var num = packet.Read<short>();
        if (num > GameScr.vMob.size() - 1 || num < 0)
        {
            return;
        }
        var mob = (Mob)GameScr.vMob.elementAt(num);
        mob.sys = packet.Read<sbyte>();
        mob.levelBoss = packet.Read<sbyte>();
        if (mob.levelBoss != 0)
        {
            // A non-zero boss level picks a random super effect with Res.random(0, 3).
            mob.typeSuperEff = Res.random(0, 3);
        }
        mob.x = mob.xFirst;
        mob.y = mob.yFirst;
        mob.status = 5;
        mob.injureThenDie = false;
        // HP is a long when eight bytes remain, an int when four remain, otherwise 0. A value of 0
        // or less falls back to the template HP when that is positive, and maxHp is set to the
        // same value.
        var num2 = ((packet.RemainingBytes >= 8) ? packet.Read<long>() : ((packet.RemainingBytes >= 4) ? packet.Read<int>() : 0L));
        if (num2 <= 0 && mob.getTemplate() != null && mob.getTemplate().hp > 0)
            num2 = mob.getTemplate().hp;
        mob.hp = num2;
        mob.maxHp = mob.hp;
        // Any remaining byte means an int level follows.
        if (packet.RemainingBytes > 0)
        {
            mob.level = packet.Read<int>();
        }
        mob.updateHp_bar();
        ServerEffect.addServerEffect(60, mob.x, mob.y, 1);
    }

    /// <summary>
    /// Kills a mob by its position in vMob and shows damage and drops. startDie runs only when
    /// status is not 0, and the damage block needs nine bytes: a long plus a bool.
    /// </summary>
    [Route("MSG", "/-12")]
    public void HandleCmd_Minus12(RaldaroClientTransport client, CmdModel packet)
    {
        var mob = (Mob)GameScr.vMob.elementAt(packet.Read<short>());
        if (mob != null && mob.status != 0)
        {
            mob.startDie();
        }
        if (packet.RemainingBytes >= 9)
        {
            var num = packet.Read<long>();
            var flag = packet.ReadBool();
            if (mob != null)
            {
                // A fatal hit uses the FATAL font, any other the ORANGE font.
                GameScr.startFlyText("-" + num.ToString(), mob.x, mob.y - mob.h, 0, -2, flag ? mFont.FATAL : mFont.ORANGE);
            }
            var num2 = packet.Read<sbyte>();
            for (var i = 0; i < num2; i++)
            {
                var iconId = packet.Read<short>();
                var smallId = packet.Read<short>();
                var x = packet.Read<short>();
                var y = packet.Read<short>();
                var charId = packet.Read<int>();
                // Each drop starts at the mob's position and moves to its sent x and y; with no
                // mob it starts at its target.
                var ex = (mob != null) ? mob.x : x;
                var ey = (mob != null) ? mob.y : y;
                var item = new ItemMap(iconId, smallId, ex, ey, x, y)
                {
                    playerId = charId
                };
                GameScr.vItemMap.addElement(item);
                // A drop within 24 pixels of the player on both axes clears charFocus.
                if (Res.abs(item.y - Char.myCharz().cy) < 24 && Res.abs(item.x - Char.myCharz().cx) < 24)
                {
                    Char.myCharz().charFocus = null;
                }
            }
        }
    }

    /// <summary>
    /// A mob attacks the local player. The player is marked alive and keys are unlocked; damage
    /// then applies at once if the mob is busy, otherwise through setAttack with no MP damage.
    /// </summary>
    [Route("MSG", "/-11")]
    public void HandleCmd_Minus11(RaldaroClientTransport client, CmdModel packet)
    {
        var mob = (Mob)GameScr.vMob.elementAt(packet.Read<short>());
        if (mob != null)
        {
            Char.myCharz().isDie = false;
            Char.isLockKey = false;
            var num = packet.Read<long>();
            if (mob.isBusyAttackSomeOne)
            {
                Char.myCharz().doInjure(num, 0L, false, true);
                return;
            }
            mob.dame = num;
            mob.dameMp = 0L;
            mob.setAttack(Char.myCharz());
        }
    }

    /// <summary>
    /// A mob attacks another character. The packet carries the new HP, so damage is old HP minus
    /// new: 500 down to 320 is 180.
    /// </summary>
    [Route("MSG", "/-10")]
    public void HandleCmd_Minus10(RaldaroClientTransport client, CmdModel packet)
    {
        var mob = (Mob)GameScr.vMob.elementAt(packet.Read<short>());
        if (mob != null)
        {
            var ch = GameScr.findCharInMap(packet.Read<int>());
            if (ch == null)
            {
                return;
            }
            var num = packet.Read<long>();
            mob.dame = ch.cHP - num;
            ch.cHPNew = num;
            if (mob.isBusyAttackSomeOne)
            {
                ch.doInjure(mob.dame, 0L, false, true);
            }
            else
            {
                mob.setAttack(ch);
            }
        }
    }

    /// <summary>
    /// Mob HP and damage display. Damage 1 stops right after the HP update, and damage above 1
    /// triggers setInjure.
    /// </summary>
    [Route("MSG", "/-9")]
    public void HandleCmd_Minus9(RaldaroClientTransport client, CmdModel packet)
    {
        var mob = (Mob)GameScr.vMob.elementAt(packet.Read<short>());
        if (mob != null)
        {
            mob.hp = packet.Read<long>();
            mob.updateHp_bar();
            var num = packet.Read<long>();
            if (num == 1)
            {
                return;
            }
            if (num > 1)
            {
                mob.setInjure();
            }
            // The critical bool is read only when five bytes remain, leaving room for the effect
            // int, which is read in either case. A negative effect id adds no effect.
            var flag = packet.RemainingBytes >= 5 && packet.ReadBool();
            var num2 = packet.Read<int>();
            if (num2 >= 0)
            {
                EffecMn.addEff(new Effect(num2, mob.x, mob.getY(), 3, 1, -1));
            }
            // A critical hit shows FATAL text, 0 shows a miss and moves the mob back to its spawn
            // point, and more than 1 shows orange text.
            if (flag)
            {
                GameScr.startFlyText("-" + num.ToString(), mob.x, mob.getY() - mob.getH(), 0, -2, mFont.FATAL);
            }
            else if (num == 0)
            {
                mob.x = mob.xFirst;
                mob.y = mob.yFirst;
                GameScr.startFlyText(mResources.miss, mob.x, mob.getY() - mob.getH(), 0, -2, mFont.MISS);
            }
            else if (num > 1)
            {
                GameScr.startFlyText("-" + num.ToString(), mob.x, mob.getY() - mob.getH(), 0, -2, mFont.ORANGE);
            }
        }
    }

    /// <summary>
    /// Marks a character as dying with its PK value and two shorts passed to waitToDie.
    /// </summary>
    [Route("MSG", "/-8")]
    public void HandleCmd_Minus8(RaldaroClientTransport client, CmdModel packet)
    {
        // An int id makes 9 bytes with the PK byte and the point; a short id makes 7.
        var ch = GameScr.findCharInMap(packet.RemainingBytes >= 9 ? packet.Read<int>() : packet.Read<short>());
        if (ch == null)
        {
            return;
        }
        ch.cPk = packet.Read<sbyte>();
        ch.waitToDie(packet.Read<short>(), packet.Read<short>());
    }

    /// <summary>
    /// Moves the matching character. The scan stops at the first null entry, and coordinates are
    /// read only for a match.
    /// </summary>
    [Route("MSG", "/-7")]
    public void HandleCmd_Minus7(RaldaroClientTransport client, CmdModel packet)
    {
        var charId = packet.Read<int>();
        for (var i = 0; i < GameScr.vCharInMap.size(); i++)
        {
            var ch = (Char)GameScr.vCharInMap.elementAt(i);
            if (ch == null)
            {
                break;
            }
            if (ch.charID == charId)
            {
                ch.moveTo(packet.Read<short>(), packet.Read<short>(), 0);
                ch.lastUpdateTime = mSystem.currentTimeMillis();
                break;
            }
        }
    }

    /// <summary>
    /// Passes a sale request to the panel; the content string goes before the quantity in the call.
    /// </summary>
    [Route("MSG", "/7")]
    public void HandleCmd_7(RaldaroClientTransport client, CmdModel packet)
    {
        var blInfo = packet.Read<sbyte>();
        var quantity = packet.Read<short>();
        var content = packet.ReadString();
        GameCanvas.panel.saleRequest(blInfo, content, quantity);
    }

    /// <summary>
    /// Loads monster template data and the sprite sheet for an sbyte id. Body data uses
    /// readDataNewBoss when blTypeData is non-zero, otherwise readData. An empty blob keeps the
    /// existing data, and a null image keeps the old sheet.
    /// </summary>
    [Route("MSG", "/11")]
    public void HandleCmd_11(RaldaroClientTransport client, CmdModel packet)
    {
        var id = (int)packet.Read<sbyte>();
        var blTypeData = packet.Read<sbyte>();
        var dataArr = packet.ReadByteArray();
        var imgArr = packet.ReadByteArray();
        var typeData = (int)packet.Read<sbyte>();
        // Use MobTemplate as the monster identity.
        var t = (Mob.arrMobTemplate != null && id >= 0 && id < Mob.arrMobTemplate.Length)
            ? Mob.arrMobTemplate[id] : null;
        if (t != null)
        {
            // Apply EffectData from the server blob so per-monster body
            // dimensions and frames are honoured.
            if (t.data == null)
            {
                t.data = new EffectData();
            }
            if (!dataArr.IsEmpty)
            {
                if (blTypeData != 0)
                {
                    t.data.readDataNewBoss(dataArr, blTypeData);
                }
                else
                {
                    t.data.readData(dataArr);
                }
            }
            if (!imgArr.IsEmpty)
            {
                var sheet = ClientPacketHelper.CreateImage(imgArr);
                if (sheet != null)
                {
                    t.data.img = sheet;
                }
            }
        }
        // typeData 1 and 2 carry extra boss frames read by ReadFrameBoss, even for an unknown
        // template.
        if (typeData == 1 || typeData == 2)
        {
            ClientPacketHelper.ReadFrameBoss(packet, id);
        }
        if (t != null && t.data != null)
        {
            t.data.typeData = typeData;
            for (var j = 0; j < GameScr.vMob.size(); j++)
            {
                var m = (Mob)GameScr.vMob.elementAt(j);
                if (m != null && m.templateId == id)
                {
                    // Pull the freshly-loaded body dims into the live mob so the
                    // very next paint uses the new bounds.
                    m.w = t.data.width;
                    m.h = t.data.height;
                    m.ResetFrameCache();
                }
            }
        }
    }

    /// <summary>
    /// Builds a menu without a close button. A leading string is skipped, and each entry pairs a
    /// caption with a short passed to Command code 88819.
    /// </summary>
    [Route("MSG", "/27")]
    public void HandleCmd_27(RaldaroClientTransport client, CmdModel packet)
    {
        var myVector = new MyVector();
        packet.ReadString();
        var blSize = packet.Read<sbyte>();
        for (var i = 0; i < blSize; i++)
        {
            myVector.addElement(new Command(packet.ReadString(), GameCanvas.instance, 88819, packet.Read<short>()));
        }
        GameCanvas.menu.startWithoutCloseButton(myVector, 3);
    }

    /// <summary>
    /// Zone list: eight parallel arrays sized to the count. Rank fields follow a marker byte of 1;
    /// with no bytes left or a different marker, that zone's rank entries stay null or 0.
    /// </summary>
    [Route("MSG", "/29")]
    public void HandleCmd_29(RaldaroClientTransport client, CmdModel packet)
    {
        var num = packet.Read<short>();
        var gameScreen = GameScr.gI();
        gameScreen.zones = new int[num];
        gameScreen.pts = new int[num];
        gameScreen.numPlayer = new int[num];
        gameScreen.maxPlayer = new int[num];
        gameScreen.rank1 = new int[num];
        gameScreen.rankName1 = new string[num];
        gameScreen.rank2 = new int[num];
        gameScreen.rankName2 = new string[num];
        for (var i = 0; i < num; i++)
        {
            gameScreen.zones[i] = packet.Read<short>();
            gameScreen.pts[i] = packet.Read<sbyte>();
            gameScreen.numPlayer[i] = packet.Read<short>();
            gameScreen.maxPlayer[i] = packet.Read<short>();

            if (packet.RemainingBytes > 0 && packet.Read<sbyte>() == 1)
            {
                gameScreen.rankName1[i] = packet.ReadString();
                gameScreen.rank1[i] = packet.Read<int>();
                gameScreen.rankName2[i] = packet.ReadString();
                gameScreen.rank2[i] = packet.Read<int>();
            }
        }
        GameCanvas.panel.setTypeZone();
        GameCanvas.panel.show();
    }

    /// <summary>
    /// Attaches or removes a following pet. Types 1 and 2 read offsets and three frame lists, with
    /// 2 meaning flying; other types remove the pet.
    /// </summary>
    [Route("MSG", "/31")]
    public void HandleCmd_31(RaldaroClientTransport client, CmdModel packet)
    {
        var charId = packet.Read<int>();
        var blType = packet.Read<sbyte>();
        // The local player also matches while its own id is still 0, the incoming id is positive
        // and a name is set, so a message that arrives before the id is known still applies to it.
        var ch = ((charId == Char.myCharz().charID || (Char.myCharz().charID == 0 && charId > 0 && Char.myCharz().cName != null)) ? Char.myCharz() : GameScr.findCharInMap(charId));
        if (blType == 1 || blType == 2)
        {
            var offsetX = packet.Read<short>();
            var offsetY = packet.Read<short>();
            var idleCount = (int)packet.Read<sbyte>();
            var idleFrames = new short[idleCount];
            for (var i = 0; i < idleCount; i++)
            {
                idleFrames[i] = packet.Read<short>();
            }
            var runCount = (int)packet.Read<sbyte>();
            var runFrames = new short[runCount];
            for (var i = 0; i < runCount; i++)
            {
                runFrames[i] = packet.Read<short>();
            }
            var attackCount = (int)packet.Read<sbyte>();
            var attackFrames = new short[attackCount];
            for (var i = 0; i < attackCount; i++)
            {
                attackFrames[i] = packet.Read<short>();
            }
            if (ch != null)
            {
                ch.petFollow = new Assets.src.g.PetFollow
                {
                    isFly = (blType == 2),
                    offsetX = offsetX,
                    offsetY = offsetY,
                    idleFrames = idleFrames,
                    runFrames = runFrames,
                    attackFrames = attackFrames,
                    cmx = ch.cdir == 1 ? ch.cx - offsetX : ch.cx + offsetX,
                    cmy = ch.cy - offsetY,
                    dir = ch.cdir
                };
                ch.petFollow.cmtoX = ch.petFollow.cmx;
                ch.petFollow.cmtoY = ch.petFollow.cmy;
                return;
            }
        }
        else
        {
            if (ch?.petFollow != null)
            {
                ch.petFollow.remove();
                ch.petFollow = null;
            }
        }
    }

    /// <summary>
    /// Ends dialogs and the login wait and shows the register screen, which is created only once,
    /// with the first type received.
    /// </summary>
    [Route("MSG", "/42")]
    public void HandleCmd_42(RaldaroClientTransport client, CmdModel packet)
    {
        GameCanvas.endDlg();
        LoginScr.isContinueToLogin = false;
        Char.isLoadingMap = false;
        var type = packet.Read<sbyte>();
        if (GameCanvas.registerScr == null)
        {
            GameCanvas.registerScr = new Assets.src.g.RegisterScreen(type);
        }
        GameCanvas.registerScr.switchToMe();
    }

    /// <summary>
    /// Full appearance sync for a character. All fields are read before the character is looked up,
    /// and named images are installed and saved even when no character matches.
    /// </summary>
    [Route("MSG", "/71")]
    public void HandleCmd_71(RaldaroClientTransport client, CmdModel packet)
    {
        var id = packet.Read<int>();
        var head = packet.Read<short>();
        var body = packet.Read<short>();
        var leg = packet.Read<short>();
        var bag = packet.Read<short>();
        var cFlag = packet.Read<short>();
        var idMount = packet.Read<short>();
        var idFoot = packet.Read<short>();
        var idPet = packet.Read<short>();
        // Auras are gathered here and later replace the character's list as a whole, repeats
        // included.
        var auraCount = packet.Read<short>();

        var auras = new System.Collections.Generic.List<short>(auraCount);
        for (int i = 0; i < auraCount; i++)
        {
            auras.Add(packet.Read<short>());
        }

        var clanBag = packet.Read<short>();
        var backCount = packet.Read<sbyte>();
        var backDecos = new System.Collections.Generic.List<Char.BackDeco>(backCount);
        short backBag = -1;
        for (int i = 0; i < backCount; i++)
        {
            var backId = packet.Read<short>();
            var z = packet.Read<sbyte>();
            if (backId >= 0)
            {
                backDecos.Add(new Char.BackDeco { id = backId, zIndex = z });
                if (backBag < 0)
                {
                    backBag = backId;
                }
            }
        }
        var petType = packet.Read<sbyte>();
        short petOffsetX = 0;
        short petOffsetY = 0;
        short[] petIdleFrames = null;
        short[] petRunFrames = null;
        short[] petAttackFrames = null;
        if (petType == 1)
        {
            petOffsetX = packet.Read<short>();
            petOffsetY = packet.Read<short>();
            var idleCount = packet.Read<sbyte>();
            petIdleFrames = new short[idleCount];
            for (int i = 0; i < idleCount; i++)
            {
                petIdleFrames[i] = packet.Read<short>();
            }
            var runCount = packet.Read<sbyte>();
            petRunFrames = new short[runCount];
            for (int i = 0; i < runCount; i++)
            {
                petRunFrames[i] = packet.Read<short>();
            }
            var attackCount = packet.Read<sbyte>();
            petAttackFrames = new short[attackCount];
            for (int i = 0; i < attackCount; i++)
            {
                petAttackFrames[i] = packet.Read<short>();
            }
        }
        // Optional named images: each non-empty PNG is installed with its palette values and saved
        // to Rms.
        if (packet.RemainingBytes > 0)
        {
            var namImageCount = packet.Read<sbyte>();
            for (int i = 0; i < namImageCount; i++)
            {
                var namImagePath = packet.ReadString();
                var namRgb = packet.Read<sbyte>();
                var namPalX = packet.Read<short>();
                var namPalY = packet.Read<short>();
                var namPngBytes = packet.ReadByteArray();
                if (!namPngBytes.IsEmpty)
                {
                    var pngBytes = namPngBytes.ToArray();
                    ImgByName.SetImage(namImagePath, ClientPacketHelper.CreateImage(namPngBytes), namRgb, namPalX, namPalY);
                    ImgByName.saveRMS(namImagePath, namRgb, pngBytes, namPalX, namPalY);
                }
            }
        }

        var ch = ((id == Char.myCharz().charID || (Char.myCharz().charID == 0 && id > 0 && Char.myCharz().cName != null)) ? Char.myCharz() : GameScr.findCharInMap(id));
        if (ch != null)
        {
            // A negative head, body or leg keeps the current part. Flag, mount, foot and pet are
            // set regardless, and a mount id of 0 or more sets isHaveMount.
            if (head >= 0)
            {
                ch.head = head;
            }
            if (body >= 0)
            {
                ch.body = body;
            }
            if (leg >= 0)
            {
                ch.leg = leg;
            }
            ch.cFlag = cFlag;
            ch.idMount = idMount;
            ch.isHaveMount = idMount >= 0;
            ch.idFoot = idFoot;
            ch.idPet = idPet;
            ch.auras.Clear();
            ch.auras.AddRange(auras);
            ch.clanBag = clanBag;
            ch.backDecos.Clear();
            ch.backDecos.AddRange(backDecos);
            ch.backBag = backBag;
            // bag prefers the back bag, then the clan bag, then the plain bag: -1, 7 and 3 give 7.
            ch.bag = backBag >= 0 ? backBag : clanBag >= 0 ? clanBag : bag;
            if (ch.backDecos.Count > 1)
            {
                ch.backDecos.Sort((a, b) => a.zIndex.CompareTo(b.zIndex));
            }
            // Pet type 1 reuses an existing follower object and places it again; other types
            // remove it.
            if (petType == 1 && petIdleFrames != null)
            {
                ch.petFollow = ch.petFollow ?? new Assets.src.g.PetFollow();
                ch.petFollow.offsetX = petOffsetX;
                ch.petFollow.offsetY = petOffsetY;
                ch.petFollow.idleFrames = petIdleFrames;
                ch.petFollow.runFrames = petRunFrames;
                ch.petFollow.attackFrames = petAttackFrames;
                ch.petFollow.cmx = ch.cdir == 1 ? ch.cx - petOffsetX : ch.cx + petOffsetX;
                ch.petFollow.cmy = ch.cy - petOffsetY;
                ch.petFollow.cmtoX = ch.petFollow.cmx;
                ch.petFollow.cmtoY = ch.petFollow.cmy;
                ch.petFollow.dir = ch.cdir;
            }
            else if (ch.petFollow != null)
            {
                ch.petFollow.remove();
                ch.petFollow = null;
            }

            // For the local player the pet point sits 40 pixels behind and 55 up, and
            // isMapSyncReceived is set.
            if (ch == Char.myCharz())
            {
                ch.petX = ch.cx - (ch.cdir == 1 ? 40 : -40);
                ch.petY = ch.cy - 55;
                ch.petDir = ch.cdir;
                ch.isPetInit = true;
                GameScr.isMapSyncReceived = true;
            }
        }
    }

    /// <summary>
    /// Intrinsic panel. Sub-code 0 sets the special image and text and, if bytes remain, replaces
    /// the intrinsic slots. Sub-code 1 fills tabbed special skills for the companion when its
    /// intrinsic view is showing, otherwise for the player, and opens tab 1.
    /// </summary>
    [Route("MSG", "/112")]
    public void HandleCmd_112(RaldaroClientTransport client, CmdModel packet)
    {
        var blInfo = packet.Read<sbyte>();
        if (blInfo == 0)
        {
            Panel.spearcialImage = packet.Read<short>();
            Panel.specialInfo = packet.ReadString();

            if (packet.RemainingBytes > 0)
            {
                var intrinsicCount = packet.Read<sbyte>();
                Panel.intrinsicSlots.Clear();
                for (var i = 0; i < intrinsicCount; i++)
                {
                    Panel.intrinsicSlots.Add(new Panel.IntrinsicSlotInfo
                    {
                        slotIndex = packet.Read<sbyte>(),
                        icon = packet.Read<short>(),
                        rawName = packet.ReadString(),
                        rawDescription = packet.ReadString(),
                        countOpen = packet.Read<int>()
                    });
                }
            }
        }
        else if (blInfo == 1)
        {
            var tabCountNew = (int)packet.Read<sbyte>();
            var charTarget = Panel.isShowingPetIntrinsic ? Char.myPetz() : Char.myCharz();
            charTarget.infoSpeacialSkill = new string[tabCountNew][];
            charTarget.imgSpeacialSkill = new short[tabCountNew][];
            GameCanvas.panel.speacialTabName = new string[tabCountNew][];
            for (int tIdx = 0; tIdx < tabCountNew; tIdx++)
            {
                GameCanvas.panel.speacialTabName[tIdx] = new string[2];

                var header = Res.split(LocalizationBridge.Resolve(packet.ReadString()), "\n", 0);
                if (header.Length == 2)
                {
                    GameCanvas.panel.speacialTabName[tIdx] = header;
                }
                else if (header.Length == 1)
                {
                    GameCanvas.panel.speacialTabName[tIdx][0] = header[0];
                    GameCanvas.panel.speacialTabName[tIdx][1] = string.Empty;
                }
                int skillCountNew = packet.Read<sbyte>();
                charTarget.infoSpeacialSkill[tIdx] = new string[skillCountNew];
                charTarget.imgSpeacialSkill[tIdx] = new short[skillCountNew];
                for (int sIdx = 0; sIdx < skillCountNew; sIdx++)
                {
                    charTarget.imgSpeacialSkill[tIdx][sIdx] = packet.Read<short>();
                    charTarget.infoSpeacialSkill[tIdx][sIdx] = packet.ReadString();
                }
            }
            if (GameCanvas.panel.type != Panel.TYPE_INTRINSIC)
            {
                GameCanvas.panel.showIntrinsicPanel(false);
            }
            GameCanvas.panel.currentTabIndex = 1;
            GameCanvas.panel.setTabSpeacialSkill();
            GameCanvas.panel.show();
        }
    }

    /// <summary>
    /// Adds a map effect. Layer 0 becomes 3, and the owner id is optional with -1 as default. Types
    /// 0 to 15 also start a background effect: 0 and 12 set rain and play its sound, 3 sets storm,
    /// 1 and 2 set autumn.
    /// </summary>
    [Route("MSG", "/113")]
    public void HandleCmd_113(RaldaroClientTransport client, CmdModel packet)
    {
        var blPriority = packet.Read<sbyte>();
        var blLayer = packet.Read<sbyte>();
        var type = packet.Read<byte>();
        var posX = packet.Read<short>();
        var posY = packet.Read<short>();
        var ownerId = packet.RemainingBytes >= 2 ? packet.Read<short>() : (short)-1;
        var layer = ((blLayer != 0) ? blLayer : (sbyte)3);
        EffecMn.addEff(new Effect(type, posX, posY, layer, blPriority, ownerId));
        if (type <= 15)
        {
            BackgroudEffect.addEffect(type);
            if (type == 0 || type == 12)
            {
                TileMap.isRain = true;
                SoundMn.gI().rain();
            }
            if (type == 3)
            {
                TileMap.isStorm = true;
            }
            if (type == 1 || type == 2)
            {
                TileMap.isAutumn = true;
            }
        }
    }

    /// <summary>
    /// Skips a string and stores curINAPP and maxINAPP from two sbytes.
    /// </summary>
    [Route("MSG", "/114")]
    public void HandleCmd_114(RaldaroClientTransport client, CmdModel packet)
    {
        packet.ReadString();
        mSystem.curINAPP = packet.Read<sbyte>();
        mSystem.maxINAPP = packet.Read<sbyte>();
    }

    /// <summary>
    /// Radar screen. Sub-code 0 loads the full list and opens it, 1 sets an entry's use, 2 sets a
    /// level and recounts, 3 sets amounts, and 4 sets a character's aura and set-item effect ids.
    /// </summary>
    [Route("MSG", "/127")]
    public void HandleCmd_127(RaldaroClientTransport client, CmdModel packet)
    {
        var blType = packet.Read<sbyte>();
        if (blType == 0)
        {
            var radarScreen = RadarScr.gI();
            var myVector = new MyVector(string.Empty);
            var num = packet.Read<short>();

            var num2 = 0;
            for (var i = 0; i < num; i++)
            {
                var info = new Info_RadaScr();
                var iconId = packet.Read<short>();
                var idOption = packet.Read<short>();
                var type2 = packet.Read<sbyte>();
                var type3 = packet.Read<sbyte>();
                var type4 = packet.Read<sbyte>();
                short iconUse = -1;
                Char chUse = null;
                // type5 0 carries one icon; any other value carries four shorts for a character
                // picture.
                var type5 = packet.Read<sbyte>();
                if (type5 == 0)
                {
                    iconUse = packet.Read<short>();
                }
                else
                {
                    chUse = Info_RadaScr.SetCharInfo(packet.Read<short>(), packet.Read<short>(), packet.Read<short>(), packet.Read<short>());
                }
                var name = packet.ReadString();
                var content = packet.ReadString();
                var level = packet.Read<sbyte>();
                var use = packet.Read<sbyte>();
                var num3 = packet.Read<sbyte>();
                ItemOption[] array = null;
                if (num3 != 0)
                {
                    array = new ItemOption[num3];
                    for (int j = 0; j < num3; j++)
                    {
                        var num4 = packet.Read<byte>();
                        var param = packet.Read<int>();
                        var num5 = packet.Read<sbyte>();
                        if (num4 != -1)
                        {
                            array[j] = new ItemOption(num4, new int[] { param })
                            {
                                activeCard = num5
                            };
                        }
                    }
                }
                // Entries are numbered from 1 in message order, and entries with a level above 0
                // are counted for SetRadarScr.
                info.SetInfo(iconId, i + 1, idOption, type3, type5, iconUse, name, content, chUse, array);
                info.SetLevel(level);
                info.SetUse(use);
                info.SetAmount(type4, type2);
                myVector.addElement(info);
                if (level > 0)
                {
                    num2++;
                }
            }
            radarScreen.SetRadarScr(myVector, num2, num);
            radarScreen.switchToMe();
            return;
        }
        if (blType == 1)
        {
            var id = packet.Read<short>();
            var use2 = packet.Read<sbyte>();
            Info_RadaScr.GetInfo(RadarScr.list, id)?.SetUse(use2);
            RadarScr.SetListUse();
            return;
        }
        if (blType == 2)
        {
            var id2 = packet.Read<short>();
            var level2 = packet.Read<sbyte>();
            var num6 = 0;
            // The count of entries with a level above 0 is rebuilt over the whole list after the
            // one entry changes.
            for (int k = 0; k < RadarScr.list.size(); k++)
            {
                var info2 = RadarScr.list.elementAt(k) as Info_RadaScr;
                if (info2 != null)
                {
                    if (info2.id == id2)
                    {
                        info2.SetLevel(level2);
                    }
                    if (info2.level > 0)
                    {
                        num6++;
                    }
                }
            }
            RadarScr.SetNum(num6, RadarScr.list.size());
            Info_RadaScr.GetInfo(RadarScr.listUse, id2)?.SetLevel(level2);
            return;
        }
        if (blType == 3)
        {
            var id3 = packet.Read<short>();
            var type6 = packet.Read<sbyte>();
            var type7 = packet.Read<sbyte>();
            Info_RadaScr.GetInfo(RadarScr.list, id3)?.SetAmount(type6, type7);
            Info_RadaScr.GetInfo(RadarScr.listUse, id3)?.SetAmount(type6, type7);
        }
        else
        {
            if (blType != 4)
            {
                return;
            }
            var charId = packet.Read<int>();
            var idAuraEff = packet.Read<short>();
            var ch = ((charId == Char.myCharz().charID) ? Char.myCharz() : GameScr.findCharInMap(charId));
            if (ch != null)
            {
                ch.idAuraEff = idAuraEff;
                ch.idEff_Set_Item = packet.Read<sbyte>();
            }
        }
    }
}
