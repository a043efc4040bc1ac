/*
 * Draws a fixed-size status frame for the local character and for whatever that character has
 * focused: another character, a live mob or an NPC. PaintPlayerFrame and PaintTargetFrame collect
 * HP, MP, level and progress values, build a level caption, and pass them to PaintFrameStructure
 * together with an avatar-drawing delegate. PaintFrameStructure then lays out the box, the avatar
 * cell, the name and three bars. For focused characters, TryGetCompanionInfo decides whether the
 * target is treated as a companion and may raise a party slot's stored exp as a side effect. Each
 * avatar painter clips to the avatar cell and resets the clip to the whole canvas in a finally
 * block.
 */
using System;
using System.Globalization;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Localization;
using ElleVia.Pool;
using ElleVia.Utf8;

namespace RALDARO.ClientNew.UI.Components;

public static class UnitFrameRenderer
{
    /// <summary>
    /// Outer box size. PaintFrameStructure places bars from x+56 with width 104, so they end at
    /// x+160 and leave a 6px margin inside the 166px width. FRAME_HEIGHT also sets where the gauge
    /// line is drawn, just below the box.
    /// </summary>
    public const int FRAME_WIDTH = 166;
    public const int FRAME_HEIGHT = 52;

    /// <summary>
    /// Uses the largest suffix whose threshold num reaches. Values of 10 or more units keep one
    /// decimal and smaller ones keep two, with trailing zeros dropped by '#'. For example,
    /// 1,234,567 gives 1.23M, 15,500 gives 15.5K and 999 gives 999. The suffixed forms use the
    /// invariant culture, so the separator is '.'. Values below 1000, negatives included, use the
    /// plain ToString.
    /// </summary>
    public static string FormatNumber(long num)
    {
        if (num >= 1000000000) return (num / 1000000000.0).ToString(num / 1000000000.0 >= 10 ? "0.#" : "0.##", CultureInfo.InvariantCulture) + "B";
        if (num >= 1000000) return (num / 1000000.0).ToString(num / 1000000.0 >= 10 ? "0.#" : "0.##", CultureInfo.InvariantCulture) + "M";
        if (num >= 1000) return (num / 1000.0).ToString(num / 1000.0 >= 10 ? "0.#" : "0.##", CultureInfo.InvariantCulture) + "K";
        return num.ToString();
    }

    /// <summary>
    /// Names that start with "@" or "!@" go through LocalizationBridge.Resolve first, so the length
    /// limit applies to the resolved text. A longer name keeps maxLen-1 characters plus "..". For
    /// example, a 12-character name with maxLen 10 becomes 9 characters plus "..", 11 in total.
    /// </summary>
    private static string TruncateName(string name, int maxLen = 10)
    {
        if (string.IsNullOrEmpty(name)) return string.Empty;
        if (name.StartsWith("@") || name.StartsWith("!@")) name = LocalizationBridge.Resolve(name);
        if (name.Length <= maxLen) return name;
        return name.Substring(0, maxLen - 1) + "..";
    }

