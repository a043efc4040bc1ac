/*
 * Turns server packets and cached catalog bytes into the client's global game state: the player's
 * skills and character info, clan messages, boss frame tables, map, NPC, mob, skill and item
 * catalogs, and the contents of each map scene. Every reader consumes a CmdModel strictly in field
 * order, so each Read call has to match the sender's layout, and one skipped or reordered read
 * shifts every field after it. Results are not returned but written into static holders such as
 * GameScr, TileMap, Mob, Npc, ItemTemplates and Char.myCharz(). LoadInfoMap fills the scene,
 * passes each map key/value pair to KeyValueAction, and then calls LoadCurrMap to finish the map
 * switch. LoadItemNew can store a raw item block that starts at its version byte, and
 * LoadItemFromRmsBytes later replays such a block by decoding big-endian fields by hand.
 */
using System;
using System.Collections.Generic;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using Godot;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Localization;
using RALDARO.ClientNew.Network;
using RALDARO.ClientNew.Network.Core;

namespace RALDARO.ClientNew.Network.Handlers;

/// <summary>
/// Only static members, with no fields of its own. All state these methods read or change lives in
/// the other static classes they touch.
/// </summary>
public static class ClientPacketHelper
{
    // Dịch: Chuyển byte thành với RALDARO.ClientNew.Infrastructure.GodotAdapters.Image (dùng CreateImage từ byte span) ngay lập tức, không giữ buffer lâu.
    public static RALDARO.ClientNew.Infrastructure.GodotAdapters.Image? CreateImage(ReadOnlySpan<byte> data)
    {
        // An empty span returns null before createImage is ever called, so callers can pass a
        // zero-length buffer without special handling.
        if (data.IsEmpty)
            return null;

        // Any exception thrown by createImage is swallowed and turned into null. A null result
        // therefore means either no data or data that could not be decoded, and callers cannot
        // tell the two apart.
        try
        {
            return RALDARO.ClientNew.Infrastructure.GodotAdapters.Image.createImage(data);
        }
        catch 
        {
            return null;
        }
    }
    // ================================================================
    // Port of Res.useSkill(Skill skill)
    // Registers a skill into the player's skill vector and fight-skill vector
    // ================================================================
    public static void UseSkill(Skill? skill)
    {
        // A null skill, or a skill with no template, is ignored completely: the current skill does
        // not change and nothing is added to either list.
        if (skill == null || skill.template == null) return;

        // The current skill changes in only two cases. If there is none, the incoming skill
        // becomes current. If the current skill's template Equals the incoming one, the incoming
        // skill replaces it. In every other case myskill is left as it was.
        if (Char.myCharz().myskill == null)
        {
            Char.myCharz().myskill = skill;
        }
        else if (Char.myCharz().myskill.template != null && skill.template.Equals(Char.myCharz().myskill.template))
        {
            Char.myCharz().myskill = skill;
        }

        // Every skill that passes the null checks is appended to vSkill. UseSkill does no
        // duplicate check of its own, so calling it twice with the same skill adds it twice.
        Char.myCharz().vSkill.addElement(skill);

        // type 1, 2, 3, 4 → add to fight list
        if (skill.template.type == 1 || skill.template.type == 4 || skill.template.type == 2 || skill.template.type == 3)
        {
            // maxPoint == 0 means no points needed; otherwise only add if already learned
            if (skill.template.maxPoint == 0 || (skill.template.maxPoint > 0 && skill.point > 0))
            {
                // Only types 1 to 4 reach this point, and only if the template needs no points
                // (maxPoint 0) or the skill already has points. Example: maxPoint 5 with point 0
                // is kept out of the fight list, while maxPoint 0 goes in whatever its point
                // value. When the template id equals the player's skillTemplateId, selectSkill is
                // sent to the server before the skill is appended.
                if (skill.template.id == Char.myCharz().skillTemplateId)
                    Service.gI().selectSkill(Char.myCharz().skillTemplateId);
                Char.myCharz().vSkillFight.addElement(skill);
            }
        }

    }
    // Port of Controller.readCharInfo()
    // ================================================================
    public static bool ReadCharInfo(Char c, CmdModel packet)
    {
        // Fields are assigned to the Char as soon as they are read. A failure partway through
        // therefore leaves the Char partly updated, and the method returns false.
        try
        {
            c.clevel = packet.Read<sbyte>();
            c.isInvisiblez = packet.ReadBool();
            c.cTypePk = packet.Read<short>();
            GD.Print($"ADD TYPE PK= {c.cTypePk} to player {c.charID} @@ {c.cName}");
            // The class comes from the short read here, used as an index into GameScr.nClasss, so
            // CreateSkill must have filled that array first. An index outside it throws and ends
            // the method with false.
            c.nClass = GameScr.nClasss[packet.Read<short>()];
            c.cgender = packet.Read<short>();
            c.head = packet.Read<short>();
            c.cName = packet.ReadString();
            c.cHP = packet.Read<long>();
            // dHP starts equal to the new cHP. A cHP of exactly 0 also sets statusMe to 14.
            c.dHP = c.cHP;
            if (c.cHP == 0L)
                c.statusMe = 14;
            c.cHPFull = packet.Read<long>();

            // This check uses the cy the Char already holds, because the packet's coordinates are
            // read further down. A y within 100 px of TileMap.pxh sets isFlyUp.
            if (c.cy >= TileMap.pxh - 100)
                c.isFlyUp = true;

            c.body = packet.Read<short>();
            c.leg = packet.Read<short>();
            c.bag = packet.Read<short>();
            GD.Print($" body= {c.body} leg= {c.leg} bag={c.bag}" + $"BAG =={c.bag}" + $"*********************************");
            c.isShadown = true;
            packet.Read<sbyte>(); // wp  (weapon byte — unused on client side)

            if (c.wp == -1) c.setDefaultWeapon();
            // A body or leg value of -1 makes the Char fall back to its default part for that
            // slot.
            if (c.body == -1) c.setDefaultBody();
            if (c.leg == -1) c.setDefaultLeg();

            c.cx = packet.Read<short>();
            c.cy = packet.Read<short>();
            // The shadow position starts at the freshly read coordinates.
            c.xSd = c.cx;
            c.ySd = c.cy;
            c.eff5BuffHp = packet.Read<short>();
            c.eff5BuffMp = packet.Read<short>();

            // The effect count is a signed byte, so a negative value runs the loop zero times. C#
            // evaluates constructor arguments left to right, so the sbyte, int, int, short reads
            // below happen in stream order.
            int effCount = packet.Read<sbyte>();
            for (int i = 0; i < effCount; i++)
            {
                var ef = new EffectChar(
                    packet.Read<sbyte>(),
                    packet.Read<int>(),
                    packet.Read<int>(),
                    packet.Read<short>());
                c.vEff.addElement(ef);
                // An effect whose template type is 11 or 12 turns isInvisiblez on, even if the
                // flag read earlier was false. No effect turns it back off.
                if (ef.template.type == 12 || ef.template.type == 11)
                    c.isInvisiblez = true;
            }

            return true;
        }
        catch (Exception e)
        {
            // The stack trace is read and thrown away, and control falls through to return false.
            _ = e.StackTrace;
        }
        return false;
    }
    // Port of Controller2.readClanMsg() (static method)
    // ================================================================
    public static void ReadClanMsg(CmdModel packet, int index)
    {
        try
        {
            // The message is built in full and then handed to ClanMessage.addMessage, together
            // with the caller's index and the type-1 flag.
            var cm = new ClanMessage();
            sbyte type = packet.Read<sbyte>();
            cm.type = type;
            cm.id = packet.Read<int>();
            cm.playerId = packet.Read<int>();
            cm.playerName = packet.ReadString();
            cm.role = packet.Read<sbyte>();
            // The stored time is the transmitted int plus 1000000000. Example: a wire value of 5
            // is stored as 1000000005.
            cm.time = packet.Read<int>() + 1000000000;
            bool flag1 = false;
            // The badge flag is cleared before the type branches, so only the branches below can
            // raise it for this message.
            GameScr.isNewClanMessage = false;

            if (type == 0)
            {
                // Chat message
                string text = packet.ReadString();
                GameScr.isNewClanMessage = true;
                // Text wider than WIDTH_PANEL - 60 is wrapped at WIDTH_PANEL - 10. Otherwise it
                // stays as a one-element array. Example: with WIDTH_PANEL 200, any text wider than
                // 140 px is split into lines of at most 190 px.
                if (mFont.tahoma_7.getWidth(text) > Panel.WIDTH_PANEL - 60)
                    cm.chat = mFont.tahoma_7.splitFontArray(text, Panel.WIDTH_PANEL - 10);
                else
                {
                    cm.chat = new string[1];
                    cm.chat[0] = text;
                }
                // The color byte exists only in type-0 messages and follows the text, so it must
                // be read last in this branch.
                cm.color = packet.Read<sbyte>();
            }
            else if (type == 1)
            {
                // Donation request
                cm.recieve = packet.Read<sbyte>();
                // Type-1 layout after the header: received count, cap, then a flag byte. Only a
                // flag byte equal to 1 raises the badge and is forwarded to addMessage.
                cm.maxCap = packet.Read<sbyte>();
                flag1 = packet.Read<sbyte>() == 1;
                if (flag1) GameScr.isNewClanMessage = true;

                // Requests from other players get a donate option only while received is below the
                // cap. Example: 3 of 5 gives the option, 5 of 5 sets option to null. A request
                // from the player's own charID is left with no option set here.
                if (cm.playerId != Char.myCharz().charID)
                {
                    if (cm.recieve < cm.maxCap)
                        cm.option = new string[] { mResources.donate };
                    else
                        cm.option = null;
                }
                // The panel's request counter is updated only when panel.cp is non-null.
                if (GameCanvas.panel.cp != null)
                    GameCanvas.panel.updateRequest(cm.recieve, cm.maxCap);
            }
            else if (type == 2)
            {
                // Type 2 reads nothing past the header. Only a player whose role is 0 gets the
                // cancel/receive options and the badge. Other types also stop after the header.
                if (Char.myCharz().role == 0)
                {
                    GameScr.isNewClanMessage = true;
                    cm.option = new string[] { mResources.CANCEL, mResources.receive };
                }
            }

            // Notification badge
            if (GameCanvas.currentScreen != GameScr.instance)
                GameScr.isNewClanMessage = false;
            else if (GameCanvas.panel.isShow && GameCanvas.panel.type == 0 &&
                     GameCanvas.panel.currentTabIndex == 3)
            {
                // The badge is suppressed when the game screen is not current, or when the panel
                // is open at type 0 on tab index 3.
                GameScr.isNewClanMessage = false;
            }

            // This is reached only if every read above succeeded. A thrown read skips it, so a
            // broken message is never added.
            ClanMessage.addMessage(cm, index, flag1);
        }
        catch (Exception)
        {
            // On any failure the command code is logged and the message is dropped.
            Cout.println($"LOI TAI CMD -= {packet.Cmd}");
        }
    }
    // Port of Controller3.readFrameBoss() (static method)
    // ================================================================
    public static void ReadFrameBoss(CmdModel packet, int mobTemplateId)
    {
        try
        {
            // Layout: a frame count, then for each frame a count followed by that many signed
            // bytes. Example: bytes 2, 2, 0, 1, 1, 3 give [[0, 1], [3]]. A negative count makes
            // the array allocation throw, which is caught below.
            sbyte frameCount = packet.Read<sbyte>();
            int[][] frames = new int[frameCount][];
            for (int i = 0; i < frameCount; i++)
            {
                sbyte sheetCount = packet.Read<sbyte>();
                frames[i] = new int[sheetCount];
                for (int j = 0; j < sheetCount; j++)
                    frames[i][j] = packet.Read<sbyte>();
            }
            // The table is stored under the decimal string of mobTemplateId. Appending an empty
            // string does not change the key. If any read throws, nothing is stored for this
            // template.
            CmdModel.frameHT_NEWBOSS.put($"{mobTemplateId}" + string.Empty, frames);
        }
        catch (Exception)
        {
            // ignore errors
        }
    }
    // ================================================================
    // Port of Controller2.createMap()
    // Reads server-side map/npc/mob metadata
    // ================================================================
    public static void CreateMap(CmdModel d)
    {
        // The version read here is compared with vsMap in LoadItemNew's block 2 before the client
        // signals it is ready.
        GameScr.vcMap = d.Read<sbyte>(); // map catalog version

        // 1. Map name table
        TileMap.mapNames = new string[d.Read<short>()];
        // The array index is the map id, which RefreshLiveEntitiesOnCatalogUpdate uses later to
        // look up TileMap.mapName.
        for (int i = 0; i < TileMap.mapNames.Length; i++)
            TileMap.mapNames[i] = d.ReadString();

        // 2. NPC templates
        Npc.arrNpcTemplate = new NpcTemplate[d.Read<short>()];
        // Each NPC template takes its array position as its id, then reads head, body and leg. The
        // menu follows as a short row count, and each row is an sbyte count of strings.
        for (int i = 0; i < Npc.arrNpcTemplate.Length; i++)
        {
            Npc.arrNpcTemplate[i] = new NpcTemplate();
            Npc.arrNpcTemplate[i].npcTemplateId = (short)i;
            Npc.arrNpcTemplate[i].name = d.ReadString();
            Npc.arrNpcTemplate[i].headId = d.Read<short>();
            Npc.arrNpcTemplate[i].bodyId = d.Read<short>();
            Npc.arrNpcTemplate[i].legId = d.Read<short>();
            Npc.arrNpcTemplate[i].menu = new string[d.Read<short>()][];
            for (int j = 0; j < Npc.arrNpcTemplate[i].menu.Length; j++)
            {
                Npc.arrNpcTemplate[i].menu[j] = new string[d.Read<sbyte>()];
                for (int k = 0; k < Npc.arrNpcTemplate[i].menu[j].Length; k++)
                    Npc.arrNpcTemplate[i].menu[j][k] = d.ReadString();
            }
        }

        // 3. Mob templates
        var prevMobArr = Mob.arrMobTemplate;
        // The previous array is kept only to carry forward each template's data, which this packet
        // does not send.
        Mob.arrMobTemplate = new MobTemplate[d.Read<short>()];
        for (short i = 0; i < Mob.arrMobTemplate.Length; i++)
        {
            Mob.arrMobTemplate[i] = new MobTemplate();
            Mob.arrMobTemplate[i].mobTemplateId = i;
            Mob.arrMobTemplate[i].type = d.Read<short>();
            Mob.arrMobTemplate[i].name = d.ReadString();
            Mob.arrMobTemplate[i].hp = d.Read<long>();
            Mob.arrMobTemplate[i].rangeMove = d.Read<short>();
            Mob.arrMobTemplate[i].speed = d.Read<short>();
            Mob.arrMobTemplate[i].dartType = d.Read<short>();
            // Data is copied only for indexes the old array had and filled. Example: an old array
            // of 10 and a new one of 12 give slots 0 to 9 their old data and leave 10 and 11
            // without it.
            if (prevMobArr != null && i < prevMobArr.Length && prevMobArr[i] != null)
                Mob.arrMobTemplate[i].data = prevMobArr[i].data;
        }

        // 4. Optional effect ids block
        if (d.RemainingBytes > 0 && d.Read<byte>() == 126)
        {
            // The optional block exists only when bytes remain and the next byte is 126. If bytes
            // remain but the marker differs, that one byte is consumed and nothing else is read.
            // Rows beyond the mob template count are still read, to keep the stream aligned, but
            // are not stored.
            int count = d.Read<short>();
            for (int i = 0; i < count; i++)
            {
                short attackId = d.Read<short>();
                short dieId = d.Read<short>();
                short groundId = d.Read<short>();
                sbyte screenShock = d.Read<sbyte>();
                // Effect ids reach a template only if its index exists in the array that was just
                // rebuilt.
                if (i < Mob.arrMobTemplate.Length && Mob.arrMobTemplate[i] != null)
                {
                    Mob.arrMobTemplate[i].attackServerEffectId = attackId;
                    Mob.arrMobTemplate[i].dieServerEffectId = dieId;
                    Mob.arrMobTemplate[i].groundEffectId = groundId;
                    Mob.arrMobTemplate[i].screenShock = screenShock;
                }
            }
        }
    }

    // ================================================================
    // Port of Controller2.createSkill()
    // Reads server-side skill templates + option templates
    // ================================================================
    public static void CreateSkill(CmdModel d)
    {
        // The skill catalog version is compared with vsSkill in LoadItemNew's block 2.
        GameScr.vcSkill = d.Read<sbyte>();

        // Option templates
        GameScr.gI().sOptionTemplates = new SkillOptionTemplate[d.Read<sbyte>()];
        // Option template ids are their array positions. The count is a signed byte, so at most
        // 127 entries are possible.
        for (int i = 0; i < GameScr.gI().sOptionTemplates.Length; i++)
        {
            GameScr.gI().sOptionTemplates[i] = new SkillOptionTemplate();
            GameScr.gI().sOptionTemplates[i].id = (short)i;
            GameScr.gI().sOptionTemplates[i].name = d.ReadString();
        }

        // Class / skill templates
        GameScr.nClasss = new NClass[d.Read<sbyte>()];
        // nClasss is replaced as a whole. ReadCharInfo indexes this array, so a character read
        // before this runs sees the older table.
        for (int i = 0; i < GameScr.nClasss.Length; i++)
        {
            GameScr.nClasss[i] = new NClass();
            GameScr.nClasss[i].classId = (byte)i;
            GameScr.nClasss[i].name = d.ReadString();
            GameScr.nClasss[i].skillTemplates = new SkillTemplate[d.Read<sbyte>()];
            for (int j = 0; j < GameScr.nClasss[i].skillTemplates.Length; j++)
            {
                GameScr.nClasss[i].skillTemplates[j] = new SkillTemplate();
                GameScr.nClasss[i].skillTemplates[j].id = d.Read<short>();
                GameScr.nClasss[i].skillTemplates[j].name = d.ReadString();
                GameScr.nClasss[i].skillTemplates[j].maxPoint = d.Read<sbyte>();
                GameScr.nClasss[i].skillTemplates[j].manaUseType = d.Read<sbyte>();
                GameScr.nClasss[i].skillTemplates[j].type = d.Read<sbyte>();
                GameScr.nClasss[i].skillTemplates[j].iconId = d.Read<short>();
                GameScr.nClasss[i].skillTemplates[j].damInfo = d.ReadString();
                // Descriptions wrap at 100 px on small screens (width exactly 128 or height at
                // most 208) and at 130 px otherwise.
                int descWidth = (GameCanvas.w == 128 || GameCanvas.h <= 208) ? 100 : 130;
                GameScr.nClasss[i].skillTemplates[j].description =
                    mFont.tahoma_7_green2.splitFontArray(d.ReadString(), descWidth);
                // Đồng bộ mô tả/sát thương từ cấu hình kỹ năng.
                SkillConfigManager.ApplyToTemplate(GameScr.nClasss[i].skillTemplates[j]);

                GameScr.nClasss[i].skillTemplates[j].skills = new Skill[d.Read<sbyte>()];
                for (int k = 0; k < GameScr.nClasss[i].skillTemplates[j].skills.Length; k++)
                {
                    GameScr.nClasss[i].skillTemplates[j].skills[k] = new Skill();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].skillId = d.Read<short>();
                    // Each skill links back to its template. UseSkill drops any skill whose
                    // template is null, so this link is what lets these skills be used.
                    GameScr.nClasss[i].skillTemplates[j].skills[k].template = GameScr.nClasss[i].skillTemplates[j];
                    GameScr.nClasss[i].skillTemplates[j].skills[k].point = d.Read<sbyte>();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].levelRequire = d.Read<long>();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].manaUse = d.Read<short>();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].coolDown = d.Read<int>();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].dx = d.Read<short>();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].dy = d.Read<short>();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].maxFight = d.Read<sbyte>();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].damage = d.Read<short>();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].price = d.Read<short>();
                    GameScr.nClasss[i].skillTemplates[j].skills[k].moreInfo = d.ReadString();
                    // Every skill is registered in Skills. RefreshLiveEntitiesOnCatalogUpdate
                    // later looks skills up there by skillId to replace the player's copies.
                    Skills.add(GameScr.nClasss[i].skillTemplates[j].skills[k]);
                }
            }
        }
    }

    // ================================================================
    // Port of Controller2.loadItemNew(Message msg, bool isSave)
    // ================================================================
    public static void LoadItemNew(CmdModel d, bool isSave)
    {
        try
        {
            // The offset is taken before the version byte, so a saved body starts with the version
            // and the block type. Those are exactly the first two bytes LoadItemFromRmsBytes
            // reads.
            int rmsBodyOffset = d.ReadOffset;

            GameScr.vcItem = d.Read<sbyte>();
            sbyte blockType = d.Read<sbyte>();
            // The saved body runs from that offset to the end of the payload and is taken only
            // when isSave is true.
            byte[]? rmsBody = isSave ? d.Payload.Slice(rmsBodyOffset).ToArray() : null;

            switch (blockType)
            {
                case 0: // item option templates
                    int count0 = d.Read<short>();
                    // Existing option objects are reused by index, so anything that already holds
                    // them sees the new name and type. Example: 3 old entries and 5 new ones reuse
                    // slots 0 to 2 and create new objects for 3 and 4.
                    ItemOptionTemplate[]? oldOptionTemplates = GameScr.gI().iOptionTemplates;
                    var options = new ItemOptionTemplate[count0];
                    for (int i = 0; i < count0; i++)
                    {
                        string name = d.ReadString();
                        sbyte opType = d.Read<sbyte>();
                        ItemOptionTemplate option = oldOptionTemplates != null && i < oldOptionTemplates.Length && oldOptionTemplates[i] != null
                            ? oldOptionTemplates[i]
                            : new ItemOptionTemplate();
                        option.id = i;
                        option.name = name;
                        option.type = opType;
                        options[i] = option;
                    }
                    // The new array is published only after the loop finishes. If a read throws,
                    // the old array stays in place, although reused objects may already carry new
                    // values.
                    GameScr.gI().iOptionTemplates = options;
                    if (isSave && rmsBody != null)
                        Rms.saveRMS("NRitem0", rmsBody);
                    break;

                case 1: // item templates from 0
                    int count1 = d.Read<short>();
                    for (int i = 0; i < count1; i++)
                    {
                        // The id is the loop index. The other constructor arguments are read left
                        // to right in stream order.
                        ItemTemplates.UpsertAtomic(new ItemTemplate(
                            (short)i,
                            d.Read<short>(),
                            d.Read<short>(),
                            d.ReadString(),
                            d.ReadString(),
                            d.Read<short>(),
                            d.Read<int>(),
                            d.Read<short>(),
                            d.Read<short>(),
                            d.ReadBool()
                        ));
                    }
                    // RemoveObsoleteIds is called with the count only when fewer than 750
                    // templates came in this block. With 750 or more it is not called.
                    if (count1 < 750)
                        ItemTemplates.RemoveObsoleteIds(count1);
                    if (isSave && rmsBody != null)
                    {
                        Rms.saveRMS("NRitem1", rmsBody);
                        // The version record is saved and isUpdateItem cleared only for a block of
                        // fewer than 750 templates. A larger block saves just its own body under
                        // NRitem1.
                        if (count1 < 750)
                        {
                            Rms.saveRMS("NRitemVersion", new[] { (byte)GameScr.vcItem });
                            LoginScr.isUpdateItem = false;
                            // When all data is already loaded, vsItem catches up to vcItem and the
                            // open panel is refreshed to pick up the new templates.
                            if (GameScr.isLoadAllData)
                            {
                                GameScr.vsItem = GameScr.vcItem;
                                RefreshPanelAfterItemHotReload();
                            }
                        }
                    }
                    break;

                case 2: // item templates in range [start, end)
                    // Ids run from start up to end - 1. Example: start 750 and end 900 read 150
                    // templates with ids 750 to 899.
                    short start = d.Read<short>();
                    int end = d.Read<short>();
                    for (int i = start; i < end; i++)
                    {
                        ItemTemplates.UpsertAtomic(new ItemTemplate(
                            (short)i,
                            d.Read<short>(),
                            d.Read<short>(),
                            d.ReadString(),
                            d.ReadString(),
                            d.Read<short>(),
                            d.Read<int>(),
                            d.Read<short>(),
                            d.Read<short>(),
                            d.ReadBool()
                        ));
                    }
                    // Unlike block 1, this call does not depend on the count.
                    ItemTemplates.RemoveObsoleteIds(end);
                    if (isSave && rmsBody != null)
                    {
                        Rms.saveRMS("NRitem2", rmsBody);
                        Rms.saveRMS("NRitemVersion", new[] { (byte)GameScr.vcItem });
                        LoginScr.isUpdateItem = false;

                        if (GameScr.isLoadAllData)
                        {
                            GameScr.vsItem = GameScr.vcItem;
                            RefreshPanelAfterItemHotReload();
                        }
                        else if (!GameScr.isLoadAllData &&
                                 GameScr.vsData == GameScr.vcData &&
                                 GameScr.vsMap == GameScr.vcMap &&
                                 GameScr.vsSkill == GameScr.vcSkill &&
                                 GameScr.vsItem == GameScr.vcItem)
                        {
                            GameScr.gI().readDart();
                            GameScr.gI().readEfect();
                            GameScr.gI().readArrow();
                            GameScr.gI().readSkill();
                            Service.gI().clientOk();
                        }
                    }
                    break;

                case 10: // set activation catalog
                    int setCount = d.Read<short>();
                    // The registry is cleared before any set is read. A failure partway through
                    // leaves only the sets registered so far.
                    SetActivationClientRegistry.Clear();
                    for (int s = 0; s < setCount; s++)
                    {
                        var setInfo = new SetActivationClientRegistry.SetInfo
                        {
                            SetId = d.Read<short>(),
                            Name = d.ReadString(),
                            RequiredCount = d.Read<byte>(),
                            ScaleByLevel = d.ReadBool(),
                        };
                        // Each set carries a byte count of bonuses. Each bonus is an option id, a
                        // scale flag, a byte count of int parameters, then those ints.
                        int bonusCount = d.Read<byte>();
                        for (int j = 0; j < bonusCount; j++)
                        {
                            var bonusInfo = new SetActivationClientRegistry.SetBonusInfo
                            {
                                OptionId = d.Read<short>(),
                                ScaleByLevel = d.ReadBool(),
                            };
                            int paramCount = d.Read<byte>();
                            bonusInfo.Params = new int[paramCount];
                            for (int p = 0; p < paramCount; p++)
                                bonusInfo.Params[p] = d.Read<int>();
                            setInfo.Bonuses.Add(bonusInfo);
                        }
                        SetActivationClientRegistry.Register(setInfo);
                    }
                    if (isSave && rmsBody != null)
                        Rms.saveRMS("NRitem10", rmsBody);
                    break;

                case 100: // head2 frame data
                    // The frame rows are decoded by ReadArrHead, which returns a result even when
                    // its reads fail.
                    Char.Arr_Head_2Fr = ReadArrHead(d);
                    if (isSave && rmsBody != null)
                        Rms.saveRMS("NRitem100", rmsBody);
                    break;
            }
        }
        catch (Exception) { }
    }

    private static int[][] ReadArrHead(CmdModel d)
    {
        // The fallback of one row {542, 543} is returned only if the first count read fails. A
        // failure later returns the newly allocated array, with rows up to the failure filled and
        // the rest null. Example: a failure while reading row 2 leaves rows 0 and 1 filled and the
        // remaining rows null.
        var result = new int[][] { new[] { 542, 543 } };
        try
        {
            result = new int[d.Read<short>()][];
            for (int i = 0; i < result.Length; i++)
            {
                int count = d.Read<sbyte>();
                result[i] = new int[count];
                for (int j = 0; j < count; j++)
                    result[i][j] = d.Read<short>();
            }
            return result;
        }
        catch (Exception) { }
        return result;
    }

    // ================================================================
    // Port of Controller.loadItemNew(byte[] rmsBytes, int type)
    // Nạp catalog item từ byte[] đã lưu trong RMS.
    // ================================================================
    public static void LoadItemFromRmsBytes(byte[] rmsBytes, int fallbackType)
    {
        // A null or empty buffer is ignored and leaves the catalog unchanged.
        if (rmsBytes == null || rmsBytes.Length == 0) return;
        Span<byte> d = rmsBytes.AsSpan();
        int offset = 0;
        // The first two bytes are the version and the block type, the same bytes LoadItemNew's
        // saved body begins with. The version overwrites GameScr.vcItem.
        GameScr.vcItem = (sbyte)d[offset++];
        sbyte blockType = (sbyte)d[offset++];
        switch (blockType)
        {
            case 0:
                // Counts are two bytes, high byte first. Example: 0x01 0x2C reads as 300. Slicing
                // past the end of the buffer throws, and nothing in this method catches it.
                int optionCount = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                offset += 2;
                ItemOptionTemplate[]? oldOptionTemplates = GameScr.gI().iOptionTemplates;
                var options = new ItemOptionTemplate[optionCount];
                for (int i = 0; i < optionCount; i++)
                {
                    // Each string is an unsigned 16-bit length followed by that many UTF-8 bytes.
                    // A length of 0 gives an empty string and advances the offset by nothing.
                    ushort len = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    string name = len > 0 ? System.Text.Encoding.UTF8.GetString(d.Slice(offset, len)) : string.Empty;
                    offset += len;
                    sbyte opType = (sbyte)d[offset++];
                    // Option objects are reused by index just as in LoadItemNew, so earlier
                    // references are updated in place.
                    ItemOptionTemplate option = oldOptionTemplates != null && i < oldOptionTemplates.Length && oldOptionTemplates[i] != null
                        ? oldOptionTemplates[i]
                        : new ItemOptionTemplate();
                    option.id = i;
                    option.name = name;
                    option.type = opType;
                    options[i] = option;
                }
                GameScr.gI().iOptionTemplates = options;
                break;
            case 1:
                int count = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                offset += 2;
                for (int i = 0; i < count; i++)
                {
                    short t1 = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    short iconId1 = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    ushort l1 = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    string name1 = l1 > 0 ? System.Text.Encoding.UTF8.GetString(d.Slice(offset, l1)) : string.Empty;
                    offset += l1;
                    ushort l2 = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    string desc1 = l2 > 0 ? System.Text.Encoding.UTF8.GetString(d.Slice(offset, l2)) : string.Empty;
                    offset += l2;
                    short iconId = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    int price1 = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(d.Slice(offset, 4));
                    offset += 4;
                    short pd1 = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    short ps1 = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    bool noSell1 = d[offset++] > 0;
                    // Fields are read in the same order as LoadItemNew's block 1: two shorts, two
                    // strings, a short, an int, two shorts, and a flag byte where any non-zero
                    // value counts as true.
                    ItemTemplates.UpsertAtomic(new ItemTemplate((short)i, t1, iconId1, name1, desc1, iconId, price1, pd1, ps1, noSell1));
                }
                // As in LoadItemNew, RemoveObsoleteIds runs only for a block of fewer than 750
                // templates. Nothing is saved and no version is updated on this path.
                if (count < 750) ItemTemplates.RemoveObsoleteIds(count);
                break;
            case 2:
                short start = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                offset += 2;
                int end = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                offset += 2;
                for (int i = start; i < end; i++)
                {
                    short t1 = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    short iconId1 = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    ushort l1 = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    string name1 = l1 > 0 ? System.Text.Encoding.UTF8.GetString(d.Slice(offset, l1)) : string.Empty;
                    offset += l1;
                    ushort l2 = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    string desc1 = l2 > 0 ? System.Text.Encoding.UTF8.GetString(d.Slice(offset, l2)) : string.Empty;
                    offset += l2;
                    short iconId = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    int price1 = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(d.Slice(offset, 4));
                    offset += 4;
                    short pd1 = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    short ps1 = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    bool noSell1 = d[offset++] > 0;
                    ItemTemplates.UpsertAtomic(new ItemTemplate((short)i, t1, iconId1, name1, desc1, iconId, price1, pd1, ps1, noSell1));
                }
                // RemoveObsoleteIds is called with end, as in LoadItemNew's block 2.
                ItemTemplates.RemoveObsoleteIds(end);
                break;
            case 10:
                int setCount = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                offset += 2;
                // The set registry is rebuilt from scratch, just like block 10 in LoadItemNew.
                SetActivationClientRegistry.Clear();
                for (int s = 0; s < setCount; s++)
                {
                    short setId = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    ushort nameLen = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian(d.Slice(offset, 2));
                    offset += 2;
                    string setName = nameLen > 0 ? System.Text.Encoding.UTF8.GetString(d.Slice(offset, nameLen)) : string.Empty;
                    offset += nameLen;
                    // After the name come three single bytes: the required count, the scale flag
                    // (non-zero counts as true) and the bonus count.
                    byte required = d[offset++];
                    bool scaleByLevel = d[offset++] > 0;
                    byte bonusCount = d[offset++];
                    var setInfo = new SetActivationClientRegistry.SetInfo
                    {
                        SetId = setId,
                        Name = setName,
                        RequiredCount = required,
                        ScaleByLevel = scaleByLevel,
                    };
                    for (int j = 0; j < bonusCount; j++)
                    {
                        short optionId = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                        offset += 2;
                        bool bonusScaleByLevel = d[offset++] > 0;
                        byte paramCount = d[offset++];
                        var paramsArray = new int[paramCount];
                        for (int p = 0; p < paramCount; p++)
                        {
                            paramsArray[p] = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(d.Slice(offset, 4));
                            offset += 4;
                        }
                        setInfo.Bonuses.Add(new SetActivationClientRegistry.SetBonusInfo
                        {
                            OptionId = optionId,
                            ScaleByLevel = bonusScaleByLevel,
                            Params = paramsArray,
                        });
                    }
                    SetActivationClientRegistry.Register(setInfo);
                }
                break;
            case 100:
                short lenH = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                offset += 2;
                int[][] arr = new int[lenH][];
                for (int k = 0; k < lenH; k++)
                {
                    // Each row length is read as a signed byte, matching ReadArrHead's
                    // Read<sbyte>, and each entry is a big-endian short.
                    int k1 = (sbyte)d[offset++];
                    arr[k] = new int[k1];
                    for (int j = 0; j < k1; j++)
                    {
                        arr[k][j] = System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(d.Slice(offset, 2));
                        offset += 2;
                    }
                }
                // Unlike ReadArrHead, there is no fallback here: the decoded array replaces
                // Char.Arr_Head_2Fr directly.
                Char.Arr_Head_2Fr = arr;
                break;
        }
    }

    /// <summary>Sau khi cập nhật catalog item tại runtime (v1/v2, không reload đủ dữ liệu), làm mới panel để widget dùng template mới nhất (tên, mô tả, set lực chiến).</summary>
    public static void RefreshPanelAfterItemHotReload()
    {
        // cp is set to null only while the panel is shown and cp is non-null. In every other case
        // nothing changes.
        if (GameCanvas.panel is { isShow: true, cp: not null })
            GameCanvas.panel.cp = null;
    }

    /// <summary>Làm mới <see cref="TileMap.mapName"/> (catalog map) và bảng kỹ năng trên nhân vật sau khi nạp catalog map/skill mới.</summary>
    public static void RefreshLiveEntitiesOnCatalogUpdate(bool refreshMaps, bool refreshSkills)
    {
        // The map name is refreshed only when a name table exists and the current mapID lies
        // inside it.
        if (refreshMaps && TileMap.mapNames != null && TileMap.mapID >= 0 && TileMap.mapID < TileMap.mapNames.Length)
            TileMap.mapName = TileMap.mapNames[TileMap.mapID];

        if (refreshSkills && Char.myCharz() != null)
        {
            // Each entry in vSkill is replaced by the registered Skill with the same skillId.
            // Entries with no match are kept as they are.
            for (int i = 0; i < Char.myCharz().vSkill.size(); i++)
            {
                if (Char.myCharz().vSkill.elementAt(i) is Skill s && Skills.get(s.skillId) is Skill t)
                    Char.myCharz().vSkill.setElementAt(t, i);
            }
            // vSkillFight is refreshed in the same way, by position, so the order of both lists is
            // kept.
            for (int i = 0; i < Char.myCharz().vSkillFight.size(); i++)
            {
                if (Char.myCharz().vSkillFight.elementAt(i) is Skill s && Skills.get(s.skillId) is Skill t)
                    Char.myCharz().vSkillFight.setElementAt(t, i);
            }
            // The current skill is swapped for its registered copy only if Skills has one for its
            // id.
            if (Char.myCharz().myskill != null && Skills.get(Char.myCharz().myskill.skillId) is Skill pick)
                Char.myCharz().myskill = pick;
        }
    }

    // ================================================================
    // Port of Controller.loadCurrMap(sbyte teleport)
    // ================================================================
    public static void LoadCurrMap(sbyte teleport)
    {
        GD.Print($"[CONTROLER] start load map {teleport}");
        // Auto mode, zone change, dialog updates, lock ticks, the panel and all sounds are reset
        // before any map data loads.
        GameScr.gI().auto = 0;
        GameScr.isChangeZone = false;
        CreateCharScr.instance = null;
        GameScr.info1.isUpdate = false;
        GameScr.info2.isUpdate = false;
        GameScr.lockTick = 0;
        GameCanvas.panel.isShow = false;
        SoundMn.gI().stopAll();

        // Character selection is set up only when neither the full data load nor character
        // creation is in progress.
        if (!GameScr.isLoadAllData && !CreateCharScr.isCreateChar)
            GameScr.gI().initSelectChar();

        // The camera x is the player's cx only for teleport 1, and -1 otherwise. The y argument is
        // 0 for any non-zero teleport and -1 for 0. Example: teleport 0 gives (false, -1, -1), 1
        // gives (false, cx, 0), 2 gives (false, -1, 0).
        GameScr.loadCamera(false, teleport == 1 ? Char.myCharz().cx : -1, teleport != 0 ? 0 : -1);
        // The main tile set is loaded before the map so that loadMap can use it.
        TileMap.loadMainTile();
        TileMap.loadMap(TileMap.tileID);

        GD.Print("LOAD GAMESCR 2");

        // Movement and every focus or skill-paint reference are cleared, so nothing from the
        // previous map carries over.
        Char.myCharz().cvx = 0;
        Char.myCharz().statusMe = 4;
        Char.myCharz().currentMovePoint = null;
        Char.myCharz().mobFocus = null;
        Char.myCharz().charFocus = null;
        Char.myCharz().npcFocus = null;
        Char.myCharz().itemFocus = null;
        Char.myCharz().skillPaint = null;
        Char.myCharz().setMabuHold(false);
        Char.myCharz().skillPaintRandomPaint = null;
        GameCanvas.clearAllPointerEvent();
        // A player within 100 px of the bottom edge is set to fly up, nudged sideways by the
        // absolute value of Res.random(0, 80), and the move is sent to the server.
        if (Char.myCharz().cy >= TileMap.pxh - 100)
        {
            Char.myCharz().isFlyUp = true;
            Char.myCharz().cx += Res.abs(Res.random(0, 80));
            Service.gI().charMove();
        }

        GameScr.gI().loadGameScr();
        // lastBgID is reset to -1 just before loadBG, the same pairing the bglayers key uses for
        // its reload.
        TileMap.lastBgID = -1;
        GameCanvas.loadBG(TileMap.bgID);
        Char.isLockKey = false;

        GD.Print($"cy= {Char.myCharz().cy}---------------------------------------------");
        // The keys lock when any current effect has template type 10. Null effects or templates
        // are skipped.
        for (int j = 0; j < Char.myCharz().vEff.size(); j++)
        {
            var ef = (EffectChar)Char.myCharz().vEff.elementAt(j);
            if (ef != null && ef.template != null && ef.template.type == 10)
            {
                Char.isLockKey = true;
                break;
            }
        }

        // Held and pressed keys are cleared after the scene loads, so input from before the switch
        // is not replayed.
        GameCanvas.clearKeyHold();
        GameCanvas.clearKeyPressed();
        GameScr.gI().dHP = Char.myCharz().cHP;
        GameScr.gI().dMP = Char.myCharz().cMP;
        Char.ischangingMap = false;
        GameScr.gI().switchToMe();

        // Teleports 0 and 2 add no teleport animation. Any other value adds one at y = cy if cy is
        // at most 10, else at y 5. Its last argument is cgender for teleport 1 and the teleport
        // value itself otherwise. Example: teleport 3 with cy 200 gives y 5 and argument 3.
        switch (teleport)
        {
            case 0:
            case 2:
                break;
            default:
                int ty = Char.myCharz().cy <= 10 ? Char.myCharz().cy : 5;
                Teleport.addTeleport(new Teleport(
                    Char.myCharz().cx, ty, Char.myCharz().head,
                    Char.myCharz().cdir, 1, true,
                    teleport == 1 ? Char.myCharz().cgender : teleport));
                Char.myCharz().isTeleport = true;
                break;
        }

        // Only teleport 2 calls show() on the player.
        if (teleport == 2)
            Char.myCharz().show();

        // The zone check picks where the call happens. The zoomLevel check runs whenever the flag
        // is set, whatever the map.
        if (GameScr.gI().isRongThanXuatHien)
        {
            if (TileMap.mapID == GameScr.gI().mapRID && TileMap.zoneID == GameScr.gI().zoneRID)
                GameScr.gI().callRongThan(GameScr.gI().xR, GameScr.gI().yR);
            if (mGraphics.zoomLevel > 1)
                GameScr.gI().doiMauTroi();
        }

        InfoDlg.hide();
        // The info dialog shows the map name and the zone number, with a duration argument of 90.
        InfoDlg.show(TileMap.mapName, mResources.zone + " " + TileMap.zoneID, 90);
        GameCanvas.endDlg();
        // The loading flag is cleared only after the dialogs are settled.
        GameCanvas.isLoading = false;

        Hint.clickMob();
        Hint.clickNpc();

        GameCanvas.debug("SA75x9", 2);
        GD.Print("[CONTROLLER] loadMap DONE!!!!!!!!!");
    }

    // ================================================================
    // Port of Controller.loadInfoMap(Message msg)
    // Spawns mobs, NPCs, ground items, waypoints into the current game scene
    // ================================================================
    public static void LoadInfoMap(CmdModel packet)
    {
        try
        {
            // The small-image cache is cleared only at zoom level 1.
            if (mGraphics.zoomLevel == 1)
                SmallImage.clearHastable();

            // ---- Character position ----
            Char.myCharz().cx = Char.myCharz().cxFocus = Char.myCharz().cxSend = packet.Read<short>();
            // Each coordinate goes to three fields (position, focus and last-sent), and the shadow
            // starts at the same point.
            Char.myCharz().cy = Char.myCharz().cyFocus = Char.myCharz().cySend = packet.Read<short>();
            Char.myCharz().xSd = Char.myCharz().cx;
            Char.myCharz().ySd = Char.myCharz().cy;

            GD.Print($"head= {Char.myCharz().head} body= {Char.myCharz().body} left= {Char.myCharz().leg} " + $"x= {Char.myCharz().cx} y= {Char.myCharz().cy} chung toc= {Char.myCharz().cgender}");

            // The facing direction is set only near the edges. An x from 0 to 100 faces right (1),
            // an x within 100 px of pxw faces left (-1), and anything else keeps the old
            // direction. Example: with pxw 2000, cx 1950 faces -1.
            if (Char.myCharz().cx is >= 0 and <= 100)
                Char.myCharz().cdir = 1;
            else if (Char.myCharz().cx >= TileMap.pxw - 100 && Char.myCharz().cx <= TileMap.pxw)
                Char.myCharz().cdir = -1;

            GameCanvas.debug("SA75x4", 2);

            // ---- Waypoints ----
            int count = packet.Read<short>();
            GD.Print($"vGo size= {count}");

            // The info1 offset from the camera is computed only while info1 is not done.
            if (!GameScr.info1.isDone)
            {
                GameScr.info1.cmx = Char.myCharz().cx - GameScr.cmx;
                GameScr.info1.cmy = Char.myCharz().cy - GameScr.cmy;
            }

            for (int i = 0; i < count; i++)
            {
                // The waypoint object is created and its reference dropped. Its fields are four
                // shorts, two bools and a string, read in argument order.
                _ = new Waypoint(
                    packet.Read<short>(), packet.Read<short>(),
                    packet.Read<short>(), packet.Read<short>(),
                    packet.ReadBool(), packet.ReadBool(),
                    packet.ReadString());
            }

            Resources.UnloadUnusedAssets();

            GameCanvas.debug("SA75x5", 2);

            // ---- Mobs ----
            count = packet.Read<short>();
            // newMob is cleared, but vMob is only appended to in this method.
            Mob.newMob.removeAllElements();
            for (int i = 0; i < count; i++)
            {
                // Mob fields are read in argument order: five bools, two shorts, long, int, long,
                // and four shorts. The boss flag follows after the constructor.
                var mob = new Mob(
                    i,
                    packet.ReadBool(), packet.ReadBool(),
                    packet.ReadBool(), packet.ReadBool(), packet.ReadBool(),
                    packet.Read<short>(), packet.Read<short>(),
                    packet.Read<long>(), packet.Read<int>(), packet.Read<long>(),
                    packet.Read<short>(), packet.Read<short>(),
                    packet.Read<short>(), packet.Read<short>());

                mob.xSd = mob.x;
                mob.ySd = mob.y;
                mob.isBoss = packet.ReadBool();
                // Mob.arrMobTemplate must already hold this template id, or the lookup throws and
                // the whole load stops. For a non-zero template type, every third index faces
                // left, and x shifts by 10 - (i % 20). Example: i = 0 moves +10, i = 15 moves -5,
                // i = 25 moves +5.
                if (Mob.arrMobTemplate[mob.templateId].type != 0)
                {
                    mob.dir = (i % 3 == 0) ? -1 : 1;
                    mob.x += 10 - (i % 20);
                }
                mob.isMobMe = false;
                // A boss is added to vMob as a NewBoss built from the mob's position, template,
                // hp, maxHp and sys. The plain Mob object is not added.
                if (mob.isBoss)
                {
                    var boss = new NewBoss(i, (short)mob.x, (short)mob.y, mob.templateId, mob.hp, mob.maxHp, mob.sys);
                    GameScr.vMob.addElement(boss);
                }
                else
                    GameScr.vMob.addElement(mob);
            }
            // The player's own mobMe is added again only if no mob with its id is already in the
            // map, and it is placed 40 px above the player.
            if (Char.myCharz().mobMe != null && GameScr.findMobInMap(Char.myCharz().mobMe.mobId) == null)
            {
                Char.myCharz().mobMe.getData();
                Char.myCharz().mobMe.x = Char.myCharz().cx;
                Char.myCharz().mobMe.y = Char.myCharz().cy - 40;
                GameScr.vMob.addElement(Char.myCharz().mobMe);
            }

            count = packet.Read<short>();

            GameCanvas.debug("SA75x6", 2);

            // ---- NPCs ----
            count = packet.Read<short>();
            GD.Print($"NPC size= {count}");
            for (int i = 0; i < count; i++)
            {
                short npcStatus = packet.Read<short>();
                short nx = packet.Read<short>();
                short ny = packet.Read<short>();
                short templateId = packet.Read<short>();
                int uid = packet.Read<int>();
                // All five fields are read before any skip, so skipped NPCs do not shift the
                // stream. Template 6 is always skipped. Templates 7, 8 and 9 are skipped unless
                // taskId is at least 7 and the task is not 7 with index at most 1. Template 16 is
                // skipped while taskId is below 6. Example: task 7 at index 1 hides 7 to 9, at
                // index 2 shows them.
                if (templateId == 6) continue;
                if (!(Char.myCharz().taskMaint.taskId >= 7 &&
                      (Char.myCharz().taskMaint.taskId != 7 || Char.myCharz().taskMaint.index > 1)) &&
                    (templateId is 7 or 8 or 9)) continue;
                if (Char.myCharz().taskMaint.taskId < 6 && templateId == 16) continue;

                if (templateId == 4) // magic tree
                {
                    // This NPC is stored in GameScr.magicTree as well as vNpc, and magicTree(2) is
                    // sent to the server when it spawns.
                    GameScr.gI().magicTree = new MagicTree(i, npcStatus, nx, ny, templateId, uid);
                    Service.gI().magicTree(2);
                    GameScr.vNpc.addElement(GameScr.gI().magicTree);
                }
                else
                {
                    // Regular NPCs are placed 3 px lower than the sent y.
                    var npc = new Npc(i, npcStatus, nx, ny + 3, templateId, uid);
                    GameScr.vNpc.addElement(npc);
                }
            }

            GameCanvas.debug("SA75x7", 2);

            // ---- Ground items ----
            count = packet.Read<short>();
            string debugItemList = $"item: {count}";
            GD.Print($"item size = {count}");
            for (int i = 0; i < count; i++)
            {
                short itemId = packet.Read<short>();
                short itemTemplateId = packet.Read<short>();
                int itemX = packet.Read<short>();
                int itemY = packet.Read<short>();
                int ownerId = packet.Read<int>();
                short cat = 0;
                // Only an ownerId of -2 carries the extra short. For any other owner the last
                // argument stays 0.
                if (ownerId == -2)
                {
                    cat = packet.Read<short>();
                }

                var item = new ItemMap(ownerId, itemId, itemTemplateId, itemX, itemY, cat);
                bool already = false;
                // An item whose itemMapID is already in vItemMap is not added a second time. Its
                // fields are still read, so the stream stays aligned.
                for (int j = 0; j < GameScr.vItemMap.size(); j++)
                    if (((ItemMap)GameScr.vItemMap.elementAt(j)).itemMapID == item.itemMapID) { already = true; break; }
                if (!already)
                    GameScr.vItemMap.addElement(item);
                debugItemList += $"{itemTemplateId},";
            }
            Res.err("sl item on map " + debugItemList + "\n");
            // The current background items and this map's key list are cleared before background
            // items are read, so both describe only the new map.
            TileMap.vCurrItem.removeAllElements();
            if (mGraphics.zoomLevel == 1)
                BgItem.clearHashTable();
            BgItem.vKeysNew.removeAllElements();

            // Effects, weather flags and sky settings are reset before the key/value loop, on both
            // graphics paths, so each map's settings start from the same defaults.
            BackgroudEffect.isFog = false;
            BackgroudEffect.nCloud = 0;
            EffecMn.vEff.removeAllElements();
            BackgroudEffect.clearAll();
            Effect.newEff.removeAllElements();
            Effect.ClearPendingEffectReloads();
            TileMap.allowFlood = true;
            Sound.sTopSoundBG(SoundMn.RAIN);
            GameCanvas.customSkyColor = -1;
            GameCanvas.customBgLayersStr = null;
            GameCanvas.isNightSky = false;
            GameCanvas.isBoltEff = false;
            GameCanvas.boltActive = false;
            GameCanvas.lightningStrikesRemaining = 0;
            GameCanvas.lightningTimer = 0;

            // ---- Background items (high graphics) ----
            if (!GameCanvas.lowGraphic || TileMap.isVoDaiMap() || TileMap.mapID is 45 or 46 or 47 or 48)
            {
                // Background items are built when graphics are not low, or on maps where
                // isVoDaiMap is true, or on map ids 45 to 48. Otherwise the else branch below
                // reads past them.
                count = packet.Read<short>();
                debugItemList = "item high graphic: ";
                for (int i = 0; i < count; i++)
                {
                    short bgId = packet.Read<short>();
                    short bgX = packet.Read<short>();
                    short bgY = packet.Read<short>();

                    var tplLib = TileMap.getBIById(bgId);
                    // With no template for the id, idImage is bgId below 456 and 346 + (bgId -
                    // 456) from 456 on, and layer is 0. Example: bgId 460 gives idImage 350.
                    var bi = new BgItem
                    {
                        id = bgId,
                        idImage = tplLib?.idImage ?? (bgId < 456 ? bgId : (short)(346 + (bgId - 456))),
                        layer = tplLib?.layer ?? (sbyte)0,
                        x = bgX,
                        y = bgY,
                        dx = 0,
                        dy = 0,
                    };

                    // When isExistMoreOne is true, odd positions get trans 2 and even positions
                    // get 0. Map 45 always gets 0.
                    if (TileMap.isExistMoreOne(bi.id))
                    {
                        bi.trans = i % 2 != 0 ? 2 : 0;
                        if (TileMap.mapID == 45)
                            bi.trans = 0;
                    }

                    RALDARO.ClientNew.Infrastructure.GodotAdapters.Image? cached = null;
                    // The image is loaded only the first time its key (idImage as a string) is
                    // missing from imgNew. Later items with the same image reuse it.
                    if (!BgItem.imgNew.containsKey(bi.idImage + string.Empty))
                    {
                        // At zoom level 1, the image comes from the bundled png. If that is
                        // missing, a 1x1 placeholder is stored and the template is requested from
                        // the server.
                        if (mGraphics.zoomLevel == 1)
                        {
                            cached = GameCanvas.loadImage("/mapBackGround/" + bi.idImage + ".png");
                            if (cached == null)
                            {
                                cached = RALDARO.ClientNew.Infrastructure.GodotAdapters.Image.createRGBImage(new int[1], 1, 1, true);
                                Service.gI().getBgTemplate(bi.idImage);
                            }
                            BgItem.imgNew.put(bi.idImage + string.Empty, cached);
                        }
                        else
                        {
                            bool needFile = false;
                            // At other zoom levels the RMS copy is tried first. It counts as stale
                            // when its length modulo 127 differs from newSmallVersion for this
                            // image. Example: a 1000-byte copy gives 111 and is kept only if the
                            // stored value is 111.
                            byte[]? savedBytes = Rms.loadRMS("bgItem_" + bi.idImage);
                            if (savedBytes != null)
                            {
                                if (BgItem.newSmallVersion != null)
                                {
                                    GD.Print($"Small  last= {savedBytes.Length % 127}new Version= {BgItem.newSmallVersion[bi.idImage]}");
                                    if (savedBytes.Length % 127 != BgItem.newSmallVersion[bi.idImage])
                                        needFile = true;
                                }
                                if (!needFile)
                                {
                                    cached = RALDARO.ClientNew.Infrastructure.GodotAdapters.Image.createImage(savedBytes, 0, savedBytes.Length);
                                    // A stored copy that fails to decode falls back to the file
                                    // path, just like a missing or stale one.
                                    if (cached != null)
                                        BgItem.imgNew.put(bi.idImage + string.Empty, cached);
                                    else
                                        needFile = true;
                                }
                            }
                            else
                                needFile = true;

                            if (needFile)
                            {
                                cached = GameCanvas.loadImage("/mapBackGround/" + bi.idImage + ".png");
                                if (cached == null)
                                {
                                    cached = RALDARO.ClientNew.Infrastructure.GodotAdapters.Image.createRGBImage(new int[1], 1, 1, true);
                                    Service.gI().getBgTemplate(bi.idImage);
                                }
                                BgItem.imgNew.put(bi.idImage + string.Empty, cached);
                            }
                        }
                        // Only images newly loaded for this map are added to vKeysLast, the list
                        // the purge loop below scans.
                        BgItem.vKeysLast.addElement(bi.idImage + string.Empty);
                    }
                    // vKeysNew collects every image key used on this map, whether loaded now or
                    // earlier.
                    if (!BgItem.isExistKeyNews(bi.idImage + string.Empty))
                        BgItem.vKeysNew.addElement(bi.idImage + string.Empty);

                    bi.changeColor();
                    TileMap.vCurrItem.addElement(bi);
                    debugItemList += bgId + ",";
                }
                Res.err("item High Graphics: " + debugItemList);

                // purge cached images that are no longer referenced
                for (int i = 0; i < BgItem.vKeysLast.size(); i++)
                {
                    // Any key in vKeysLast that is not used on this map is dropped from imgNew
                    // together with its blend 1 and blend 3 variants. The i-- keeps the next key
                    // from being skipped after a removal.
                    string key = (string)BgItem.vKeysLast.elementAt(i);
                    if (!BgItem.isExistKeyNews(key))
                    {
                        BgItem.imgNew.remove(key);
                        if (BgItem.imgNew.containsKey(key + "blend" + 1)) BgItem.imgNew.remove(key + "blend" + 1);
                        if (BgItem.imgNew.containsKey(key + "blend" + 3)) BgItem.imgNew.remove(key + "blend" + 3);
                        BgItem.vKeysLast.removeElementAt(i);
                        i--;
                    }
                }

                // The key/value pairs are applied only after vCurrItem is filled, so index-based
                // keys such as bganim, bgprops and bgevents can address these items.
                short kvCount = packet.Read<short>();
                for (int i = 0; i < kvCount; i++)
                {
                    string key = packet.ReadString();
                    string val = packet.ReadString();
                    KeyValueAction(key, val);
                }
            }
            else
            {
                // The background items are read and discarded to keep the stream aligned, so
                // vCurrItem stays empty. The key/value pairs are still applied, but the
                // index-based background keys then find no items.
                int rawCount = packet.Read<short>();
                for (int i = 0; i < rawCount; i++) { packet.Read<short>(); packet.Read<short>(); packet.Read<short>(); }
                int kvCount = packet.Read<short>();
                for (int i = 0; i < kvCount; i++) { string key = packet.ReadString(); string val = packet.ReadString(); KeyValueAction(key, val); }
            }

            TileMap.bgType = packet.Read<sbyte>();
            // The teleport byte is last in the packet, so the map switch finishes only after the
            // scene and every key/value pair are in place.
            LoadCurrMap(packet.Read<sbyte>());
            WorldWeatherEngine.Update();
            // isLoadingMap is cleared only after LoadCurrMap returns. The bglayers key skips its
            // background reload while this flag is set.
            Char.isLoadingMap = false;
            GameCanvas.debug("SA75x8", 2);
            Resources.UnloadUnusedAssets();
            GC.Collect();
            GD.Print("[ LOAD INFO MAP ]    [DONE]   in game");
        }
        catch (Exception e)
        {
            // Any failure logs the error and stops the load. If it happens before LoadCurrMap, the
            // map switch does not complete.
            Res.err("[error] [TAI LOADMAP INFO]" + e.StackTrace + e.Message);
        }
    }

    // ================================================================
    // Port of Controller.KeyValue(String key, String value)
    // Handles map-level meta properties (bgitem, eff, climate, weather, etc.)
    // ================================================================
    public static void KeyValueAction(string key, string value)
    {
        // ---- eff  ------------------------------------------------
        if (key.Equals("eff"))
        {
            string[] p = Res.split(value, ".", 0);
            int efId = int.Parse(p[0]);
            int loop = int.Parse(p[1]);
            int ex = int.Parse(p[2]);
            int ey = int.Parse(p[3]);
            int dx = p.Length > 4 ? int.Parse(p[4]) : -1, dy = p.Length > 5 ? int.Parse(p[5]) : 1;
            var eff = new Effect(efId, ex, ey, loop, dx, dy)
            {
                isMapStaticEff = true
            };
            if (p.Length > 6)
            {
                int typeEff = int.Parse(p[6]);
                // A typeEff of 0 or less keeps the constructor's value. indexFrom and indexTo need
                // at least 9 parts.
                if (typeEff > 0)
                    eff.typeEff = typeEff;
                if (p.Length > 8)
                {
                    eff.indexFrom = int.Parse(p[7]);
                    eff.indexTo = int.Parse(p[8]);
                }
            }
            // Lighting needs at least 14 parts. Part 9 equal to "1" enables it. An intensity above
            // 10 is divided by 100. Example: 80 becomes 0.8, while 5 stays 5. The fallback color
            // is (1, 0.58, 0.16, 1). Any parse failure in this block is swallowed and leaves
            // LightingConfig unset.
            if (p.Length >= 14)
            {
                try {
                    bool hasLight = p[9] == "1";
                    if (hasLight) {
                        float lRad = float.Parse(p[10], System.Globalization.CultureInfo.InvariantCulture);
                        string lCol = p[11];
                        float lInt = float.Parse(p[12], System.Globalization.CultureInfo.InvariantCulture);
                        if (lInt > 10f) lInt /= 100f;
                        float lOffY = float.Parse(p[13], System.Globalization.CultureInfo.InvariantCulture);
                        eff.LightingConfig = new WorldLightingManager.LightConfig {
                            Enabled = true,
                            Radius = lRad,
                            Color = WorldLightingManager.ParseHexColor(lCol, (Godot.Color)new RALDARO.ClientNew.Infrastructure.Collections.Color(1f, 0.58f, 0.16f, 1.0f)),
                            Intensity = lInt,
                            OffsetY = lOffY
                        };
                    } else {
                        eff.LightingConfig = new WorldLightingManager.LightConfig { Enabled = false };
                    }
                } catch { }
            }
            // Parse dynamic event IDs at index 14 (e.g. "1_2" or "0")
            if (p.Length >= 15)
            {
                // Event ids are split on '_' or ','. Non-numeric or non-positive entries are
                // ignored, and "0" adds nothing. Example: "1_2,5" adds 1, 2 and 5.
                string eventInfo = p[14];
                if (!string.IsNullOrEmpty(eventInfo) && eventInfo != "0") {
                    string[] evStr = eventInfo.Split(new char[] { '_', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var s in evStr) {
                        if (int.TryParse(s, out int evId) && evId > 0) {
                            eff.AddEventId(evId);
                        }
                    }
                }
            }
            // Index 15: enabled flag ('1' hoặc '0')
            if (p.Length >= 16)
            {
                // With 16 or more parts, part 15 is the enabled flag, and only the value 1
                // enables.
                if (int.TryParse(p[15], out int enVal)) {
                    eff.enabled = (enVal == 1);
                }
            }
            // Index 16: trans (hiệu ứng alpha layer)
            if (p.Length >= 17)
            {
                if (int.TryParse(p[16], out int transVal)) {
                    eff.trans = transVal;
                }
            }
            // Index 17: isCenter (neo tại tâm)
            if (p.Length >= 18)
            {
                // isCenter needs 18 parts. With exactly 16, part 15 is also read as a trans value:
                // a value above 1 sets trans and forces enabled on. Example: part 15 = "3" first
                // sets enabled false above, then enabled true and trans 3 here.
                if (int.TryParse(p[17], out int ctVal)) {
                    eff.isCenter = (ctVal == 1);
                }
            }
            else if (p.Length == 16)
            {
                // Tương thích ngược
                if (int.TryParse(p[15], out int legacyTrans) && legacyTrans > 1)
                {
                    eff.enabled = true;
                    eff.trans = legacyTrans;
                }
            }
            // The effect is added with whatever parts were present. Any part not given keeps its
            // constructor or default value.
            EffecMn.addEff(eff);
            return;
        }

        // ---- beff_clouds / beff_water -----------------------------
        if (key.Equals("beff_clouds"))
        {
            // Only "13" adds cloud effect 13, and only at graphics level 1 or below when it is not
            // already present. Any other value removes it. Water works the same way with "10" and
            // effect 10.
            if (value == "13") {
                if (Panel.graphics <= 1 && !BackgroudEffect.HasEffect(13))
                    BackgroudEffect.addEffect(13);
            }
            else BackgroudEffect.removeEffectType(13);
            return;
        }
        if (key.Equals("beff_water"))
        {
            if (value == "10") {
                if (Panel.graphics <= 1 && !BackgroudEffect.HasEffect(10))
                    BackgroudEffect.addEffect(10);
            }
            else BackgroudEffect.removeEffectType(10);
            return;
        }

        // ---- generic beff  ----------------------------------------
        if (key.StartsWith("beff") && Panel.graphics <= 1)
        {
            // This catches every other key starting with "beff", and only at graphics level 1 or
            // below. Above that level the key matches nothing further down and is ignored. Effects
            // 0 and 12 also start rain and its sound, 3 sets storm, and 1 or 2 set autumn.
            int beffId = int.Parse(value);
            BackgroudEffect.addEffect(beffId);
            if (beffId is 0 or 12) { TileMap.isRain = true; SoundMn.gI().rain(); }
            if (beffId == 3) TileMap.isStorm = true;
            if (beffId is 1 or 2) { TileMap.isAutumn = true; return; }
            return;
        }

        // ---- climate ----------------------------------------------
        if (key.Equals("climate"))
        {
            // The climate is stored as raw text. The season key reads it, so climate must come
            // before season in the list for it to count.
            TileMap.currClimate = value;
            return;
        }

        // ---- temp -------------------------------------------------
        if (key.Equals("temp"))
        {
            // A value that does not parse as an int leaves the temperature unchanged. Humidity and
            // game_day follow the same rule.
            if (int.TryParse(value, out int tempVal))
                TileMap.currTemperature = tempVal;
            return;
        }

        // ---- charms -----------------------------------------------
        if (key.Equals("charms"))
        {
            Panel.updateCharms(value);
            return;
        }

        // ---- humidity ---------------------------------------------
        if (key.Equals("humidity"))
        {
            if (int.TryParse(value, out int humVal))
                TileMap.currHumidity = humVal;
            return;
        }

        // ---- game_day ---------------------------------------------
        if (key.Equals("game_day"))
        {
            if (int.TryParse(value, out int dayVal))
                TileMap.currGameDay = dayVal;
            return;
        }

        // ---- season -----------------------------------------------
        if (key.Equals("season"))
        {
            TileMap.currSeason = value;
            // isAutumn is true only for "Autumn" when the climate is empty or "temperate".
            // Example: climate "tropical" followed by season "Autumn" sets it false.
            bool isTemp = string.IsNullOrEmpty(TileMap.currClimate) || TileMap.currClimate == "temperate";
            TileMap.isAutumn = value.Equals("Autumn") && isTemp;
            return;
        }

        // ---- weather ----------------------------------------------
        if (key.Equals("weather"))
        {
            // Weather effects are cleared before each value is applied. Storm adds effects 0 and
            // 3, rain adds 0 plus 12 when heavy, snow adds 11, and any unknown value just turns
            // rain and storm off and stops the rain sound.
            TileMap.currWeather = value;
            BackgroudEffect.clearWeatherEffects();
            
            if (value.Equals("Storm"))
            {
                TileMap.isStorm = true; TileMap.isRain = true;
                BackgroudEffect.addEffect(0); BackgroudEffect.addEffect(3);
                SoundMn.gI().rain(); return;
            }
            if (value.Equals("RainHeavy") || value.Equals("RainLight"))
            {
                TileMap.isRain = true; TileMap.isStorm = false;
                BackgroudEffect.addEffect(0);
                if (value.Equals("RainHeavy")) BackgroudEffect.addEffect(12);
                SoundMn.gI().rain(); return;
            }
            if (value.Equals("Snow"))
            {
                TileMap.isRain = false; TileMap.isStorm = false;
                Sound.sTopSoundBG(SoundMn.RAIN);
                BackgroudEffect.addEffect(11);
                return;
            }
            if (value.Equals("AutumnLeaves"))
            {
                TileMap.isRain = false; TileMap.isStorm = false;
                Sound.sTopSoundBG(SoundMn.RAIN);
                BackgroudEffect.addEffect(1); // type 1 cho lá vàng rơi
                return;
            }
            if (value.Equals("Fog"))
            {
                TileMap.isRain = false; TileMap.isStorm = false;
                Sound.sTopSoundBG(SoundMn.RAIN);
                BackgroudEffect.addEffect(14); // type 14 cho sương mù
                return;
            }
            TileMap.isRain = false; TileMap.isStorm = false;
            Sound.sTopSoundBG(SoundMn.RAIN);
            return;
        }

        // ---- sky_color -------------------------------------------
        if (key.Equals("sky_color"))
        {
            // A non-numeric sky color is ignored, so the -1 set by LoadInfoMap stays in effect.
            if (int.TryParse(value, out int skyColor)) GameCanvas.customSkyColor = skyColor;
            return;
        }

        // ---- game gameplay synchronization -----------------------
        if (key.Equals("game_hour"))
        {
            // The hour is parsed with the invariant culture, so "6.5" reads the same on any
            // locale, and the time of the update is recorded alongside it.
            if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float gHour)) 
            {
                GameCanvas.gameHour = gHour;
                GameCanvas.lastCelestialUpdateMs = RALDARO.ClientNew.Infrastructure.GodotAdapters.mSystem.currentTimeMillis();
            }
            return;
        }
        if (key.Equals("minutes_per_day"))
        {
            // Only a positive value is accepted. Zero, negative or unparsable input keeps the
            // current day length.
            if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float mpd) && mpd > 0f) 
                GameCanvas.minutesPerGameDay = mpd;
            return;
        }
        if (key.Equals("allow_day_night"))
        {
            GameCanvas.allowDayNight = value == "1";
            return;
        }
        if (key.Equals("is_perpetual_dark"))
        {
            GameCanvas.isPerpetualDark = value == "1";
            // Perpetual dark also forces the night sky and a sky color of 0. The value "0" clears
            // only the flag and does not undo those two.
            if (GameCanvas.isPerpetualDark) {
                GameCanvas.isNightSky = true;
                GameCanvas.customSkyColor = 0;
            }
            return;
        }

        // ---- allow_flood ------------------------------------------
        if (key.Equals("allow_flood"))
        {
            TileMap.allowFlood = value == "1";
            return;
        }

        // ---- bglayers ---------------------------------------------
        if (key.Equals("bglayers"))
        {
            // Null values on either side count as empty. LoadInfoMap sets customBgLayersStr to
            // null before its key loop, so the first bglayers on a map is compared with an empty
            // string. The background reloads only outside map loading, after all data is loaded,
            // when the value changed and bgID is not -1.
            string oldVal = GameCanvas.customBgLayersStr ?? string.Empty;
            string newVal = value ?? string.Empty;
            bool isChanged = !string.Equals(oldVal, newVal, StringComparison.Ordinal);
            GameCanvas.customBgLayersStr = newVal;
            
            // Hot-reload backgrounds when changed dynamically during gameplay (e.g. mid-battle event)
            if (!Char.isLoadingMap && isChanged && GameScr.isLoadAllData)
            {
                if (TileMap.bgID != -1)
                {
                    TileMap.lastBgID = -1;
                    GameCanvas.loadBG(TileMap.bgID);
                }
            }
            return;
        }

        // ---- is_dark (mana night sky) -----------------------------
        if (key.Equals("is_dark"))
        {
            GameCanvas.isNightSky = value == "1";
            return;
        }
        
        // ---- events (GLOBAL) --------------------------------------
        if (key.Equals("events"))
        {
            try {
                // The whole set of active ids is replaced. Non-numeric parts are skipped, and an
                // empty value leaves an empty set.
                var activeIds = new HashSet<int>();
                if (!string.IsNullOrEmpty(value)) {
                    foreach (var part in value.Split(',')) {
                        if (int.TryParse(part, out int id)) activeIds.Add(id);
                    }
                }
                GameCanvas.activeWorldEventIds = activeIds;
            } catch { }
            return;
        }

        // ---- events_json -------------------------------------------
        if (key.Equals("events_json"))
        {
            GameCanvas.parseAndApplyWorldEventsJson(value);
            return;
        }

        // ---- npcdir -----------------------------------------------
        if (key.Equals("npcdir"))
        {
            try {
                // Entries look like "id:dir" separated by ';'. Every NPC whose template id or
                // npcId matches is turned. Example: "3:-1" turns every NPC with template 3 or
                // npcId 3 to face -1.
                foreach (string item in value.Split(';')) {
                    var parts = item.Split(':');
                    if (parts.Length >= 2 && int.TryParse(parts[0], out int npcId) && sbyte.TryParse(parts[1], out sbyte dir)) {
                        for (int i = 0; i < GameScr.vNpc.size(); i++) {
                            Npc n = (Npc)GameScr.vNpc.elementAt(i);
                            if (n != null && (n.template?.npcTemplateId == npcId || n.npcId == npcId)) {
                                n.cdir = dir;
                            }
                        }
                    }
                }
            } catch { }
            return;
        }

        // ---- bganim -----------------------------------------------
        if (key.Equals("bganim"))
        {
            try {
                // Every background item is first reset to the defaults (type 0, amplitude 0.018,
                // speed 1, not autumn). Then each "index:type:amp:speed:autumn" entry, where index
                // is the position in vCurrItem, overrides one item. A bad number stops the
                // remaining entries, and earlier ones stay applied.
                if (TileMap.vCurrItem != null) {
                    for (int i = 0; i < TileMap.vCurrItem.size(); i++) {
                        if (TileMap.vCurrItem.elementAt(i) is BgItem bi) {
                            bi.animType = 0;
                            bi.animAmp = 0.018f;
                            bi.animSpeed = 1f;
                            bi.isAutumn = false;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(value)) {
                    foreach (string item in value.Split(';', StringSplitOptions.RemoveEmptyEntries)) {
                        string[] parts = item.Split(':');
                        if (parts.Length >= 5 && int.TryParse(parts[0], out int idx)) {
                            if (TileMap.vCurrItem != null && idx >= 0 && idx < TileMap.vCurrItem.size()) {
                                if (TileMap.vCurrItem.elementAt(idx) is BgItem bi) {
                                    bi.animType = int.Parse(parts[1]);
                                    bi.animAmp = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
                                    bi.animSpeed = float.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture);
                                    bi.isAutumn = parts[4] == "1";
                                }
                            }
                        }
                    }
                }
            } catch { }
            return;
        }

        // ---- bgprops (Z-order layer và lens flare) -----------------
        if (key.Equals("bgprops"))
        {
            try {
                // Each item's layer goes back to its template's layer (0 with no template), and
                // emissive, corona and decor are cleared. Entries are
                // "index:layer:emissive:radius:color", with optional decor, trans and isCenter at
                // parts 5 to 7. A negative layer is ignored. Example: "0:2:1:30:255" puts item 0
                // on layer 2, emissive, with radius 30 and color 255.
                if (TileMap.vCurrItem != null) {
                    for (int i = 0; i < TileMap.vCurrItem.size(); i++) {
                        if (TileMap.vCurrItem.elementAt(i) is BgItem bi) {
                            var tpl = TileMap.getBIById(bi.id);
                            bi.layer = tpl != null ? tpl.layer : (sbyte)0;
                            bi.isEmissive = false;
                            bi.coronaRadius = 0;
                            bi.coronaColor = 0;
                            bi.decorType = string.Empty;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(value)) {
                    foreach (string item in value.Split(';', StringSplitOptions.RemoveEmptyEntries)) {
                        string[] parts = item.Split(':');
                        if (parts.Length >= 5 && int.TryParse(parts[0], out int idx)) {
                            if (TileMap.vCurrItem != null && idx >= 0 && idx < TileMap.vCurrItem.size()) {
                                if (TileMap.vCurrItem.elementAt(idx) is BgItem bi) {
                                    if (sbyte.TryParse(parts[1], out sbyte layerVal) && layerVal >= 0)
                                        bi.layer = layerVal;
                                    bi.isEmissive = parts[2] == "1";
                                    if (int.TryParse(parts[3], out int rad))
                                        bi.coronaRadius = rad;
                                    if (int.TryParse(parts[4], out int col))
                                        bi.coronaColor = col;
                                    if (parts.Length >= 6)
                                        bi.decorType = parts[5];
                                    if (parts.Length >= 7 && int.TryParse(parts[6], out int tr))
                                        bi.trans = tr;
                                    if (parts.Length >= 8 && int.TryParse(parts[7], out int ct))
                                        bi.isCenter = (ct == 1);
                                }
                            }
                        }
                    }
                }
            } catch { }
            return;
        }

        // ---- bgevents (Local Layer event binds) --------------------
        if (key.Equals("bgevents"))
        {
            try {
                // Event ids are reset on every item first. An entry "idx:events" only adds ids.
                // "idx:state:events" also sets enabled from state "1". Example: "4:1:2_3" enables
                // item 4 with events 2 and 3, while "4:2_3" adds the events and leaves enabled
                // unchanged.
                if (TileMap.vCurrItem != null) {
                    for (int i = 0; i < TileMap.vCurrItem.size(); i++) {
                        if (TileMap.vCurrItem.elementAt(i) is BgItem bi) {
                            bi.ResetEventIds();
                        }
                    }
                }
                if (!string.IsNullOrEmpty(value) && TileMap.vCurrItem != null) {
                    foreach (string item in value.Split(';', StringSplitOptions.RemoveEmptyEntries)) {
                        var parts = item.Split(':');
                        if (parts.Length >= 2 && int.TryParse(parts[0], out int idx) && idx >= 0 && idx < TileMap.vCurrItem.size()) {
                            if (TileMap.vCurrItem.elementAt(idx) is BgItem bi) {
                                string eventStr = parts[1];
                                
                                // Read circuit state parameter if available (layer:state:events)
                                if (parts.Length >= 3) {
                                    bi.enabled = parts[1] == "1";
                                    eventStr = parts[2];
                                }
                                
                                var evStr = eventStr.Split(new char[] { '_', ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var es in evStr) {
                                    if (int.TryParse(es, out int evId) && evId > 0) {
                                        bi.AddEventId(evId);
                                    }
                                }
                            }
                        }
                    }
                }
            } catch { }
            return;
        }

        // ---- npcevents (Independent bossNPC event binds) -----------
        if (key.Equals("npcevents"))
        {
            try {
                // Unlike npcdir, an NPC with a template is matched only by its template id, and
                // npcId is used only when the template is null. Event ids are reset on every NPC
                // before the entries are applied.
                if (GameScr.vNpc != null) {
                    for (int i = 0; i < GameScr.vNpc.size(); i++) {
                        if (GameScr.vNpc.elementAt(i) is Npc n) {
                            n.ResetEventIds();
                        }
                    }
                }
                if (!string.IsNullOrEmpty(value) && GameScr.vNpc != null) {
                    foreach (string item in value.Split(';', StringSplitOptions.RemoveEmptyEntries)) {
                        var parts = item.Split(':');
                        if (parts.Length >= 2 && int.TryParse(parts[0], out int npcId)) {
                            var evStr = parts[1].Split(new char[] { '_', ',' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < GameScr.vNpc.size(); i++) {
                                if (GameScr.vNpc.elementAt(i) is Npc n) {
                                    if ((n.template != null ? n.template.npcTemplateId == npcId : n.npcId == npcId)) {
                                        foreach (var es in evStr) {
                                            if (int.TryParse(es, out int evId) && evId > 0) {
                                                n.AddEventId(evId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } catch { }
            return;
        }

        // ---- nature_json (Cấu hình trôi nổi, chim bay đa vùng) -----
        if (key.Equals("nature_json"))
        {
            // The JSON is passed through unchanged, so parsing it and any failure are left to
            // GameCanvas.
            GameCanvas.parseAndApplyNatureEffectsJson(value);
            return;
        }

        // ---- nature_reload (Nạp lại file cấu hình từ server) -------
        if (key.Equals("nature_reload") || key.Equals("reload_nature"))
        {
            // Both key spellings trigger the same reload, and the value is ignored.
            GameCanvas.loadNatureEffectsConfig(true);
            return;
        }
    }
}