    /// <summary>
    /// Three checks run in order, and the first that applies wins: a name match in
    /// Char.companionParty, the player's own pet (matched by negated charID or by name), and then
    /// the isPet or isMiniPet flags. Bosses are rejected before any of them. On false, every out
    /// value stays at the zeros set below.
    /// </summary>
    private static bool TryGetCompanionInfo(Char target, out int level, out double expPercent, out long mp, out long maxMp)
    {
        level = 0; expPercent = 0; mp = 0; maxMp = 0;
        if (target == null) return false;

        if (GameplayModes.ElleViaMode.isBoss(target))
        {
            return false;
        }

        // Target, slot and pet names are all compared in this normalized form: whitespace trimmed
        // and leading '$' and '#' markers stripped. For example, "  $#Kiki " becomes "Kiki".
        string cleanTargetName = (target.cName?.Trim() ?? "").TrimStart('$', '#').Trim();

        Char player = Char.myCharz();
        Char myPet = Char.myPetz();

        // Dò tìm trực tiếp trong companionParty
        if (Char.companionParty != null && Char.companionParty.Count > 0)
        {
            for (int i = 0; i < Char.companionParty.Count; i++)
            {
                var slot = Char.companionParty[i];
                if (slot == null) continue;
                string cleanSlotName = (slot.name ?? "").TrimStart('$', '#').Trim();
                // An empty normalized name never matches, so a nameless target skips the party
                // scan and moves on to the pet checks.
                if (!string.IsNullOrEmpty(cleanTargetName) && !string.IsNullOrEmpty(cleanSlotName))
                {
                    // Names match only when they are equal, ignoring case. The first matching slot
                    // in party order wins.
                    bool isMatch = string.Equals(cleanTargetName, cleanSlotName, StringComparison.OrdinalIgnoreCase);

                    if (isMatch)
                    {
                        // The highest exp known from the target, the slot and, when names match,
                        // the player's pet is used, so a lagging source does not lower the
                        // displayed progress.
                        long synchronizedExp = Math.Max(target.cExp, slot.exp);
                        if (myPet != null && !string.IsNullOrEmpty(myPet.cName))
                        {
                            string cleanPetName = (myPet.cName ?? "").TrimStart('$', '#').Trim();
                            if (string.Equals(cleanTargetName, cleanPetName, StringComparison.OrdinalIgnoreCase))
                            {
                                synchronizedExp = Math.Max(synchronizedExp, myPet.cExp);
                            }
                        }
                        // Writes back into the shared party slot during painting. The slot's exp
                        // only ever increases here, and later frames read the raised value.
                        if (synchronizedExp > slot.exp) slot.exp = synchronizedExp;

                        var calcLevel = Engine.LevelExpEngine.CalculateLevelAndExp(synchronizedExp);
                        // A positive stored slot level takes precedence, and otherwise the
                        // computed level is used with a floor of 1. The progress percent always
                        // comes from the synchronized exp, even when the level comes from the
                        // slot.
                        level = slot.level > 0 ? slot.level : Math.Max(1, calcLevel.level);
                        expPercent = calcLevel.percent / 100.0;
        
                        // MP source order: the target's own values, then the player's pet when
                        // names match, otherwise a full bar set to half of max HP. For example,
                        // cHPFull 3000 gives mp = maxMp = 1500, and 100000 is used when max HP is
                        // unknown.
                        if (target.cMPFull > 0)
                        {
                            mp = target.cMP;
                            maxMp = target.cMPFull;
                        }
                        else if (myPet != null && myPet.cMPFull > 0 && string.Equals(cleanTargetName, (myPet.cName ?? "").TrimStart('$', '#').Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            mp = myPet.cMP;
                            maxMp = myPet.cMPFull;
                        }
                        else
                        {
                            maxMp = target.cHPFull > 0 ? target.cHPFull / 2 : 100000L;
                            mp = maxMp;
                        }
                        return true;
                    }
                }
            }
        }

        // Dò tìm chủ động nếu enemy đang target là pet của chính mình HOẶC tên của pet trùng khớp
        bool isMyPetTarget = myPet != null && player != null && 
                             (target.charID == -player.charID || 
                              (!string.IsNullOrEmpty(cleanTargetName) && string.Equals(cleanTargetName, (myPet.cName ?? "").TrimStart('$', '#').Trim(), StringComparison.OrdinalIgnoreCase)));

        // Reached only when no party slot matched. Here exp is checked before clevel, the reverse
        // of the isPet branch below.
        if (isMyPetTarget && myPet != null)
        {
            if (myPet.cExp > 0)
            {
                var calcLevel2 = Engine.LevelExpEngine.CalculateLevelAndExp(myPet.cExp);
                level = Math.Max(1, calcLevel2.level);
                expPercent = calcLevel2.percent / 100.0;
            }
            else if (myPet.clevel > 0)
            {
                level = Math.Max(1, myPet.clevel);
                expPercent = myPet.cLevelPercent / 100.0;
            }
            else
            {
                level = 1;
                expPercent = 0;
            }

            // With no pet max MP, the same synthetic full bar is used: half of the target's max
            // HP, or 100000.
            if (myPet.cMPFull > 0)
            {
                mp = myPet.cMP;
                maxMp = myPet.cMPFull;
            }
            else
            {
                maxMp = target.cHPFull > 0 ? target.cHPFull / 2 : 100000L;
                mp = maxMp;
            }
            return true;
        }

        // Dò tìm nếu là quái linh thú thuộc sở hữu của người chơi (isPet hoặc isMiniPet)
        if (target.isPet || target.isMiniPet)
        {
            if (target.clevel > 0)
            {
                level = Math.Max(1, target.clevel);
                expPercent = target.cLevelPercent / 100.0;
            }
            else if (target.cExp > 0)
            {
                var cl = Engine.LevelExpEngine.CalculateLevelAndExp(target.cExp);
                level = Math.Max(1, cl.level);
                expPercent = cl.percent / 100.0;
            }
            else
            {
                level = 1;
                expPercent = 0;
            }

            maxMp = target.cHPFull > 0 ? target.cHPFull / 2 : 100000L;
            mp = maxMp;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Max HP and MP fall back to 1 so that PaintFrameStructure's bar branch, which needs a
    /// positive max, still draws.
    /// </summary>
    public static void PaintPlayerFrame(mGraphics g, int x, int y)
    {
        var myChar = Char.myCharz();
        if (myChar == null) return;

        long hp = myChar.cHP;
        long hpFull = myChar.cHPFull > 0 ? myChar.cHPFull : 1L;

        long mp = myChar.cMP;
        long mpFull = myChar.cMPFull > 0 ? myChar.cMPFull : 1L;

        int level = myChar.clevel > 0 ? myChar.clevel : Engine.LevelExpEngine.CalculateLevelAndExp(myChar.cExp).level;
        // cLevelPercent is divided by 100 and clamped to 0–100, the scale PaintFrameStructure uses
        // for the progress bar width.
        double expPercent = myChar.cLevelPercent / 100.0;
        if (expPercent < 0) expPercent = 0;
        if (expPercent > 100) expPercent = 100;

        // Snap percentage for Level display text
        double levelPercentSnapped = System.Math.Floor(expPercent * 10) / 10.0;
        // The rented builder is disposed when the enclosing scope ends, and its ToString result is
        // passed on before that.
        using var levelText = ObjectPool.Rent<Utf8Builder>();
        int ipLevelPct = (int)levelPercentSnapped;
        int fpLevelPct = (int)System.Math.Round((levelPercentSnapped - ipLevelPct) * 10);
        if (fpLevelPct >= 10)
        {
            ipLevelPct++;
            fpLevelPct = 0;
        }

        levelText.Append("Lv."u8)
                 .Append(level)
                 .Append(" ("u8)
                 .Append(ipLevelPct)
                 .Append("."u8)
                 .Append(fpLevelPct)
                 .Append("%)"u8);

        // Passing true selects the blue border, steel-blue avatar border and gold progress fill.
        PaintFrameStructure(g, x, y, myChar.cName, hp, hpFull, false, mp, mpFull, false, expPercent, levelText.ToString(), (graph, ax, ay, aw, ah) => PaintCharAvatar(graph, myChar, ax, ay, aw, ah), true);

        // Đào vàng / Gauge nếu có
        if (myChar.gaugeDuration > 0 && myChar.maxGaugePoint > 0)
        {
            using var gaugeText = ObjectPool.Rent<Utf8Builder>();
            gaugeText.Append((myChar.strInfo ?? "").AsSpan())
                     .Append(":"u8)
                     .Append(myChar.gaugePoint)
                     .Append("/"u8)
                     .Append(myChar.maxGaugePoint);

            mFont.tahoma_7_yellow.drawString(g, gaugeText.ToString(), x + 4, y + FRAME_HEIGHT + 2, mFont.LEFT);
        }
    }

    /// <summary>
    /// The focus source is chosen in order: a focused character, then a focused mob that has
    /// nonzero status and positive HP, then an NPC with a template. If none applies, nothing is
    /// drawn.
    /// </summary>
    public static void PaintTargetFrame(mGraphics g, int x, int y)
    {
        var myChar = Char.myCharz();
        if (myChar == null) return;
        if (myChar.charFocus != null)
        {
            var target = myChar.charFocus;
            long hp = target.cHP;
            // An unknown max HP falls back to the current HP and then to 1, so the bar shows full
            // rather than being skipped.
            long hpFull = target.cHPFull > 0 ? target.cHPFull : (hp > 0 ? hp : 1L);

            bool isCompanion = TryGetCompanionInfo(target, out int compLevel, out double compExpPercent, out long compMp, out long compMaxMp);

            if (isCompanion)
            {
                // Snap percentage to 1 decimal place (Math.Floor) to prevent showing 100.0%
                double snappedExp = System.Math.Floor(compExpPercent * 10) / 10.0;
                using var levelText = ObjectPool.Rent<Utf8Builder>();
                int ip = (int)snappedExp;
                int fp = (int)System.Math.Round((snappedExp - ip) * 10);
                if (fp >= 10)
                {
                    ip++;
                    fp = 0;
                }
                levelText.Append("Lv."u8)
                         .Append(compLevel)
                         .Append(" ("u8)
                         .Append(ip)
                         .Append("."u8)
                         .Append(fp)
                         .Append("%)"u8);

                // Leading '$' and '#' are stripped before resolving, and TruncateName resolves
                // again only if the result starts with "@".
                PaintFrameStructure(g, x, y, LocalizationBridge.Resolve((target.cName ?? "").TrimStart('$', '#')), hp, hpFull, false, compMp, compMaxMp, false, compExpPercent, levelText.ToString(), (graph, ax, ay, aw, ah) => PaintCharAvatar(graph, target, ax, ay, aw, ah), false);
            }
            else
            {
                GameplayModes.ElleViaMode.isBoss(target);

                long mp = target.cMP;
                long mpFull = target.cMPFull;
                // hpFull is at least 1 here, so an unknown max MP becomes half of max HP.
                // perCentMp then scales it, with 0 or negative treated as 100. For example, hpFull
                // 8000 and perCentMp 25 give mpFull 4000 and mp 1000.
                if (mpFull <= 0)
                {
                    mpFull = hpFull > 0 ? hpFull / 2 : 5000000L;
                    mp = mpFull * (target.perCentMp > 0 ? target.perCentMp : 100) / 100L;
                }

                // Level comes from clevel, then computed exp, then 1. Progress defaults to 100 (a
                // full bar) when neither exp nor cLevelPercent is positive. This caption carries
                // no percent.
                int level = target.clevel > 0 ? target.clevel : (target.cExp > 0 ? Engine.LevelExpEngine.CalculateLevelAndExp(target.cExp).level : 1);
                double expPercentTarget = 100.0;
                if (target.cExp > 0)
                {
                    expPercentTarget = Engine.LevelExpEngine.CalculateLevelAndExp(target.cExp).percent / 100.0;
                }
                else if (target.cLevelPercent > 0)
                {
                    expPercentTarget = target.cLevelPercent / 100.0;
                }

                PaintFrameStructure(g, x, y, LocalizationBridge.Resolve(target.cName ?? ""), hp, hpFull, false, mp, mpFull, false, expPercentTarget, $"Lv.{level}", (graph, ax, ay, aw, ah) => PaintCharAvatar(graph, target, ax, ay, aw, ah), false);
            }
        }
        else if (myChar.mobFocus != null && myChar.mobFocus.status != 0 && myChar.mobFocus.hp > 0)
        {
            var mob = myChar.mobFocus;
            string name = mob.getTemplate()?.name ?? "Quái";
            long hp = mob.hp;
            long hpFull = mob.maxHp > 0 ? mob.maxHp : (hp > 0 ? hp : 1L);
            int level = mob.level;

            PaintFrameStructure(g, x, y, name, hp, hpFull, false, 1, 1, true, 100.0, $"Lv.{level}", (graph, ax, ay, aw, ah) => PaintMobAvatar(graph, mob, ax, ay, aw, ah), false);
        }
        else if (myChar.npcFocus != null && myChar.npcFocus.template != null)
        {
            var npc = myChar.npcFocus;
            string name = npc.template.name ?? "NPC";
            string levelText = "NPC";
            // The pea count replaces the "NPC" caption only when GameScr.gI() and its magic tree
            // are both available.
            if (npc.template.npcTemplateId == 4) // Cây thần Tiên Đậu
            {
                var magicTree = GameScr.gI()?.magicTree;
                if (magicTree != null) levelText = $"Đậu: {magicTree.currPeas}/{magicTree.maxPeas}";
            }

            // NPCs show both bars as infinite, with placeholder values of 1.
            PaintFrameStructure(g, x, y, name, 1, 1, true, 1, 1, true, 100.0, levelText, (graph, ax, ay, aw, ah) => PaintNpcAvatar(graph, npc, ax, ay, aw, ah), false);
        }
    }

    /// <summary>
    /// expPercent is on a 0–100 scale. Layout: avatar cell at (x+4, y+4) sized 48x34, with the name
    /// centered below it. Bars start at x+56 and are 104 wide: HP at y+4 (9px tall), MP at y+17
    /// (8px), progress at y+29 (6px), and the caption at y+38. Bar text is drawn 1px above each
    /// bar's top.
    /// </summary>
    private static void PaintFrameStructure(mGraphics g, int x, int y, string name, long hp, long maxHp, bool isInfinityHp, long mp, long maxMp, bool isInfinityMp, double expPercent, string levelText, Action<mGraphics, int, int, int, int> avatarPainter, bool isPlayer)
    {
        // 1. Khung tổng hộp với bo góc 6px và viền
        g.setColor(0x0E141C); // Charcoal graphite rich black
        g.fillRoundRect(x, y, FRAME_WIDTH, FRAME_HEIGHT, 6, 6);
        g.setColor(isPlayer ? 0x27496D : 0x6D2727); // Deep navy / Dark maroon border
        g.drawRoundRect(x, y, FRAME_WIDTH, FRAME_HEIGHT, 6, 6);

        // 2. Avatar box 48x34 lồng vào góc trái
        int avatarX = x + 4;
        int avatarY = y + 4;
        int avatarW = 48;
        int avatarH = 34;

        g.setColor(0x070B10); // Deep obsidian black
        g.fillRect(avatarX, avatarY, avatarW, avatarH);
        g.setColor(isPlayer ? 0x3A7BD5 : 0xD53A3A); // Steel blue / Crimson border
        g.drawRect(avatarX, avatarY, avatarW, avatarH);

        // Gọi vẽ mặt người đó hoặc cico quái bên trong ô 48x34 (đã bao bọc kẹp clip chuẩn)
        avatarPainter?.Invoke(g, avatarX, avatarY, avatarW, avatarH);

        // Tên nhân vật/mục tiêu ngay bên dưới avatar (căn giữa, cắt 10 ký tự)
        mFont.tahoma_7b_white.drawString(g, TruncateName(name, 10), avatarX + avatarW / 2, avatarY + avatarH + 1, mFont.CENTER);

        // 3. Các thanh bar ngang bên phải avatar
        int barX = x + 56;
        int barWidth = 104;

        // HP Bar
        int hpBarY = y + 4;
        int hpBarH = 9;
        // HP bar track/background
        g.setColor(0x2B0D0D); // Dark maroon track
        g.fillRect(barX, hpBarY, barWidth, hpBarH);

        if (isInfinityHp)
        {
            g.setColor(0xEB3B3B); // Ruby crimson
            g.fillRect(barX, hpBarY, barWidth, hpBarH);
            // Vẽ chữ HP cực ngắn: "∞/∞" choán <= 30px (barWidth/2 = 52px)
            mFont.tahoma_7_white.drawString(g, "∞/∞", barX + barWidth / 2, hpBarY - 1, mFont.CENTER);
        }
        else if (hp >= 0 && maxHp > 0)
        {
            // HP is clamped to max before the long-arithmetic width is computed. For example,
            // 2500/10000 gives 2500*104/10000 = 26px. Any positive HP gets at least 1px. Negative
            // HP skips both the fill and the text, and the text shows the unclamped value.
            long clampedHp = hp > maxHp ? maxHp : hp;
            int filledWidth = (int)(clampedHp * barWidth / maxHp);
            if (filledWidth <= 0 && hp > 0) filledWidth = 1;

            g.setColor(0xEB3B3B); // Ruby crimson
            g.fillRect(barX, hpBarY, filledWidth, hpBarH);

            using var hpText = ObjectPool.Rent<Utf8Builder>();
            hpText.Append(FormatNumber(hp).AsSpan())
                  .Append("/"u8)
                  .Append(FormatNumber(maxHp).AsSpan());

            mFont.tahoma_7_white.drawString(g, hpText.ToString(), barX + barWidth / 2, hpBarY - 1, mFont.CENTER);
        }
        g.setColor(0x4A1818); // Dark red border
        g.drawRect(barX, hpBarY, barWidth, hpBarH);

        // MP Bar
        int mpBarY = y + 17;
        int mpBarH = 8;
        // MP bar track/background
        g.setColor(0x091C2B); // Dark navy energy track
        g.fillRect(barX, mpBarY, barWidth, mpBarH);

        if (isInfinityMp)
        {
            g.setColor(0x2E86DE); // Ocean blue
            g.fillRect(barX, mpBarY, barWidth, mpBarH);
            // Vẽ chữ MP cực ngắn: "∞/∞"
            mFont.tahoma_7_white.drawString(g, "∞/∞", barX + barWidth / 2, mpBarY - 1, mFont.CENTER);
        }
        else if (mp >= 0 && maxMp > 0)
        {
            // Same rules as the HP bar. For example, 300/1200 gives 26px, and a positive MP too
            // small to register still shows 1px.
            long clampedMp = mp > maxMp ? maxMp : mp;
            int filledWidth = (int)(clampedMp * barWidth / maxMp);
            if (filledWidth <= 0 && mp > 0) filledWidth = 1;

            g.setColor(0x2E86DE); // Ocean blue
            g.fillRect(barX, mpBarY, filledWidth, mpBarH);

            using var mpText = ObjectPool.Rent<Utf8Builder>();
            mpText.Append(FormatNumber(mp).AsSpan())
                  .Append("/"u8)
                  .Append(FormatNumber(maxMp).AsSpan());

            mFont.tahoma_7_white.drawString(g, mpText.ToString(), barX + barWidth / 2, mpBarY - 1, mFont.CENTER);
        }
        g.setColor(0x133852); // Dark blue-slate border
        g.drawRect(barX, mpBarY, barWidth, mpBarH);

        // Tier Balance Bar
        int tierBarY = y + 29;
        int tierBarH = 6;
        // TierBalance bar track/background
        g.setColor(0x241D08); // Dark olive track
        g.fillRect(barX, tierBarY, barWidth, tierBarH);

        // For example, 37.5 gives 39px, with the width capped at 104. A zero or negative percent
        // leaves only the track.
        if (expPercent > 0)
        {
            int tierWidth = (int)(expPercent * barWidth / 100.0);
            if (tierWidth > barWidth) tierWidth = barWidth;
            g.setColor(isPlayer ? 0xF1C40F : 0x9B59B6); // Gold / Royal violet fill
            g.fillRect(barX, tierBarY, tierWidth, tierBarH);
        }
        g.setColor(0x47380F); // Dark bronze border
        g.drawRect(barX, tierBarY, barWidth, tierBarH);

        // Dòng chữ hiển thị sức mạnh và cấp độ
        int levelY = y + 38;
        mFont.tahoma_7b_yellow.drawString(g, levelText, barX + 2, levelY, mFont.LEFT);
    }

    /// <summary>
    /// If the head avatar image is loaded and is not the shared empty image, drawn is set.
    /// Otherwise the same draw call runs but drawn stays false, so the parts-based fallback below
    /// also paints.
    /// </summary>
    private static void PaintCharAvatar(mGraphics g, Char c, int x, int y, int w, int h)
    {
        if (c == null) return;
        g.setClip(x, y, w, h);
        try
        {
            int cx = x + w / 2;
            int cy = y + h / 2;
            int maxW = w - 4;
            int maxH = h - 4;

            int headId = c.getAvatar(c.head);
            bool drawn = false;
            if (headId != -1)
            {
                SmallImage.EnsureCapacity(headId);
                // The lookup is bounds-checked, so a head id beyond SmallImage.imgNew gives null
                // and takes the non-drawn path.
                var info = (SmallImage.imgNew != null && headId < SmallImage.imgNew.Length)
                              ? SmallImage.imgNew[headId]
                              : null;

                if (info != null && info.img != null && !ReferenceEquals(info.img, SmallImage.imgEmpty))
                {
                    SmallImage.drawSmallImageFit(g, headId, cx, cy, maxW, maxH, 0, 3);
                    drawn = true;
                }
                else
                {
                    SmallImage.drawSmallImageFit(g, headId, cx, cy, maxW, maxH, 0, 3);
                }
            }

            if (!drawn)
            {
                // Fallback về ảnh đầu theo parts nếu không có ảnh biến thân
                if (GameScr.parts != null && c.head >= 0 && c.head < GameScr.parts.Length)
                {
                    var part = GameScr.parts[c.head];
                    if (part?.pi != null && part.pi.Length > 0 && Char.CharInfo != null && Char.CharInfo.Length > 0)
                    {
                        SmallImage.drawSmallImageFit(g, part.pi[Char.CharInfo[0][0][0]].id, cx, cy, maxW, maxH, 0, 3);
                    }
                    else
                    {
                        c.paintHeadWithXY(g, x + 6, y + h - 4, 0);
                    }
                }
                else
                {
                    c.paintHeadWithXY(g, x + 6, y + h - 4, 0);
                }
            }
        }
        catch { }
        finally
        {
            // Any drawing exception is swallowed. The clip is then reset to the whole canvas, not
            // to whatever clip was active before the call.
            g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
        }
    }

    private static void PaintMobAvatar(mGraphics g, Mob mob, int x, int y, int w, int h)
    {
        if (mob == null) return;
        g.setClip(x, y, w, h);
        try
        {
            int cx = x + w / 2;
            int cy = y + h / 2;
            int maxW = w - 4;
            int maxH = h - 4;

            // Ưu tiên vẽ ảnh thay đổi body (smallBody / changBody) nếu quái đang trong trạng thái đặc biệt
            if (mob.changBody && mob.smallBody > 0)
            {
                SmallImage.drawSmallImageFit(g, mob.smallBody, cx, cy, maxW, maxH, 0, 3);
            }
            else
            {
                var mobTemplate = (Mob.arrMobTemplate != null && mob.templateId >= 0 && mob.templateId < Mob.arrMobTemplate.Length)
                                ? Mob.arrMobTemplate[mob.templateId]
                                : null;
                var mobData = mobTemplate?.data;
                
                if (mobData != null && mobData.frame != null && mobData.frame.Length > 0 && mobData.img != null)
                {
                    var frame0 = mobData.frame[0];
                    if (frame0.dx != null && frame0.dx.Length > 0 && frame0.idImg != null)
                    {
                        // Builds the union bounding box of frame 0's parts, where each part sits
                        // at (dx, dy) with its image's width and height. Parts without image info
                        // are skipped, and the loop stops at the shorter of dx and idImg.
                        int minDx = int.MaxValue, maxDx = int.MinValue;
                        int minDy = int.MaxValue, maxDy = int.MinValue;

                        for (int k = 0; k < frame0.dx.Length; k++)
                        {
                            if (k >= frame0.idImg.Length) break;
                            var info = mobData.getImageInfo(frame0.idImg[k]);
                            if (info == null) continue;

                            if (frame0.dx[k] < minDx) minDx = frame0.dx[k];
                            if (frame0.dx[k] + info.w > maxDx) maxDx = frame0.dx[k] + info.w;
                            if (frame0.dy[k] < minDy) minDy = frame0.dy[k];
                            if (frame0.dy[k] + info.h > maxDy) maxDy = frame0.dy[k] + info.h;
                        }

                        if (minDx < maxDx && minDy < maxDy)
                        {
                            int cw = maxDx - minDx;
                            int ch = maxDy - minDy;

                            // Scaling only ever shrinks to fit within the cell minus 4px (44x30).
                            // For example, a 88x40 box gives sx 0.5 and sy 0.75, so scale 0.5 and
                            // a 44x20 image centered in the cell.
                            float scale = 1f;
                            if (cw > maxW || ch > maxH)
                            {
                                float sx = (float)maxW / cw;
                                float sy = (float)maxH / ch;
                                scale = Math.Min(sx, sy);
                            }

                            int scaledW = (int)(cw * scale);
                            int scaledH = (int)(ch * scale);
                            int destXBase = cx - scaledW / 2;
                            int destYBase = cy - scaledH / 2;
                            for (int k = 0; k < frame0.dx.Length; k++)
                            {
                                if (k >= frame0.idImg.Length) break;
                                var info = mobData.getImageInfo(frame0.idImg[k]);
                                if (info == null) continue;

                                // Each part's offset is scaled relative to the box origin. Part
                                // sizes are rounded and kept at least 1px so small pieces do not
                                // vanish.
                                int relDx = (int)((frame0.dx[k] - minDx) * scale);
                                int relDy = (int)((frame0.dy[k] - minDy) * scale);
                                int scaledImgW = Math.Max(1, (int)Math.Round(info.w * scale));
                                int scaledImgH = Math.Max(1, (int)Math.Round(info.h * scale));

                                g.drawRegionScaled(
                                    mobData.img,
                                    info.x0, info.y0, info.w, info.h, 0,
                                    destXBase + relDx,
                                    destYBase + relDy,
                                    scaledImgW, scaledImgH, 0
                                );
                            }
                        }
                        else
                        {
                            // When no part resolves to image info the box stays empty, so the
                            // mob's own frame painter draws frame 0 at the cell center.
                            mobData.paintFrame(g, 0, cx, cy, 0, 0);
                        }
                    }
                }
            }
        }
        catch { }
        finally
        {
            g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
        }
    }

    private static void PaintNpcAvatar(mGraphics g, Npc npc, int x, int y, int w, int h)
    {
        if (npc == null) return;
        g.setClip(x, y, w, h);
        try
        {
            int cx = x + w / 2;
            int cy = y + h / 2;
            int maxW = w - 4;
            int maxH = h - 4;

            // A positive avatar id is drawn first. Otherwise the template's head part is used,
            // with the same index rule as PaintCharAvatar. If neither is available, nothing is
            // drawn.
            if (npc.avatar > 0)
            {
                SmallImage.drawSmallImageFit(g, npc.avatar, cx, cy, maxW, maxH, 0, 3);
            }
            else if (npc.template != null && GameScr.parts != null)
            {
                if (npc.template.headId >= 0 && npc.template.headId < GameScr.parts.Length)
                {
                    var part = GameScr.parts[npc.template.headId];
                    if (part?.pi != null && part.pi.Length > 0 && Char.CharInfo != null && Char.CharInfo.Length > 0)
                    {
                        SmallImage.drawSmallImageFit(g, part.pi[Char.CharInfo[0][0][0]].id, cx, cy, maxW, maxH, 0, 3);
                    }
                }
            }
        }
        catch { }
        finally
        {
            g.setClip(0, 0, GameCanvas.w, GameCanvas.h);
        }
    }
}
