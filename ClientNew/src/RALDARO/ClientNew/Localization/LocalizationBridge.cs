/*
 * Turns server-delivered text into the player's display language. It keeps per-language template,
 * button and boss-name tables, plus free-text rule maps, all loaded from a cached i18n.json.
 * Resolve expands '@tpl:', '@btn:', '@num:' and typed '@type:value' tokens; plain text goes
 * through a long chain of exact lookups and pattern rules in Translate and TranslateCore
 * (Vietnamese to English) or ToVietnamese (the reverse). The static constructor loads the cached
 * file, and LoadFromJsonText clears and rebuilds every table whenever it succeeds. A token of the
 * form 'ver:id' whose version disagrees with the stored one makes Resolve ask the server for that
 * single entry through RequestPullEntry. ApplyPulledEntry installs the reply in memory and
 * rewrites the cache file on a background task, while mResources.language picks the output (0
 * gives Vietnamese, 1 English).
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace RALDARO.ClientNew.Localization
{
    public static class LocalizationBridge
    {
        private static readonly Dictionary<int, ParamType[]> TemplateParamSchema = new();

        // Runtime translation map loaded from i18n.json rules.
        private static readonly Dictionary<int, string> TemplatesVI = new();
        /// <summary>
        /// Template and button text are held in parallel VI/EN maps keyed by the same numeric id. A
        /// null side is stored as an empty string, so a successful lookup can still yield empty
        /// text.
        /// </summary>
        private static readonly Dictionary<int, string> TemplatesEN = new();
        private static readonly Dictionary<string, int> ButtonKeyToId = new(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<int, string> ButtonsVI = new();
        private static readonly Dictionary<int, string> ButtonsEN = new();
        /// <summary>
        /// Version of each entry. File entries with v = 0 get no record here, so any version-bound
        /// reference to them counts as stale and triggers a pull.
        /// </summary>
        private static readonly Dictionary<int, ushort> TemplatesVer = new();
        private static readonly Dictionary<int, ushort> ButtonsVer = new();

        /// <summary>
        /// Taken from the file's top-level 'version' on each successful full load; pulled single
        /// entries leave it unchanged.
        /// </summary>
        public static int CurrentVersion { get; private set; } = 0;

        // On-demand pull bookkeeping: ids whose request is in flight.
        private static readonly HashSet<int> _pendingPullTplIds = new();
        /// <summary>
        /// An id stays in its pending set until ApplyPulledEntry removes it. A request that never
        /// gets a reply is therefore not re-sent for the rest of the session.
        /// </summary>
        private static readonly HashSet<int> _pendingPullBtnIds = new();
        /// <summary>
        /// Guards both pending sets and the table writes made by ApplyPulledEntry, and serialises
        /// the cache-file rewrites. Lookups elsewhere read the tables without taking it.
        /// </summary>
        private static readonly object _pullLock = new();

        /// <summary>
        /// The stored name may hold a '%1' slot for an instance number. With instanceNum 2, "Name
        /// %1" becomes "Name 2"; with the default -1 it becomes "Name". An unknown id yields "Boss
        /// #id" in either language.
        /// </summary>
        public static string GetBossName(int bossId, bool isEn = false, int instanceNum = -1)
        {
            if ((isEn ? BossNamesEN : BossNamesVI).TryGetValue(bossId, out var name))
            {
                if (instanceNum > 0 && name.Contains("%1"))
                    return name.Replace("%1", instanceNum.ToString());
                // " %1" is removed before the bare "%1" so no stray double space is left, then the
                // ends are trimmed.
                return name.Replace(" %1", "").Replace("%1", "").Trim();
            }
            return $"Boss #{bossId}";
        }

        /// <summary>
        /// Parse a raw server-delivered text payload of form "@tpl:ID|arg0|arg1...".
        /// Returns false when the input does not match this pattern.
        /// </summary>
        public static bool TryParseTpl(string raw, out int tplId, out string[] args)
        {
            // Both outputs are set before any early return, so a caller always sees -1 and an
            // empty array on failure.
            tplId = -1;
            args = Array.Empty<string>();
            if (string.IsNullOrEmpty(raw)) return false;
            // The marker may sit anywhere in the string, not only at the start; any text before it
            // is dropped.
            int atIdx = raw.IndexOf("@tpl:", StringComparison.Ordinal);
            if (atIdx < 0) return false;
            string payload = raw.Substring(atIdx + "@tpl:".Length);
            var parts = payload.Split('|');
            if (parts.Length == 0) return false;
            string idStr = parts[0].Trim();
            // The id token may carry a 'ver:id' prefix, and only the part after the colon is
            // parsed. "@tpl:3:120|a|b" gives tplId 120 and args ["a","b"], with the version
            // discarded. A colon at index 0 makes the whole token the parse target, which then
            // fails.
            int colon = idStr.IndexOf(':');
            // Negative ids are rejected even when they parse.
            if (!(colon > 0 ? int.TryParse(idStr.Substring(colon + 1), out tplId) : int.TryParse(idStr, out tplId))
                || tplId < 0) return false;
            if (parts.Length > 1)
            {
                // Arguments are every token after the id, untrimmed, with empty tokens kept;
                // "@tpl:7" returns true with an empty array.
                args = new string[parts.Length - 1];
                Array.Copy(parts, 1, args, 0, args.Length);
            }
            return true;
        }

        /// <summary>
        /// Chained literal replacements whose order matters. Longer phrases that contain shorter
        /// ones ("sát thương đòn kế", "tốc độ hồi phục") are replaced before "sát thương" and "tốc
        /// độ", or they would be split into half-translated pieces. For example, "Chiêu đấm Dragon
        /// +5% sát thương [1 đến 10]" becomes "Dragon Fist +5% damage [1 to 10]".
        /// </summary>
        public static string TranslateIntrinsic(string text)
        {
            // Null or empty input is returned as is, so null stays null here, unlike Translate,
            // which returns an empty string.
            if (string.IsNullOrEmpty(text)) return text;
            return text.Replace("sát thương đòn kế", "next hit damage")
                       .Replace("tốc độ hồi phục", "recovery speed")
                       .Replace("tốc độ", "speed")
                       .Replace("sát thương", "damage")
                       .Replace(" đến ", " to ")
                       .Replace("Vàng rơi từ quái", "Gold drop from monsters")
                       .Replace("Kinh nghiệm (EXP) khi đánh quái", "Monster EXP gained")
                       .Replace("Chí mạng liên tục khi HP dưới", "Continuous Critical when HP below")
                       .Replace("Chưa kích hoạt nội tại", "Intrinsic not activated")
                       .Replace("Bấm vào để xem chi tiết", "Tap to view details")
                       // Intrinsic Skill Names in English
                       .Replace("Chiêu đấm Dragon", "Dragon Fist")
                       .Replace("Chiêu đấm Demon", "Demon Fist")
                       .Replace("Chiêu đấm Galick", "Galick Gun Fist")
                       .Replace("Chiêu Kamejoko", "Kamehameha")
                       .Replace("Thái Dương Hạ San", "Solar Flare")
                       .Replace("Quả cầu kênh khi", "Spirit Bomb")
                       .Replace("Dịch chuyển tức thời", "Instant Transmission")
                       .Replace("Thôi miên", "Hypnosis")
                       .Replace("Khiên năng lượng", "Energy Shield")
                       .Replace("Biến Sôcôla", "Chocolate Beam")
                       .Replace("Chiêu Masenko", "Masenko")
                       .Replace("Trị thương", "Healing")
                       .Replace("Makankosappo", "Special Beam Cannon")
                       .Replace("Đẻ trứng", "Egg Laying")
                       .Replace("Liên hoàn", "Combo Strike")
                       .Replace("Chiêu Antomic", "Atomic Blast")
                       .Replace("Tự phát nổ", "Self-Destruct")
                       .Replace("Biến hình", "Great Ape Transformation")
                       .Replace("Huýt sáo", "Whistle")
                       .Replace("Trói", "Binding")
                       .Replace("Chiêu Kaioken", "Kaioken")
                       .Replace("Ma phong ba", "Mafuba (Evil Containment)");
        }

        /// <summary>
        /// Runs a series of independent keyword checks. Most rewrite s and carry on, so several can
        /// apply to one string, while the last few return a fixed English sentence. If nothing
        /// matched, the input comes back unchanged, which TranslateCore uses to detect a miss.
        /// </summary>
        public static string TranslateSkillDamInfo(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string s = text;
            
            // The true-damage rule returns early only when the text also mentions self max HP;
            // otherwise it falls through to the later rules.
            if (s.Contains("chuẩn mỗi giây bằng") || s.Contains("sát thương chuẩn") || s.Contains("damage chuẩn"))
            {
                if (s.Contains("max HP bản thân"))
                {
                    // Takes the first percentage in the text: "Gây sát thương chuẩn mỗi giây bằng
                    // 5% max HP bản thân" becomes "Deals 5% self max HP as true damage/s".
                    var m = System.Text.RegularExpressions.Regex.Match(s, @"(\d+%)");
                    if (m.Success) return "Deals " + m.Groups[1].Value + " self max HP as true damage/s";
                    // Reached only when no percentage is found; the same result is then built by
                    // phrase replacement.
                    return s.Replace("Gây sát thương chuẩn mỗi giây bằng", "Deals").Replace("Gây damage chuẩn mỗi giây bằng", "Deals").Replace("max HP bản thân", "self max HP as true damage/s");
                }
            }
            
            if (s.Contains("Tăng sức đánh:"))
            {
                s = s.Replace("Tăng sức đánh:", "Attack Power increase:");
            }
            
            if (s.Contains("Thời gian tác dụng:"))
            {
                // "mili giây" is replaced before "giây", so milliseconds become "ms" and not "mili
                // s".
                s = s.Replace("Thời gian tác dụng:", "Duration:")
                     .Replace("mili giây", "ms")
                     .Replace("giây", "s");
            }
            
            // Tested on s after the earlier rewrites. " damage" is appended at the end, so "Gây
            // sát thương 300%" becomes "Deals 300% damage".
            if (s.StartsWith("Gây sát thương ") || s.StartsWith("Gây damage "))
            {
                s = s.Replace("Gây sát thương ", "Deals ").Replace("Gây damage ", "Deals ") + " damage";
            }
            
            if (s.Contains("Ru ngủ kẻ thù"))
            {
                // Every "giây" in the string becomes "s", not only the one after the phrase.
                s = s.Replace("Ru ngủ kẻ thù", "Put enemy to sleep for").Replace("giây", "s");
            }
            
            if (s.Contains("Phục hồi"))
            {
                // "Phục hồi" is rewritten only when allies are mentioned; otherwise the text is
                // left for other rules.
                if (s.Contains("cho đồng đội") || s.Contains("đồng đội"))
                {
                    // "cho đồng đội" is replaced before the bare "đồng đội", so the result reads
                    // "for allies" and not "cho allies".
                    s = s.Replace("Phục hồi", "Restore").Replace(" và ", " & ").Replace("cho đồng đội", "for allies").Replace("đồng đội", "allies");
                }
            }
            
            if (s.Contains("Tự tái tạo HP MP"))
            {
                s = s.Replace("Tự tái tạo HP MP", "Regenerate HP & MP");
            }
            
            if (s.Contains("Tăng tạm thời") && s.Contains("mọi người xung quanh"))
            {
                s = s.Replace("Tăng tạm thời", "Temporarily increase").Replace("cho mọi người xung quanh và", "for nearby allies &").Replace("đòn chí mạng", "Critical hit");
            }
            
            if (s.Contains("Hy sinh") && s.Contains("kẻ thù"))
            {
                // The full sentence is replaced first; a lone "Hy sinh" left over is then covered
                // by the shorter replacement.
                s = s.Replace("Hy sinh, gây sát thương lớn cho kẻ thù", "Sacrifice self, dealing massive damage to enemy").Replace("Hy sinh", "Sacrifice self");
            }
            
            // From here on, each match returns a fixed sentence, discarding any rewrites already
            // made to s.
            if (s.Contains("Dịch chuyển tức thời và gây choáng kẻ thù"))
            {
                return "Instant transmission and stun enemy";
            }
            
            if (s.Contains("Vô hiệu các đòn tấn công"))
            {
                return "Nullify all incoming attacks";
            }
            
            if (s.Contains("Tạo quái đi theo hỗ trợ"))
            {
                return "Spawn minion to assist in battle";
            }
            
            if (s.Contains("Biến quái thành Sôcôla") || s.Contains("Biến thành Sôcôla"))
            {
                return "Turn target into Chocolate";
            }
            
            if (s.Contains("Tăng sức đánh, HP và tốc độ"))
            {
                return "Increase Attack Power, HP, and Speed";
            }
            
            if (s.Contains("Trói kẻ thù"))
            {
                return "Bind enemy";
            }
            
            // May be partly rewritten; callers compare it with the input to see whether anything
            // applied.
            return s;
        }

        // Loaded and deserialized attributes
        public static bool IsLoaded { get; private set; } = false;
        /// <summary>
        /// Case-insensitive Vietnamese-to-English map used by every free-text lookup. It is fed by
        /// templates without params, all buttons, every rule category and pulled entries.
        /// </summary>
        public static readonly Dictionary<string, string> ViToEnMap = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Reverse map used by ToVietnamese. After a full load it holds only single-line keys, and
        /// when two Vietnamese texts share one English value, the pair enumerated first wins;
        /// pulled entries overwrite directly.
        /// </summary>
        public static readonly Dictionary<string, string> EnToViMap = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Boss names are only replaced by a full load; pulls do not touch them.
        /// </summary>
        public static readonly Dictionary<int, string> BossNamesVI = new();
        public static readonly Dictionary<int, string> BossNamesEN = new();
        /// <summary>
        /// Strings already reported as untranslated. The set is locked on itself while adding, and
        /// a text is printed at most once per process.
        /// </summary>
        private static readonly HashSet<string> LoggedMissingRules = new();

        /// <summary>
        /// A static constructor runs before the first use of any member, so the first call into
        /// this class loads the cached file. Load errors are caught inside, so they cannot fail
        /// type initialisation.
        /// </summary>
        static LocalizationBridge()
        {
            TryLoadCachedI18n();
        }

        /// <summary>
        /// Load whatever i18n snapshot the device already has from its last session — either
        /// the last server push or a previous on-demand pull — so UI can translate instantly
        /// without waiting for the network. Runs safe (never throws).
        /// </summary>
        public static void TryLoadCachedI18n()
        {
            // Every exception is caught and printed, so a broken cache leaves the tables empty and
            // IsLoaded false instead of throwing.
            try
            {
                string cachedJson = RALDARO.ClientNew.Infrastructure.GodotAdapters.Resources.ReadConfigText("configs/i18n/i18n.json");
                // Missing or empty content leaves the current tables as they are.
                if (!string.IsNullOrEmpty(cachedJson)) LoadFromJsonText(cachedJson);
            }
            catch (Exception ex) { Godot.GD.PrintErr("[LocalizationBridge] TryLoadCachedI18n error: " + ex.Message); }
        }

        /// <summary>
        /// entryType 0 selects the template set; any other value selects the button set. The id is
        /// added under the lock, but the request is sent outside it so the network call never holds
        /// _pullLock.
        /// </summary>
        private static void RequestPullEntry(sbyte entryType, int id)
        {
            lock (_pullLock)
            {
                var set = entryType == 0 ? _pendingPullTplIds : _pendingPullBtnIds;
                if (!set.Add(id)) return; // already in flight — single request per id per session
            }
            // Send failures are swallowed, and the id stays marked pending, so it is not requested
            // again this session.
            try { Service.gI().requestI18nSync(2, entryType, id); } catch { }
        }

        /// <summary>
        /// Install one entry delivered by the server and persist it to disk so the next launch
        /// starts with the new text already cached.
        /// </summary>
        public static void ApplyPulledEntry(sbyte entryType, int id, ushort ver, string vi, string en, string[] paramNames)
        {
            // All table writes happen under _pullLock so they cannot interleave with
            // RequestPullEntry's set updates. Unlike a full load, nothing is cleared.
            lock (_pullLock)
            {
                if (entryType == 0)
                {
                    _pendingPullTplIds.Remove(id);
                    // The version is stored as given, so a later reference carrying the same
                    // version stops triggering pulls.
                    TemplatesVer[id] = ver;
                    TemplatesVI[id] = vi ?? string.Empty;
                    TemplatesEN[id] = en ?? string.Empty;
                    // As in LoadFromJsonText, a template with params gets a schema and is kept out
                    // of the free-text maps. A template without params becomes a lookup pair.
                    if (paramNames != null && paramNames.Length > 0)
                    {
                        var sch = new ParamType[paramNames.Length];
                        for (int i = 0; i < paramNames.Length; i++)
                            sch[i] = System.Enum.TryParse<ParamType>(paramNames[i], true, out var pt) ? pt : ParamType.Raw;
                        TemplateParamSchema[id] = sch;
                    }
                    else if (!string.IsNullOrEmpty(vi) && !string.IsNullOrEmpty(en))
                    {
                        // Unlike a full load, both directions are written straight away, replacing
                        // any existing pair for these texts.
                        ViToEnMap[vi] = en;
                        EnToViMap[en] = vi;
                    }
                }
                else
                {
                    // Buttons are always offered to the free-text maps when both sides are
                    // present, whatever paramNames holds.
                    _pendingPullBtnIds.Remove(id);
                    ButtonsVer[id] = ver;
                    ButtonsVI[id] = vi ?? string.Empty;
                    ButtonsEN[id] = en ?? string.Empty;
                    if (!string.IsNullOrEmpty(vi) && !string.IsNullOrEmpty(en))
                    {
                        ViToEnMap[vi] = en;
                        EnToViMap[en] = vi;
                    }
                }
            }
            // Persist off the network callback thread (file I/O must not block packet handling).
            System.Threading.Tasks.Task.Run(() => PersistPulledEntryToCache(entryType, id, ver, vi, en, paramNames));
        }

        /// <summary>
        /// Rewrites the cached file with one entry. It takes _pullLock so two background writes
        /// cannot interleave their read-modify-write of the file. It only patches an existing
        /// cache: if there is none, or its root is not a JSON object, the pulled value lives in
        /// memory only.
        /// </summary>
        private static void PersistPulledEntryToCache(sbyte entryType, int id, ushort ver, string vi, string en, string[] paramNames)
        {
            lock (_pullLock)
            try
            {
                string existing = RALDARO.ClientNew.Infrastructure.GodotAdapters.Resources.ReadConfigText("configs/i18n/i18n.json");
                if (string.IsNullOrEmpty(existing)) return;

                // JsonNode.Parse throws on malformed text, which the catch below absorbs.
                var root = System.Text.Json.Nodes.JsonNode.Parse(existing) as System.Text.Json.Nodes.JsonObject;
                if (root == null) return;

                // The section names match the I18nFileDto properties, so the next launch's
                // LoadFromJsonText reads the entry back.
                string mapKey = entryType == 0 ? "templates" : "buttons";
                var section = root[mapKey] as System.Text.Json.Nodes.JsonObject;
                if (section == null) { section = new System.Text.Json.Nodes.JsonObject(); root[mapKey] = section; }

                // The entry is written with the same keys I18nEntryDto reads: v, vi, en and, when
                // present, params. It replaces the whole object stored under that id.
                var entry = new System.Text.Json.Nodes.JsonObject { ["v"] = ver, ["vi"] = vi ?? string.Empty, ["en"] = en ?? string.Empty };
                if (paramNames != null && paramNames.Length > 0)
                {
                    var arr = new System.Text.Json.Nodes.JsonArray();
                    foreach (var n in paramNames) arr.Add(n);
                    entry["params"] = arr;
                }
                // Keyed by the decimal id string, matching the int.TryParse on keys during
                // loading.
                section[id.ToString()] = entry;

                // Written compactly; any failure here is swallowed by the catch.
                RALDARO.ClientNew.Infrastructure.GodotAdapters.Resources.WriteConfigText("configs/i18n/i18n.json", root.ToJsonString(new JsonSerializerOptions { WriteIndented = false }));
            }
            catch { /* best-effort cache; the in-memory value is already correct */ }
        }

        /// <summary>
        /// A null, empty or missing path is ignored silently; the file is read as UTF-8.
        /// </summary>
        public static void LoadFromJson(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath)) return;
            LoadFromJsonText(System.IO.File.ReadAllText(filePath, System.Text.Encoding.UTF8));
        }

        /// <summary>
        /// Replaces the whole translation state from one JSON document. Deserialisation happens
        /// before anything is cleared, so malformed JSON (caught below) or a "null" document leaves
        /// the previous tables intact. An exception after clearing would leave them partly rebuilt.
        /// </summary>
        public static void LoadFromJsonText(string json)
        {
            try
            {
                if (string.IsNullOrEmpty(json)) return;
                var data = JsonSerializer.Deserialize<I18nFileDto>(json);
                if (data == null) return;

                // Each table is cleared. The pending-pull sets and LoggedMissingRules are not, so
                // pulls already in flight are still matched by ApplyPulledEntry.
                TemplateParamSchema.Clear();
                TemplatesVI.Clear();
                TemplatesEN.Clear();
                ButtonKeyToId.Clear();
                ButtonsVI.Clear();
                ButtonsEN.Clear();
                TemplatesVer.Clear();
                ButtonsVer.Clear();
                // Recorded before the sections are read.
                CurrentVersion = data.version;
                ViToEnMap.Clear();
                EnToViMap.Clear();

                BossNamesVI.Clear();
                BossNamesEN.Clear();

                if (data.templates != null)
                {
                    foreach (var pair in data.templates)
                    {
                        // Entries whose key is not an integer, or whose value is null, are skipped
                        // silently.
                        if (int.TryParse(pair.Key, out int id) && pair.Value != null)
                        {
                            // Text is stored even when only one language is present; the empty
                            // side yields empty output.
                            TemplatesVI[id] = pair.Value.vi ?? string.Empty;
                            if (pair.Value.v > 0) TemplatesVer[id] = pair.Value.v; // absent key → 0, not a match
                            TemplatesEN[id] = pair.Value.en ?? string.Empty;

                            // A template listing params gets a positional schema and is not
                            // offered to ViToEnMap.
                            if (pair.Value.@params != null && pair.Value.@params.Count > 0)
                            {
                                var schema = new ParamType[pair.Value.@params.Count];
                                for (int i = 0; i < pair.Value.@params.Count; i++)
                                {
                                    schema[i] = Enum.TryParse<ParamType>(pair.Value.@params[i], true, out var pt) ? pt : ParamType.Raw;
                                }
                                TemplateParamSchema[id] = schema;
                            }
                            else
                            {
                                // Only complete pairs from parameterless templates become lookup
                                // rules. Buttons and rules read later overwrite the same
                                // Vietnamese key, compared case-insensitively.
                                if (!string.IsNullOrEmpty(pair.Value.vi) && !string.IsNullOrEmpty(pair.Value.en))
                                    ViToEnMap[pair.Value.vi] = pair.Value.en;
                            }
                        }
                    }
                }

                if (data.buttons != null)
                {
                    foreach (var pair in data.buttons)
                    {
                        if (int.TryParse(pair.Key, out int id) && pair.Value != null)
                        {
                            ButtonsVI[id] = pair.Value.vi ?? string.Empty;
                            if (pair.Value.v > 0) ButtonsVer[id] = pair.Value.v;
                            ButtonsEN[id] = pair.Value.en ?? string.Empty;
                            // A repeated key keeps the id of the last button read.
                            if (!string.IsNullOrEmpty(pair.Value.key))
                                ButtonKeyToId[pair.Value.key] = id;

                            // Button pairs enter the free-text map, so a label can translate even
                            // when it arrives as plain text.
                            if (!string.IsNullOrEmpty(pair.Value.vi) && !string.IsNullOrEmpty(pair.Value.en))
                                ViToEnMap[pair.Value.vi] = pair.Value.en;
                        }
                    }
                }

                if (data.boss_names != null)
                {
                    foreach (var pair in data.boss_names)
                    {
                        if (int.TryParse(pair.Key, out int id) && pair.Value != null)
                        {
                            // A boss with missing text in one language gets an empty name there,
                            // not the "Boss #id" fallback.
                            BossNamesVI[id] = pair.Value.vi ?? string.Empty;
                            BossNamesEN[id] = pair.Value.en ?? string.Empty;
                        }
                    }
                }

                // Bonus additional rules
                if (data.rules != null)
                {
                    // Category names are ignored and all rules merge into one map. Rules are read
                    // last, so they override template and button pairs with the same Vietnamese
                    // key.
                    foreach (var cat in data.rules.Values)
                    {
                        if (cat != null)
                            foreach (var rule in cat)
                                ViToEnMap[rule.Key] = rule.Value;
                    }
                }

                // Build the reverse map from single-line entries
                foreach (var pair in ViToEnMap)
                {
                    // Keys containing a line break are left out, so ToVietnamese handles
                    // multi-line English by splitting it into lines. An English value shared by
                    // several keys keeps the first pair enumerated.
                    if (pair.Key.IndexOf('\n') < 0 && pair.Key.IndexOf('\r') < 0 && !EnToViMap.ContainsKey(pair.Value))
                        EnToViMap[pair.Value] = pair.Key;
                }

                // Set only after a successful parse and never reset by later failures.
                IsLoaded = true;
                Godot.GD.Print($"[LocalizationBridge] Loaded i18n.json: {TemplatesVI.Count} templates, {ButtonsVI.Count} buttons, {ViToEnMap.Count} rules.");
            }
            catch (Exception ex)
            {
                Godot.GD.PrintErr("[LocalizationBridge] LoadFromJson error: " + ex.Message);
            }
        }

        /// <summary>
        /// The id is not used. In Vietnamese mode the name is returned untouched; otherwise it goes
        /// through the full Translate pipeline.
        /// </summary>
        public static string GetItemName(int id, string defaultName)
        {
            if (mResources.language == 0) return defaultName;
            return Translate(defaultName);
        }

        /// <summary>
        /// Same rule as GetItemName, applied to descriptions.
        /// </summary>
        public static string GetItemDesc(int id, string defaultDesc)
        {
            if (mResources.language == 0) return defaultDesc;
            return Translate(defaultDesc);
        }

        /// <summary>
        /// Entry point for Vietnamese display text. Markup tokens go to Resolve, Vietnamese mode
        /// goes to ToVietnamese, and English mode tries, in order: an exact lookup, fixed
        /// multi-line shapes, a space-joined lookup, line-by-line translation, then
        /// TranslateSingleLine. Null or empty input yields an empty string.
        /// </summary>
        public static string Translate(string viText)
        {
            if (string.IsNullOrEmpty(viText)) return string.Empty;

            // Only these four prefixes are routed to Resolve. "@num:" and other '@' forms are
            // treated as plain text here.
            if (viText.StartsWith("@btn:") || viText.StartsWith("@tpl:") ||
                viText.StartsWith("!@btn:") || viText.StartsWith("!@tpl:"))
                return Resolve(viText);

            // Callers that reach Translate in Vietnamese mode get English-to-Vietnamese conversion
            // instead.
            if (mResources.language == 0)
                return ToVietnamese(viText);

            string trimmed = viText.Trim();

            // 1. Try exact full lookup (matches multiline regardless of lines)
            if (ViToEnMap.TryGetValue(trimmed, out string exactEn))
                return exactEn;

            // 2. Handle custom multiline wealth/draw formats
            var drawMatch = System.Text.RegularExpressions.Regex.Match(trimmed, @"^Đổi chiêu (\d+)(?:\s*\n?\s*Đồng Hành)?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // "Đổi chiêu 3\nĐồng Hành" or "Đổi chiêu 3" becomes "Reroll Skill 3\nCompanion"; the
            // second line is added even when the input lacks it.
            if (drawMatch.Success)
            {
                return "Reroll Skill " + drawMatch.Groups[1].Value + "\nCompanion";
            }

            // A wealth label, a number and a unit on up to three lines: "Giàu có\n+1.000\nThỏi
            // vàng" becomes "Wealth\n+1.000\nGold Bars". The number keeps its inner spacing and
            // only its ends are trimmed.
            var wealthMatch = System.Text.RegularExpressions.Regex.Match(trimmed, @"^Giàu có\s*\n?\s*([+-]?\s*[\d\.,]+)\s*\n?\s*Thỏi vàng$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (wealthMatch.Success)
            {
                return "Wealth\n" + wealthMatch.Groups[1].Value.Trim() + "\nGold Bars";
            }

            // Tested before the general companion pattern below, which would also accept this text
            // and translate the last line separately.
            if (System.Text.RegularExpressions.Regex.IsMatch(trimmed, @"^(?:(?:Nhận|Triệu hồi)\s*\n\s*)?Đồng Hành\s*\n\s*(?:Mới|MỚI)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                return "Receive\nNew Companion";
            }

            // Any other second line after the companion label is translated on its own, and the
            // optional first line is dropped from the output.
            var invMatch = System.Text.RegularExpressions.Regex.Match(trimmed, @"^(?:(?:Nhận|Triệu hồi)\s*\n\s*)?Đồng Hành\s*\n\s*([^\n]+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (invMatch.Success)
            {
                string part1 = TranslateSingleLine(invMatch.Groups[1].Value.Trim());
                return "Companion\n" + part1;
            }

            // A general label, number, label shape: "A\n+1,200\nB" becomes TranslateSingleLine(A),
            // "+1,200" kept verbatim, then TranslateSingleLine(B). The middle line must consist
            // only of an optional sign, digits, dots and commas.
            var multiLineMatch = System.Text.RegularExpressions.Regex.Match(trimmed, @"^([^\n]+)\s*\n\s*([+-]?\s*[\d\.,]+)\s*\n\s*([^\n]+)$");
            if (multiLineMatch.Success)
            {
                string part1 = TranslateSingleLine(multiLineMatch.Groups[1].Value.Trim());
                string part2 = multiLineMatch.Groups[2].Value.Trim();
                string part3 = TranslateSingleLine(multiLineMatch.Groups[3].Value.Trim());
                return $"{part1}\n{part2}\n{part3}";
            }

            // Check if the whole string with \n replaced by space matches (for item wealth bonus)
            if (viText.IndexOf('\n') >= 0 && viText.Length < 60)
            {
                // For short multi-line text (under 60 characters), the lines are joined with
                // single spaces and looked up again. "X\n  Y" becomes "X Y" once the repeated
                // spaces collapse.
                string spaced = viText.Replace("\r", "").Replace("\n", " ").Trim();
                while (spaced.Contains("  ")) spaced = spaced.Replace("  ", " ");
                if (ViToEnMap.TryGetValue(spaced, out string spacedEn))
                    return spacedEn;
            }

            // 3. Multi-Line Splitting & Recurrence
            if (viText.IndexOf('\n') >= 0)
            {
                // Each line is translated on its own, and the joined result is used only if at
                // least one line changed; otherwise the whole text falls through to
                // TranslateSingleLine.
                string[] lines = viText.Split('\n');
                string[] translatedLines = new string[lines.Length];
                bool anyTranslated = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    // Carriage returns are removed per line, so CRLF input comes back with bare
                    // '\n' separators when anything was translated.
                    string line = lines[i].TrimEnd('\r');
                    translatedLines[i] = TranslateSingleLine(line);
                    if (translatedLines[i] != line)
                        anyTranslated = true;
                }
                if (anyTranslated)
                {
                    return string.Join("\n", translatedLines);
                }
            }

            // Single-line text, and multi-line text where no line changed, end here.
            return TranslateSingleLine(viText);
        }

        /// <summary>
        /// Strips display decorations from the front of a line, translates what remains, and
        /// re-attaches the decorations verbatim. A blank or whitespace-only line is returned
        /// unchanged.
        /// </summary>
        public static string TranslateSingleLine(string line)
        {
            if (string.IsNullOrEmpty(line)) return string.Empty;
            string trimmed = line.Trim();
            if (trimmed.Length == 0) return line;

            // The exact lookup runs before any stripping, so map entries that include their own
            // decorations still match as a whole.
            if (ViToEnMap.TryGetValue(trimmed, out string exactEn))
                return exactEn;

            string prefix = string.Empty;
            string workStr = trimmed;

            // A leading numeric code between pipes, like the '|2|' status strings Resolve builds,
            // is kept as a prefix. The two-code form "|1|2|Text" (prefix "|1|2|") is tried before
            // the one-code form "|2|Text" (prefix "|2|").
            if (workStr.StartsWith("|"))
            {
                int next = workStr.IndexOf('|', 1);
                // next > 1 requires at least one character between the first two pipes.
                if (next > 1)
                {
                    int next2 = workStr.IndexOf('|', next + 1);
                    string t1, t2;
                    if (next2 > next)
                    {
                        string prefixObj = workStr.Substring(1, next - 1);
                        t1 = workStr.Substring(next + 1, next2 - next - 1);
                        // Both fields must be integers; otherwise the one-code form is tried
                        // below.
                        if (int.TryParse(prefixObj, out _) && int.TryParse(t1, out _))
                        {
                            prefix += workStr.Substring(0, next2 + 1);
                            workStr = workStr.Substring(next2 + 1);
                        }
                    }

                    if (string.IsNullOrEmpty(prefix))
                    {
                        if (int.TryParse(workStr.Substring(1, next - 1), out _))
                        {
                            prefix += workStr.Substring(0, next + 1);
                            workStr = workStr.Substring(next + 1);
                        }
                    }
                }
            }
            
            // A leading run of '$' is kept as a prefix, so "$$Name" keeps "$$" and translates
            // "Name".
            if (workStr.StartsWith("$"))
            {
                int i = 0;
                while (i < workStr.Length && workStr[i] == '$') i++;
                prefix += workStr.Substring(0, i);
                workStr = workStr.Substring(i);
            }

            // A list bullet "- " is preserved after any code and '$' prefixes.
            if (workStr.StartsWith("- "))
            {
                prefix += "- ";
                workStr = workStr.Substring(2);
            }

            string core = workStr.Trim();
            // If only decorations were present, the original line is returned untouched.
            if (string.IsNullOrEmpty(core))
                return line;

            // Splits a leading number followed by whitespace: "+15 X" gives "+15 " and "X". The
            // split is kept only if "X" actually translates; otherwise the whole core is
            // translated as one piece, where the 'key value' and other rules can still apply.
            var valMatch = System.Text.RegularExpressions.Regex.Match(core, @"^([+-]?\s*\d+[\d.,]*\s+)(.+)$");
            if (valMatch.Success)
            {
                string numPart = valMatch.Groups[1].Value;
                string textPart = valMatch.Groups[2].Value.Trim();
                string translated = TranslateCore(textPart);
                if (translated != textPart)
                {
                    return prefix + numPart + translated;
                }
            }

            // Decorations are re-attached even when the core came back unchanged.
            string translatedCore = TranslateCore(core);
            return prefix + translatedCore;
        }

        /// <summary>
        /// Ordered rule chain for one trimmed phrase, where the first rule that applies wins. Some
        /// rules recurse on part of the text: '+'-joined lists, '(+' suffixes and on/off suffixes.
        /// An unmatched phrase containing Vietnamese letters is logged, and the trimmed input is
        /// returned.
        /// </summary>
        private static string TranslateCore(string trimmed)
        {
            if (ViToEnMap.TryGetValue(trimmed, out string enOut)) return enOut;
            
            // These built-in names are consulted only after the map, so a map entry for the same
            // text takes priority.
            if (trimmed.Equals("Giàu có", StringComparison.OrdinalIgnoreCase)) return "Wealth";
            if (trimmed.Equals("Ước", StringComparison.OrdinalIgnoreCase)) return "Wish";
            if (trimmed.Equals("Cướp", StringComparison.OrdinalIgnoreCase)) return "Steal";
            if (trimmed.Equals("Điều Ước", StringComparison.OrdinalIgnoreCase)) return "Wish";
            if (trimmed.Equals("Điều ước", StringComparison.OrdinalIgnoreCase)) return "Wish";
            if (trimmed.Equals("Điều ước khác", StringComparison.OrdinalIgnoreCase)) return "Other Wish";
            if (trimmed.Equals("Thần Zeno", StringComparison.OrdinalIgnoreCase)) return "Lord Zeno";
            if (trimmed.Equals("Cửu Vĩ", StringComparison.OrdinalIgnoreCase)) return "Kurama";
            if (trimmed.Equals("Ma Bư", StringComparison.OrdinalIgnoreCase)) return "Majin Buu";

            // Single-line form of the skill-reroll label; unlike Translate's version, no Companion
            // line is added.
            var drawMatch = System.Text.RegularExpressions.Regex.Match(trimmed, @"^Đổi chiêu (\d+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (drawMatch.Success)
            {
                return "Reroll Skill " + drawMatch.Groups[1].Value;
            }

            // Handle multiple options joined with " + "
            if (trimmed.Contains(" + "))
            {
                // Each part is translated recursively and rejoined: "A + B" becomes
                // TranslateCore("A") + " + " + TranslateCore("B").
                string[] parts = trimmed.Split(new[] { " + " }, StringSplitOptions.None);
                string[] translatedParts = new string[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    translatedParts[i] = TranslateCore(parts[i].Trim());
                }
                return string.Join(" + ", translatedParts);
            }

            // Handle (+X%) completion status suffixes
            if (trimmed.EndsWith(")") && trimmed.Contains("(+"))
            {
                // The last "(+" starts the suffix, and it must not be at index 0. "X (+5%)"
                // becomes TranslateCore("X") + " (+5%)".
                int last = trimmed.LastIndexOf("(+");
                if (last > 0)
                {
                    string baseStr = trimmed.Substring(0, last).Trim();
                    string suffix = trimmed.Substring(last); // keep "(+5%)"
                    return TranslateCore(baseStr) + " " + suffix;
                }
            }

            // Alternative spelling "Giầy" for "Giày"
            if (trimmed.IndexOf("Giầy", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The alternative spelling is retried only as an exact lookup; no further rules
                // are applied to the respelled text.
                string alt = trimmed.Replace("Giầy", "Giày").Replace("giầy", "giày");
                if (ViToEnMap.TryGetValue(alt, out string altEn)) return altEn;
            }

            if (trimmed.StartsWith("Đậu thần cấp "))
            {
                // 13 is the length of "Đậu thần cấp ", and the level text after it is kept
                // verbatim.
                string s = trimmed.Substring(13).Trim();
                return "Senzu Bean Level " + s;
            }

            if (trimmed.StartsWith("(Cấp ") && trimmed.EndsWith(")"))
            {
                // Skips the 5 characters of "(Cấp " and drops the closing parenthesis: "(Cấp 5)"
                // becomes "(Level 5)".
                string s = trimmed.Substring(5, trimmed.Length - 6);
                return "(Level " + s + ")";
            }
            // Only an integer after "Cấp " is accepted; "Cấp" followed by text continues to later
            // rules.
            if (trimmed.StartsWith("Cấp "))
            {
                string s = trimmed.Substring(4);
                if (int.TryParse(s.Trim(), out _))
                {
                    return "Level " + s;
                }
            }

            // Handle bracketed level suffixes (e.g. "[Cấp 5]" -> "[Lv.5]")
            if (trimmed.EndsWith("]") && trimmed.Contains("["))
            {
                // The last '[' starts the suffix, and it must not be at index 0. "[Cấp 5]" is
                // rewritten as "[Lv.5]". The base is looked up directly, then as a key ending in a
                // literal " [Cấp #]" whose English '#' receives the level; if neither matches,
                // later rules see the original text.
                int bracketIdx = trimmed.LastIndexOf('[');
                if (bracketIdx > 0)
                {
                    string baseStr = trimmed.Substring(0, bracketIdx).Trim();
                    string suffix = trimmed.Substring(bracketIdx);
                    if (suffix.StartsWith("[Cấp ") && suffix.EndsWith("]"))
                    {
                        // Skips the 5 characters of "[Cấp " and drops the closing bracket.
                        string level = suffix.Substring(5, suffix.Length - 6).Trim();
                        suffix = "[Lv." + level + "]";
                    }
                    if (ViToEnMap.TryGetValue(baseStr, out string baseEn))
                        return baseEn + " " + suffix;
                    if (ViToEnMap.TryGetValue(baseStr + " [Cấp #]", out string tplEn))
                    {
                        // Both bracket spellings are stripped, so the level is recovered whichever
                        // form the suffix ended in.
                        string level = suffix.Replace("[Lv.", "").Replace("[Cấp ", "").Replace("]", "").Trim();
                        return tplEn.Replace("#", level);
                    }
                }
            }

            // Accepts either the Vietnamese or the English companion prefix and breakthrough
            // phrase, so half-translated lines are normalised. The groups are the name, the skill
            // and the level, and only the skill is looked up.
            var comp1 = System.Text.RegularExpressions.Regex.Match(trimmed, @"^(?:Đồng Hành|Companion)\s+([^:]+):\s+(.+?)(?:\s+has broken through to Lv\.|\s+đã đột phá lên Cấp\s+)(\d+)!?$");
            if (comp1.Success)
            {
                string p1 = comp1.Groups[1].Value.Trim();
                string p2 = comp1.Groups[2].Value.Trim();
                string p3 = comp1.Groups[3].Value.Trim();
                string skillEn = ViToEnMap.TryGetValue(p2, out string se) ? se : p2;
                return $"Companion {p1}: {skillEn} has broken through to Lv.{p3}!";
            }

            // Companion notification variations
            var comp2 = System.Text.RegularExpressions.Regex.Match(trimmed, @"^(?:Đồng Hành|Companion)\s+([^:]+):\s+(.+)$");
            // The general companion form comes after the breakthrough form, since breakthrough
            // lines would match this pattern too and lose their level text.
            if (comp2.Success)
            {
                string p1 = comp2.Groups[1].Value.Trim();
                string p2 = comp2.Groups[2].Value.Trim();
                string skillEn = ViToEnMap.TryGetValue(p2, out string se) ? se : p2;
                return "Companion " + p1 + ": " + skillEn;
            }

            // 7 is the length of "Bí Kíp " (either case); the remainder is looked up as the
            // manual's name.
            if (trimmed.StartsWith("Bí Kíp ", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("Bí kíp ", StringComparison.OrdinalIgnoreCase))
            {
                string p1 = trimmed.Substring(7).Trim();
                string manualEn = ViToEnMap.TryGetValue(p1, out string me) ? me : p1;
                return "Secret Manual: " + manualEn;
            }

            // Quest management & other long text
            if (trimmed.Contains("Vui lòng chờ") && trimmed.Contains("nữa để nhận nhiệm vụ mới."))
            {
                // Every "giây" becomes "seconds"; numbers are left in place.
                return trimmed.Replace("Vui lòng chờ", "Please wait")
                              .Replace("giây", "seconds")
                              .Replace("nữa để nhận nhiệm vụ mới.", "more to receive a new quest.");
            }
            // 9 is the length of "NHIỆM VỤ:"; the title after it is looked up or kept.
            if (trimmed.StartsWith("NHIỆM VỤ:", StringComparison.OrdinalIgnoreCase))
            {
                string p1 = trimmed.Substring(9).Trim();
                string e = ViToEnMap.TryGetValue(p1, out string me) ? me : p1;
                return "QUEST: " + e;
            }
            // 10 is the length of "Tiêu diệt ". The last parenthesised group, if it has text
            // before it, is treated as a difficulty.
            if (trimmed.StartsWith("Tiêu diệt "))
            {
                string core = trimmed.Substring(10).Trim();
                int parenStart = core.LastIndexOf('(');
                int parenEnd = core.LastIndexOf(')');
                if (parenStart > 0 && parenEnd > parenStart)
                {
                    string monstersPart = core.Substring(0, parenStart).Trim();
                    string difficultyPart = core.Substring(parenStart + 1, parenEnd - parenStart - 1).Trim();
                    // The first word (usually a count) is kept as typed and the rest is looked up
                    // as a monster name. "Tiêu diệt 10 X (Độ khó: Y)" becomes "Defeat 10 X'
                    // (Difficulty: Y')"; a parenthesis without "Độ khó:" is copied verbatim.
                    string[] parts = monstersPart.Split(new[] { ' ' }, 2);
                    string prefix = parts.Length > 1 ? parts[0] + " " : "";
                    string mon = parts.Length > 1 ? parts[1] : parts[0];
                    string monEn = ViToEnMap.TryGetValue(mon, out string monE) ? monE : mon;
                    string diffEn = difficultyPart;
                    if (difficultyPart.IndexOf("Độ khó:", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // The difficulty value is whatever follows the first colon inside the
                        // parentheses.
                        string diffStr = difficultyPart.Substring(difficultyPart.IndexOf(':') + 1).Trim();
                        string dEn = ViToEnMap.TryGetValue(diffStr, out string dE) ? dE : diffStr;
                        diffEn = "Difficulty: " + dEn;
                    }
                    return $"Defeat {prefix}{monEn} ({diffEn})";
                }
                else
                {
                    // A single word yields an empty prefix, and the word itself is treated as the
                    // monster name.
                    string[] parts = core.Split(new[] { ' ' }, 2);
                    string prefix = parts.Length > 1 ? parts[0] + " " : "";
                    string mon = parts.Length > 1 ? parts[1] : parts[0];
                    string monEn = ViToEnMap.TryGetValue(mon, out string monE) ? monE : mon;
                    return "Defeat " + prefix + monEn;
                }
            }
            if (trimmed.StartsWith("Bạn vừa hủy bỏ nhiệm vụ "))
            {
                // 24 is the length of "Bạn vừa hủy bỏ nhiệm vụ "; the quest name after it is
                // looked up or kept.
                string p1 = trimmed.Substring(24).Trim();
                string e = ViToEnMap.TryGetValue(p1, out string me) ? me : p1;
                return "You just cancelled quest " + e;
            }

            // Keyword gate for TranslateSkillDamInfo. Its result is used only if it differs from
            // the input; otherwise the chain continues.
            if (trimmed.Contains("chuẩn mỗi giây bằng") || trimmed.Contains("sát thương chuẩn") || trimmed.Contains("damage chuẩn") || 
                trimmed.Contains("Tăng sức đánh:") || trimmed.Contains("Thời gian tác dụng:") || 
                trimmed.StartsWith("Gây sát thương ") || trimmed.StartsWith("Gây damage ") || 
                trimmed.Contains("Ru ngủ kẻ thù") || trimmed.Contains("Phục hồi") || 
                trimmed.Contains("Tự tái tạo HP MP") || trimmed.Contains("Hy sinh") ||
                trimmed.Contains("Trói kẻ thù") || trimmed.Contains("Dịch chuyển tức thời") ||
                trimmed.Contains("Vô hiệu các đòn tấn công") || trimmed.Contains("Tạo quái đi theo hỗ trợ") ||
                trimmed.Contains("Biến quái thành Sôcôla") || trimmed.Contains("Biến thành Sôcôla") ||
                trimmed.Contains("Tăng sức đánh, HP và tốc độ") || trimmed.Contains("mọi người xung quanh"))
            {
                string handled = TranslateSkillDamInfo(trimmed);
                if (handled != trimmed) return handled;
            }

            // Check for standard skill description keywords for intrinsic effects
            if (trimmed.Contains("sát thương") || trimmed.Contains("tốc độ hồi phục") || trimmed.Contains("sát thương đòn kế") || 
                trimmed.Contains("Vàng rơi từ quái") || trimmed.Contains("Kinh nghiệm (EXP) khi đánh quái"))
            {
                // The same pattern applies to TranslateIntrinsic's word replacements.
                string intrinsicHandled = TranslateIntrinsic(trimmed);
                if (intrinsicHandled != trimmed) return intrinsicHandled;
            }

            // Handle "Key value" strings whose last token is a number
            int sp = trimmed.LastIndexOf(' ');
            // Splits off a trailing integer: with X mapped to Y, "X 3" becomes "Y 3". The number
            // keeps its leading space, and "X 3%" does not qualify.
            if (sp > 0 && sp < trimmed.Length - 1)
            {
                string key = trimmed.Substring(0, sp);
                string val = trimmed.Substring(sp);
                if (int.TryParse(val.Trim(), out int valInt))
                {
                    if (ViToEnMap.TryGetValue(key, out string keyTrans))
                        return keyTrans + val;
                }
            }

            // Handle strings with trailing punctuation
            int tail = trimmed.Length - 1;
            // Walks back over trailing ? ! . : and ,. "X?!" is looked up as "X" with "?!"
            // re-appended; a string made only of punctuation leaves tail at -1 and is skipped.
            while (tail >= 0 && (trimmed[tail] == '?' || trimmed[tail] == '!' || trimmed[tail] == '.' || trimmed[tail] == ':' || trimmed[tail] == ','))
            {
                tail--;
            }
            if (tail < trimmed.Length - 1 && tail >= 0)
            {
                string suffix = trimmed.Substring(tail + 1);
                string baseStr = trimmed.Substring(0, tail + 1).TrimEnd();
                if (ViToEnMap.TryGetValue(baseStr, out string baseTrans))
                {
                    return baseTrans + suffix;
                }
            }

            // Return to previous location variants
            if (trimmed.StartsWith("Về chỗ cũ:", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("Về chỗ cũ :", StringComparison.OrdinalIgnoreCase))
            {
                // Both colon spellings are handled here, before the space form below, which "Về
                // chỗ cũ :" would also match. An empty location yields the plain phrase.
                string locVi = trimmed.Substring(trimmed.IndexOf(':') + 1).Trim();
                if (string.IsNullOrEmpty(locVi))
                    return "Return to previous location";
                string locEn = ViToEnMap.TryGetValue(locVi, out string le) ? le : locVi;
                return "Return to previous location: " + locEn;
            }
            if (trimmed.StartsWith("Về chỗ cũ ", StringComparison.OrdinalIgnoreCase))
            {
                // 10 is the length of "Về chỗ cũ "; the location is looked up or kept.
                string locVi = trimmed.Substring(10).Trim();
                string locEn = ViToEnMap.TryGetValue(locVi, out string le) ? le : locVi;
                return "Return to previous location: " + locEn;
            }
            if (trimmed.Equals("Về chỗ cũ", StringComparison.OrdinalIgnoreCase))
                return "Return to previous location";

            // Back to Home / Back to X location variants
            if (trimmed.StartsWith("Về ", StringComparison.OrdinalIgnoreCase))
            {
                // The short "Về ", "Đến " and "Map " forms only return when the location is in the
                // map; otherwise the chain moves on.
                string locVi = trimmed.Substring(3).Trim();
                if (ViToEnMap.TryGetValue(locVi, out string le))
                    return "Back to " + le;
            }
            if (trimmed.StartsWith("Đến ", StringComparison.OrdinalIgnoreCase))
            {
                string locVi = trimmed.Substring(4).Trim();
                if (ViToEnMap.TryGetValue(locVi, out string le))
                    return "Go to " + le;
            }
            if (trimmed.StartsWith("Map ", StringComparison.OrdinalIgnoreCase))
            {
                string locVi = trimmed.Substring(4).Trim();
                if (ViToEnMap.TryGetValue(locVi, out string le))
                    return le + " Map";
            }
            if (trimmed.StartsWith("Khu vực ", StringComparison.OrdinalIgnoreCase))
            {
                // Always returns, and the zone text after the 8-character "Khu vực " is kept
                // verbatim.
                string core = trimmed.Substring(8).Trim();
                return "Zone " + core;
            }

            // Toggle suffix variants with text translation (ON / OFF / BẬT / TẮT)
            if (trimmed.EndsWith(": Bật", StringComparison.OrdinalIgnoreCase))
                return TranslateCore(trimmed.Substring(0, trimmed.Length - 5).Trim()) + ": ON";
            // Each on/off form strips its suffix by length (5, 7, 6, 4 or 5 characters),
            // translates the rest recursively, and appends the English marker.
            if (trimmed.EndsWith(": Tắt", StringComparison.OrdinalIgnoreCase))
                return TranslateCore(trimmed.Substring(0, trimmed.Length - 5).Trim()) + ": OFF";
            if (trimmed.EndsWith(": [BẬT]", StringComparison.OrdinalIgnoreCase))
                return TranslateCore(trimmed.Substring(0, trimmed.Length - 7).Trim()) + ": [ON]";
            if (trimmed.EndsWith(": [TẮT]", StringComparison.OrdinalIgnoreCase))
                return TranslateCore(trimmed.Substring(0, trimmed.Length - 7).Trim()) + ": [OFF]";
            // The bracket-only forms come after the colon forms, because ": [BẬT]" also ends with
            // " [BẬT]" and would otherwise keep a stray colon in the base.
            if (trimmed.EndsWith(" [BẬT]", StringComparison.OrdinalIgnoreCase))
                return TranslateCore(trimmed.Substring(0, trimmed.Length - 6).Trim()) + " [ON]";
            if (trimmed.EndsWith(" [TẮT]", StringComparison.OrdinalIgnoreCase))
                return TranslateCore(trimmed.Substring(0, trimmed.Length - 6).Trim()) + " [OFF]";
            // Even with an English suffix, the base may still be Vietnamese, so it is translated
            // anyway.
            if (trimmed.EndsWith(": ON", StringComparison.OrdinalIgnoreCase))
                return TranslateCore(trimmed.Substring(0, trimmed.Length - 4).Trim()) + ": ON";
            if (trimmed.EndsWith(": OFF", StringComparison.OrdinalIgnoreCase))
                return TranslateCore(trimmed.Substring(0, trimmed.Length - 5).Trim()) + ": OFF";
            // 12 is the length of "[STATUS: ON]". Stray '[' characters left before it are removed.
            // The marker is joined with a newline if the text contains one anywhere, else with a
            // space, and an empty base returns the marker alone.
            if (trimmed.EndsWith("[STATUS: ON]", StringComparison.OrdinalIgnoreCase))
            {
                string baseStr = trimmed.Substring(0, trimmed.Length - 12).TrimEnd();
                baseStr = baseStr.TrimEnd('[').Trim();
                if (string.IsNullOrEmpty(baseStr))
                    return "[STATUS: ON]";
                return TranslateCore(baseStr) + (trimmed.Contains('\n') ? "\n" : " ") + "[STATUS: ON]";
            }
            // Same handling with the 13-character "[STATUS: OFF]".
            if (trimmed.EndsWith("[STATUS: OFF]", StringComparison.OrdinalIgnoreCase))
            {
                string baseStr = trimmed.Substring(0, trimmed.Length - 13).TrimEnd();
                baseStr = baseStr.TrimEnd('[').Trim();
                if (string.IsNullOrEmpty(baseStr))
                    return "[STATUS: OFF]";
                return TranslateCore(baseStr) + (trimmed.Contains('\n') ? "\n" : " ") + "[STATUS: OFF]";
            }

            // The spaced form is tested first; the unspaced form then catches the rest, and the
            // value is trimmed in both.
            if (trimmed.StartsWith("SĐ: ", StringComparison.OrdinalIgnoreCase))
                return "ATK: " + trimmed.Substring(4).Trim();
            if (trimmed.StartsWith("SĐ:", StringComparison.OrdinalIgnoreCase))
                return "ATK: " + trimmed.Substring(3).Trim();

            // Same two-step prefix handling, with 5 and 4 characters.
            if (trimmed.StartsWith("Tên: ", StringComparison.OrdinalIgnoreCase))
                return "Name: " + trimmed.Substring(5).Trim();
            if (trimmed.StartsWith("Tên:", StringComparison.OrdinalIgnoreCase))
                return "Name: " + trimmed.Substring(4).Trim();

            // Both spacings around the colon are accepted (7 and 6 characters).
            if (trimmed.StartsWith("Vàng : ", StringComparison.OrdinalIgnoreCase))
                return "Gold: " + trimmed.Substring(7).Trim();
            if (trimmed.StartsWith("Vàng: ", StringComparison.OrdinalIgnoreCase))
                return "Gold: " + trimmed.Substring(6).Trim();

            // Fixed label swaps with the remainder kept; the cut lengths are the exact lengths of
            // each Vietnamese prefix (14, 14, 20, 16, 20).
            if (trimmed.StartsWith("Auto Cộng HP: ", StringComparison.OrdinalIgnoreCase))
                return "Auto Add HP: " + trimmed.Substring(14).Trim();
            if (trimmed.StartsWith("Auto Cộng MP: ", StringComparison.OrdinalIgnoreCase))
                return "Auto Add MP: " + trimmed.Substring(14).Trim();
            if (trimmed.StartsWith("Auto Cộng Sức Đánh: ", StringComparison.OrdinalIgnoreCase))
                return "Auto Add ATK: " + trimmed.Substring(20).Trim();
            if (trimmed.StartsWith("Auto Cộng Giáp: ", StringComparison.OrdinalIgnoreCase))
                return "Auto Add DEF: " + trimmed.Substring(16).Trim();
            if (trimmed.StartsWith("Auto Cộng Chí Mạng: ", StringComparison.OrdinalIgnoreCase))
                return "Auto Add CRIT: " + trimmed.Substring(20).Trim();

            // 23 is the length of each "Auto pean khi .. dưới: " prefix.
            if (trimmed.StartsWith("Auto pean khi HP dưới: ", StringComparison.OrdinalIgnoreCase))
                return "Auto bean when HP below: " + trimmed.Substring(23).Trim();
            if (trimmed.StartsWith("Auto pean khi MP dưới: ", StringComparison.OrdinalIgnoreCase))
                return "Auto bean when MP below: " + trimmed.Substring(23).Trim();

            // Only the ON form is mapped for this label; the remainder after the 19-character
            // prefix is appended untrimmed.
            if (trimmed.StartsWith("Auto Bơm Đậu: [BẬT]", StringComparison.OrdinalIgnoreCase))
                return "Auto Eat Bean: [ON]" + trimmed.Substring(19);

            // 16 is the length of "Auto Chat: [BẬT]".
            if (trimmed.StartsWith("Auto Chat: [BẬT]", StringComparison.OrdinalIgnoreCase))
                return "Auto Chat: [ON]" + trimmed.Substring(16);

            // A parenthesised remainder is rewritten: "Tất Cả"/"Tất cả" becomes "All", otherwise
            // "loại item" is replaced before the bare "loại". Other remainders are copied after
            // one space.
            if (trimmed.StartsWith("Auto Nhặt: [BẬT]", StringComparison.OrdinalIgnoreCase))
            {
                string rest = trimmed.Substring(16).Trim();
                if (rest.StartsWith("(") && rest.EndsWith(")"))
                {
                    string inner = rest.Substring(1, rest.Length - 2).Trim();
                    string transInner = (inner.Equals("Tất Cả", StringComparison.OrdinalIgnoreCase) || inner.Equals("Tất cả", StringComparison.OrdinalIgnoreCase)) ? "All" : inner.Replace("loại item", "item types").Replace("loại", "types");
                    return "Auto Pickup: [ON] (" + transInner + ")";
                }
                return "Auto Pickup: [ON]" + (string.IsNullOrEmpty(rest) ? "" : " " + rest);
            }

            // Mirror of the ON case for the OFF marker.
            if (trimmed.StartsWith("Auto Nhặt: [TẮT]", StringComparison.OrdinalIgnoreCase))
            {
                string rest = trimmed.Substring(16).Trim();
                if (rest.StartsWith("(") && rest.EndsWith(")"))
                {
                    string inner = rest.Substring(1, rest.Length - 2).Trim();
                    string transInner = (inner.Equals("Tất Cả", StringComparison.OrdinalIgnoreCase) || inner.Equals("Tất cả", StringComparison.OrdinalIgnoreCase)) ? "All" : inner.Replace("loại item", "item types").Replace("loại", "types");
                    return "Auto Pickup: [OFF] (" + transInner + ")";
                }
                return "Auto Pickup: [OFF]" + (string.IsNullOrEmpty(rest) ? "" : " " + rest);
            }

            // If unmatched and contains Vietnamese accent characters, log it so translations stay comprehensive
            if (ContainsVietnamese(trimmed))
            {
                // Only text with Vietnamese letters is logged; plain ASCII misses stay silent.
                LogMissingRule(trimmed);
            }

            // The trimmed text is returned, so outer whitespace is lost even when nothing was
            // translated.
            return trimmed;
        }

        /// <summary>
        /// Detects accented Latin letters in three Unicode blocks: Latin-1 (À–ÿ), Latin Extended-A
        /// (Ā–ſ) and Latin Extended Additional (Ạ–ỹ). Plain ASCII never matches.
        /// </summary>
        private static bool ContainsVietnamese(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char c in s)
            {
                if ((c >= 'À' && c <= 'ÿ') || (c >= 'Ā' && c <= 'ſ') || (c >= 'Ạ' && c <= 'ỹ'))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Texts under two characters are ignored; each remaining text is printed the first time it
        /// is seen and never again in this process.
        /// </summary>
        private static void LogMissingRule(string viText)
        {
            if (string.IsNullOrEmpty(viText) || viText.Length < 2) return;

            lock (LoggedMissingRules)
            {
                if (LoggedMissingRules.Add(viText))
                {
                    Godot.GD.Print($"[I18N Missing Rule] \"{viText}\"");
                }
            }
        }

        /// <summary>
        /// English-to-Vietnamese direction with a much smaller rule set: exact reverse lookup,
        /// status and pickup markers, bracketed levels, line splitting, and a few fixed phrases. On
        /// a miss it returns the original text, untrimmed, unlike TranslateCore.
        /// </summary>
        public static string ToVietnamese(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            string trimmed = text.Trim();
            // Looks up the trimmed text, compared case-insensitively.
            if (EnToViMap.TryGetValue(trimmed, out string exactVi))
                return exactVi;

            // Toggle suffix variants
            if (trimmed.EndsWith("[STATUS: ON]", StringComparison.OrdinalIgnoreCase))
            {
                // An English status suffix becomes "[BẬT]". The base is looked up or kept as is;
                // an empty base yields the marker alone.
                string baseStr = trimmed.Substring(0, trimmed.Length - 12).TrimEnd();
                baseStr = baseStr.TrimEnd('[').Trim();
                string transBase = EnToViMap.TryGetValue(baseStr, out string tb) ? tb : baseStr;
                return (string.IsNullOrEmpty(transBase) ? "" : transBase + (trimmed.Contains('\n') ? "\n" : " ")) + "[BẬT]";
            }
            if (trimmed.EndsWith("[STATUS: OFF]", StringComparison.OrdinalIgnoreCase))
            {
                string baseStr = trimmed.Substring(0, trimmed.Length - 13).TrimEnd();
                baseStr = baseStr.TrimEnd('[').Trim();
                string transBase = EnToViMap.TryGetValue(baseStr, out string tb) ? tb : baseStr;
                return (string.IsNullOrEmpty(transBase) ? "" : transBase + (trimmed.Contains('\n') ? "\n" : " ")) + "[TẮT]";
            }

            // 17 and 18 are the lengths of the English pickup prefixes. "All" maps back to "Tất
            // Cả", but only "item types" is reversed, so a bare "types" stays English.
            if (trimmed.StartsWith("Auto Pickup: [ON]", StringComparison.OrdinalIgnoreCase))
            {
                string rest = trimmed.Substring(17).Trim();
                if (rest.StartsWith("(") && rest.EndsWith(")"))
                {
                    string inner = rest.Substring(1, rest.Length - 2).Trim();
                    string innerVi = inner.Equals("All", StringComparison.OrdinalIgnoreCase) ? "Tất Cả" : inner.Replace("item types", "loại item");
                    return "Auto Nhặt: [BẬT] (" + innerVi + ")";
                }
                return "Auto Nhặt: [BẬT]" + (string.IsNullOrEmpty(rest) ? "" : " " + rest);
            }
            if (trimmed.StartsWith("Auto Pickup: [OFF]", StringComparison.OrdinalIgnoreCase))
            {
                string rest = trimmed.Substring(18).Trim();
                if (rest.StartsWith("(") && rest.EndsWith(")"))
                {
                    string inner = rest.Substring(1, rest.Length - 2).Trim();
                    string innerVi = inner.Equals("All", StringComparison.OrdinalIgnoreCase) ? "Tất Cả" : inner.Replace("item types", "loại item");
                    return "Auto Nhặt: [TẮT] (" + innerVi + ")";
                }
                return "Auto Nhặt: [TẮT]" + (string.IsNullOrEmpty(rest) ? "" : " " + rest);
            }

            // Bracketed suffixes ([Lv.5] -> [Cấp 5])
            if (trimmed.EndsWith("]") && trimmed.Contains("["))
            {
                // "[Lv.5]" becomes "[Cấp 5]". Substring(4) skips "[Lv." and the closing bracket is
                // dropped, but the result is used only if the base is in EnToViMap; otherwise the
                // text falls through.
                int bracketIdx = trimmed.LastIndexOf('[');
                if (bracketIdx > 0)
                {
                    string baseStr = trimmed.Substring(0, bracketIdx).Trim();
                    string suffix = trimmed.Substring(bracketIdx);
                    if (suffix.StartsWith("[Lv.") && suffix.EndsWith("]"))
                    {
                        string level = suffix.Substring(4, suffix.Length - 5).Trim();
                        suffix = "[Cấp " + level + "]";
                    }
                    if (EnToViMap.TryGetValue(baseStr, out string baseVi))
                        return baseVi + " " + suffix;
                }
            }

            // Each line is converted recursively. A single line cannot re-enter this branch.
            if (trimmed.IndexOf('\n') >= 0)
            {
                string[] lines = trimmed.Split('\n');
                string[] translatedLines = new string[lines.Length];
                bool anyTranslated = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    // Lines are trimmed before comparing, so a change in whitespace alone does not
                    // count as a translation; the trimmed lines are what get joined.
                    string line = lines[i].TrimEnd('\r').Trim();
                    translatedLines[i] = ToVietnamese(line);
                    if (translatedLines[i] != line)
                        anyTranslated = true;
                }
                if (anyTranslated)
                {
                    return string.Join("\n", translatedLines);
                }
            }

            // Return to previous location variants
            if (trimmed.StartsWith("Return to previous location:", StringComparison.OrdinalIgnoreCase))
            {
                // 28 is the length of "Return to previous location:". An empty location yields "Về
                // chỗ cũ:" with its colon kept.
                string locEn = trimmed.Substring(28).Trim();
                if (string.IsNullOrEmpty(locEn))
                    return "Về chỗ cũ:";
                string locVi = EnToViMap.TryGetValue(locEn, out string lv) ? lv : locEn;
                return "Về chỗ cũ: " + locVi;
            }
            if (trimmed.Equals("Return to previous location", StringComparison.OrdinalIgnoreCase))
                return "Về chỗ cũ";

            // 17 is the length of "Senzu Bean Level "; the level is kept verbatim.
            if (trimmed.StartsWith("Senzu Bean Level "))
            {
                return "Đậu thần cấp " + trimmed.Substring(17).Trim();
            }
            // Skips the 7 characters of "(Level " and drops the closing parenthesis.
            if (trimmed.StartsWith("(Level ") && trimmed.EndsWith(")"))
            {
                string rest = trimmed.Substring(7, trimmed.Length - 8);
                return "(Cấp " + rest + ")";
            }
            // Any text after "Level " is accepted here; the opposite direction requires an
            // integer.
            if (trimmed.StartsWith("Level "))
            {
                return "Cấp " + trimmed.Substring(6);
            }

            // The untrimmed input, not the trimmed copy.
            return text;
        }

        private static string[] SplitTokens(string payload)
        {
            if (string.IsNullOrEmpty(payload)) return Array.Empty<string>();
            string[] raw = payload.Split('|');
            var outTokens = new List<string>(raw.Length);
            for (int i = 0; i < raw.Length; i++)
            {
                string token = raw[i];
                // Only the bare "@tpl:ID" form is grouped; a nested token with a version prefix
                // fails the int parse and stays alone.
                if (token.StartsWith("@tpl:") && int.TryParse(token.Substring(5), out int subId))
                {
                    int numExtra = 0;
                    if (TemplateParamSchema.TryGetValue(subId, out var schemaSub))
                    {
                        // When a schema is known, its length decides how many following tokens are
                        // merged.
                        numExtra = schemaSub.Length;
                    }
                    else
                    {
                        // Backend: 1370-1378 have 1 param; 1390 has 2; 1371 has 1 or 2 params.
                        switch (subId)
                        {
                            case 1370:
                            case 1372:
                            case 1373:
                            case 1374:
                            case 1375:
                            case 1376:
                            case 1377:
                            case 1378:
                                numExtra = 1;
                                break;
                            case 1390:
                                numExtra = 2;
                                break;
                            case 1371:
                                // Takes two extra tokens only when the token two places ahead
                                // parses as an integer. "@tpl:1371|a|7" stays whole, while
                                // "@tpl:1371|a|b" keeps just "a".
                                numExtra = (i + 2 < raw.Length && int.TryParse(raw[i + 2], out _)) ? 2 : 1;
                                break;
                            default:
                                numExtra = 0;
                                break;
                        }
                    }

                    // Grouping happens only when enough tokens remain; otherwise the nested token
                    // is added alone and its would-be arguments stay separate.
                    if (numExtra > 0 && i + numExtra < raw.Length)
                    {
                        string merged = token;
                        for (int k = 1; k <= numExtra; k++)
                        {
                            merged += "|" + raw[i + k];
                        }
                        // Skips the tokens just merged so they are not emitted a second time.
                        i += numExtra;
                        outTokens.Add(merged);
                        continue;
                    }
                }
                outTokens.Add(token);
            }
            return outTokens.ToArray();
        }

        /// <summary>
        /// Linear search through every class's skill templates; the first template with a matching
        /// id wins. In English mode the stored name is passed through Translate, and an unknown id
        /// yields "Skill #id".
        /// </summary>
        public static string GetSkillName(int templateId, bool isEn)
        {
            if (GameScr.nClasss != null)
            {
                for (int i = 0; i < GameScr.nClasss.Length; i++)
                {
                    var nClass = GameScr.nClasss[i];
                    if (nClass?.skillTemplates != null)
                    {
                        for (int j = 0; j < nClass.skillTemplates.Length; j++)
                        {
                            var st = nClass.skillTemplates[j];
                            if (st != null && st.id == templateId)
                            {
                                return isEn ? Translate(st.name) : st.name;
                            }
                        }
                    }
                }
            }
            return $"Skill #{templateId}";
        }

        public static string Resolve(string rawText)
        {
            if (string.IsNullOrEmpty(rawText)) return string.Empty;

            string prefix = string.Empty;
            if (rawText.StartsWith("!"))
            {
                prefix = "!";
                rawText = rawText.Substring(1);
            }

            // "@comp_sk:name|skill". A numeric skill is resolved through GetSkillName; otherwise
            // it is translated in English mode. With fewer than two parts, the token falls through
            // to the generic '@' handling below.
            if (rawText.StartsWith("@comp_sk:"))
            {
                string[] parts = rawText.Substring(9).Split('|');
                if (parts.Length >= 2)
                {
                    bool isEn = mResources.language == 1;
                    string compName = parts[0];
                    string skillStr = parts[1];
                    if (int.TryParse(parts[1], out int skillTplId))
                    {
                        skillStr = GetSkillName(skillTplId, isEn);
                    }
                    else
                    {
                        skillStr = isEn ? Translate(parts[1]) : parts[1];
                    }
                    return prefix + (isEn ? $"Companion {compName}: {skillStr}" : $"Đồng Hành {compName}: {skillStr}");
                }
            }

            if (rawText.StartsWith("@btn:"))
            {
                // Button payloads are split plainly on '|'; nested template grouping is not
                // applied here.
                string[] tokens = rawText.Substring(5).Split('|');
                if (tokens.Length > 0)
                {
                    bool isEn = mResources.language == 1;
                    int id = -1;
                    ushort wantVer = 0; // 0 = caller didn't bind a version → no staleness check
                    string idToken = tokens[0].Trim();
                    // "@btn:3:12" gives wantVer 3 and id 12. A non-numeric token is looked up in
                    // ButtonKeyToId, and an unknown key leaves id at 0, which falls back to the
                    // raw text.
                    int colon = idToken.IndexOf(':');
                    if (colon > 0)
                    {
                        // An unparsable version leaves wantVer at 0, which turns the staleness
                        // check off.
                        ushort.TryParse(idToken.Substring(0, colon), out wantVer);
                        int.TryParse(idToken.Substring(colon + 1), out id);
                    }
                    else if (!int.TryParse(idToken, out id))
                    {
                        ButtonKeyToId.TryGetValue(idToken, out id);
                    }

                    // Only positive ids resolve; id 0 and failed parses fall back.
                    if (id > 0)
                    {
                        // A missing or mismatched version triggers a pull, but any text already
                        // cached is still shown this time.
                        if (wantVer > 0 && (!ButtonsVer.TryGetValue(id, out ushort curBtnVer) || curBtnVer != wantVer))
                            RequestPullEntry(1, id);
                        if ((isEn ? ButtonsEN : ButtonsVI).TryGetValue(id, out string btnRaw))
                        {
                            if (tokens.Length > 1)
                            {
                                // Button 54 is rendered from built-in text in both languages, with
                                // its first argument in parentheses on a second line; the stored
                                // text is ignored.
                                if (id == 54)
                                {
                                    return prefix + (isEn ? $"Mailbox\n({tokens[1]})" : $"Hòm Thư\n({tokens[1]})");
                                }
                                else if (btnRaw.Contains('{'))
                                {
                                    // Button arguments are resolved with ResolveParam's
                                    // 'type:value' rules, not by a schema. A format error falls
                                    // back to the unformatted text.
                                    var args = new List<string>();
                                    for (int p = 1; p < tokens.Length; p++)
                                        args.Add(ResolveParam(tokens[p]));
                                    try { return prefix + FormatSafely(btnRaw, args); }
                                    catch (FormatException) { return prefix + btnRaw; }
                                }
                            }
                            // Returned as stored when there are no arguments, or when the text has
                            // no placeholders.
                            return prefix + btnRaw;
                        }
                        if (wantVer > 0) return prefix + "..."; // stale and not cached — pull in flight
                    }
                }
                // Reached for unknown ids, keys and unversioned misses; the token is shown raw.
                return prefix + rawText; // fallback
            }

            if (rawText.StartsWith("@num:"))
            {
                // A value that is not a valid long is returned as written, without formatting.
                string valStr = rawText.Substring(5);
                if (long.TryParse(valStr, out long numVal))
                {
                    return prefix + Infrastructure.Collections.Res.formatNumber(numVal);
                }
                return prefix + valStr;
            }

            if (rawText.StartsWith("@tpl:"))
            {
                try
                {
                    // SplitTokens keeps nested templates together with their arguments, so token
                    // positions match the outer template's placeholders.
                    string[] tokens = SplitTokens(rawText.Substring(5));
                    int id = -1;
                    ushort wantVer = 0; // 0 = caller didn't bind a version → no staleness check
                    if (tokens.Length > 0)
                    {
                        // Same 'ver:id' parse as for buttons, except that there is no key alias
                        // and id 0 is accepted.
                        string idToken = tokens[0].Trim();
                        int colon = idToken.IndexOf(':');
                        if (colon > 0)
                        {
                            ushort.TryParse(idToken.Substring(0, colon), out wantVer);
                            int.TryParse(idToken.Substring(colon + 1), out id);
                        }
                        else int.TryParse(idToken, out id);
                    }
                    // An id that failed to parse stays -1 and drops straight to the raw fallback.
                    if (id >= 0)
                    {
                        // The pull is requested, but resolution continues with whatever is cached.
                        if (wantVer > 0 && (!TemplatesVer.TryGetValue(id, out ushort curVer) || curVer != wantVer))
                            RequestPullEntry(0, id);
                        bool isEn = mResources.language == 1;

                        // Templates 206 and 207 are built from fixed strings, not from the tables.
                        // A numeric skill token goes through GetSkillName; any other token is
                        // translated in English mode.
                        if (id == 206 && tokens.Length >= 3)
                        {
                            string skillName = tokens[1];
                            string level = tokens[2];
                            if (int.TryParse(tokens[1], out int sid))
                                skillName = GetSkillName(sid, isEn);
                            else
                                skillName = isEn ? Translate(tokens[1]) : tokens[1];
                            return prefix + (isEn ? $"{skillName} has broken through to Lv.{level}!" : $"Kỹ năng {skillName} đã đột phá lên Cấp {level}!");
                        }

                        // Needs four tokens: the companion name, the skill and the level; the name
                        // is used as sent.
                        if (id == 207 && tokens.Length >= 4)
                        {
                            string petName = tokens[1];
                            string skillName = tokens[2];
                            string levelNum = tokens[3];
                            if (int.TryParse(tokens[2], out int sid))
                                skillName = GetSkillName(sid, isEn);
                            else
                                skillName = isEn ? Translate(tokens[2]) : tokens[2];
                            return prefix + (isEn ? $"Companion {petName}: {skillName} has broken through to Lv.{levelNum}!" : $"Đồng Hành {petName}: Kỹ năng {skillName} đã đột phá lên Cấp {levelNum}!");
                        }

                        // All three arguments must be integers. The monster name comes from the
                        // template array without translation ("Mob #n" if absent); difficulty
                        // indexes 0–4 become words, and other values print as the number.
                        if (id == 84 && tokens.Length >= 4 && int.TryParse(tokens[1], out int mobIdVal) && int.TryParse(tokens[2], out int killCountVal) && int.TryParse(tokens[3], out int diffIndexVal))
                        {
                            string mobName = (Mob.arrMobTemplate != null && mobIdVal >= 0 && mobIdVal < Mob.arrMobTemplate.Length && Mob.arrMobTemplate[mobIdVal] != null) ? Mob.arrMobTemplate[mobIdVal].name : $"Mob #{mobIdVal}";
                            string diffStr;
                            switch (diffIndexVal)
                            {
                                case 0: diffStr = isEn ? "easy" : "dễ"; break;
                                case 1: diffStr = isEn ? "normal" : "bình thường"; break;
                                case 2: diffStr = isEn ? "hard" : "khó"; break;
                                case 3: diffStr = isEn ? "very hard" : "rất khó"; break;
                                case 4: diffStr = isEn ? "nightmare" : "địa ngục"; break;
                                default: diffStr = diffIndexVal.ToString(); break;
                            }
                            return prefix + (isEn ? $"Defeat {killCountVal} {mobName} (Difficulty: {diffStr})" : $"Tiêu diệt {killCountVal} {mobName} (Độ khó: {diffStr})");
                        }

                        // A map id out of range or with a blank name gives "Map #n"; a non-numeric
                        // argument is returned verbatim.
                        if (id == 87) // Map
                        {
                            if (tokens.Length > 1 && int.TryParse(tokens[1], out int mapIdVal))
                            {
                                string mapName = (TileMap.mapNames != null && mapIdVal >= 0 && mapIdVal < TileMap.mapNames.Length && !string.IsNullOrEmpty(TileMap.mapNames[mapIdVal])) ? (isEn ? Translate(TileMap.mapNames[mapIdVal]) : TileMap.mapNames[mapIdVal]) : $"Map #{mapIdVal}";
                                return prefix + mapName;
                            }
                            return prefix + (tokens.Length > 1 ? tokens[1] : string.Empty);
                        }
                        // The instance number is an optional third token, forwarded to
                        // GetBossName's '%1' handling.
                        if (id == 88) // Boss
                        {
                            if (tokens.Length > 1 && int.TryParse(tokens[1], out int bossId))
                            {
                                int instNum = (tokens.Length > 2 && int.TryParse(tokens[2], out int parsedInst)) ? parsedInst : -1;
                                return prefix + GetBossName(bossId, isEn, instNum);
                            }
                            return prefix + (tokens.Length > 1 ? tokens[1] : string.Empty);
                        }
                        // The item id is parsed as a short, so larger values fall back to the raw
                        // token. The template name is used without translation.
                        if (id == 89) // Item
                        {
                            if (tokens.Length > 1 && short.TryParse(tokens[1], out short itemId))
                            {
                                var tmpl = ItemTemplates.get(itemId);
                                return prefix + (tmpl != null ? tmpl.name : $"Item #{itemId}");
                            }
                            return prefix + (tokens.Length > 1 ? tokens[1] : string.Empty);
                        }
                        if (id == 90) // Mob
                        {
                            if (tokens.Length > 1 && int.TryParse(tokens[1], out int mobId))
                            {
                                string mobName = (Mob.arrMobTemplate != null && mobId >= 0 && mobId < Mob.arrMobTemplate.Length && Mob.arrMobTemplate[mobId] != null) ? Mob.arrMobTemplate[mobId].name : $"Mob #{mobId}";
                                return prefix + mobName;
                            }
                            return prefix + (tokens.Length > 1 ? tokens[1] : string.Empty);
                        }
                        if (id == 91) // NPC
                        {
                            if (tokens.Length > 1 && int.TryParse(tokens[1], out int npcId))
                            {
                                string npcName = (Npc.arrNpcTemplate != null && npcId >= 0 && npcId < Npc.arrNpcTemplate.Length && Npc.arrNpcTemplate[npcId] != null) ? Npc.arrNpcTemplate[npcId].name : $"NPC #{npcId}";
                                return prefix + npcName;
                            }
                            return prefix + (tokens.Length > 1 ? tokens[1] : string.Empty);
                        }
                        // Formatted through Res.formatNumber when the value parses as a long.
                        if (id == 92) // Number
                        {
                            if (tokens.Length > 1 && long.TryParse(tokens[1], out long numVal))
                            {
                                return prefix + Infrastructure.Collections.Res.formatNumber(numVal);
                            }
                            return prefix + (tokens.Length > 1 ? tokens[1] : string.Empty);
                        }
                        // String-keyed version of the same 0–4 difficulty words; unknown values
                        // pass through, and a missing argument returns only the prefix.
                        if (id == 93) // Difficulty
                        {
                            if (tokens.Length > 1)
                            {
                                string diffVal = tokens[1];
                                string diffStr;
                                switch (diffVal)
                                {
                                    case "0": diffStr = isEn ? "easy" : "dễ"; break;
                                    case "1": diffStr = isEn ? "normal" : "bình thường"; break;
                                    case "2": diffStr = isEn ? "hard" : "khó"; break;
                                    case "3": diffStr = isEn ? "very hard" : "rất khó"; break;
                                    case "4": diffStr = isEn ? "nightmare" : "địa ngục"; break;
                                    default: diffStr = tokens[1]; break;
                                }
                                return prefix + diffStr;
                            }
                            return prefix;
                        }
                        // Accepts either a currency name or its digit code, case-insensitively.
                        // Unknown values are translated in English mode.
                        if (id == 94) // Currency
                        {
                            if (tokens.Length > 1)
                            {
                                string currVal = tokens[1].ToUpperInvariant();
                                string currName;
                                switch (currVal)
                                {
                                    case "GOLD":
                                    case "0": currName = isEn ? "Gold" : "Vàng"; break;
                                    case "GEM":
                                    case "1": currName = isEn ? "Gems" : "Ngọc"; break;
                                    case "RUBY":
                                    case "2": currName = isEn ? "Ruby" : "Hồng ngọc"; break;
                                    case "GOLD_BAR":
                                    case "3": currName = isEn ? "Gold Bar" : "Thỏi vàng"; break;
                                    case "DRAGON_BALL":
                                    case "4": currName = isEn ? "Dragon Ball" : "Ngọc Rồng"; break;
                                    case "GOLD_BAR_PRICE":
                                    case "5": currName = isEn ? "600M Gold" : "600Tr Vàng"; break;
                                    default: currName = isEn ? Translate(tokens[1]) : tokens[1]; break;
                                }
                                return prefix + currName;
                            }
                            return prefix;
                        }
                        if (id == 95) // Slot
                        {
                            if (tokens.Length > 1)
                            {
                                return prefix + (isEn ? $"at slot {tokens[1]}" : $"tại ô {tokens[1]}");
                            }
                            return prefix;
                        }
                        // "none" or "0" means no intrinsic. With five integers after the id,
                        // tokens 1–5 fill FormatIntrinsicSlot's id, p1, p2, f1 and t1 in order:
                        // "@tpl:293|1|25|0|1|10" in English gives "Dragon Fist +25% damage [1 to
                        // 10]". A single integer uses only the id, with zeros for the rest.
                        if (id == 293) // Intrinsic Full Detail
                        {
                            if (tokens.Length > 1)
                            {
                                if (tokens[1] == "none" || tokens[1] == "0")
                                {
                                    return prefix + (isEn ? "Not activated" : "Chưa kích hoạt");
                                }
                                else if (tokens.Length >= 6 && int.TryParse(tokens[1], out int wType) && int.TryParse(tokens[2], out int skillTplId) && int.TryParse(tokens[3], out int f1) && int.TryParse(tokens[4], out int t1) && int.TryParse(tokens[5], out int t2))
                                {
                                    return prefix + FormatIntrinsicSlot(wType, skillTplId, f1, t1, t2, isEn);
                                }
                                else if (tokens.Length >= 2 && int.TryParse(tokens[1], out int slotIndex))
                                {
                                    return prefix + FormatIntrinsicSlot(slotIndex, 0, 0, 0, 0, isEn);
                                }
                            }
                            return prefix + (isEn ? "Intrinsic" : "Nội tại");
                        }
                        // Type 1 selects the companion title; any other value, or a missing token,
                        // gives the plain title.
                        if (id == 294) // Intrinsic Tab Title
                        {
                            int iType = (tokens.Length > 1 && int.TryParse(tokens[1], out int parsedIType)) ? parsedIType : 0;
                            return prefix + (iType == 1 ? (isEn ? "Companion Intrinsic" : "Nội tại Đồng Hành") : (isEn ? "Intrinsic" : "Nội tại"));
                        }
                        // Tokens 2–5 fill FormatIntrinsicCatalog's f1, t1, f2 and t2:
                        // "@tpl:295|3|10|20|5|8" in English gives "Solar Flare +10% to 20% speed
                        // -5% to 8% KI".
                        if (id == 295) // Intrinsic Catalog
                        {
                            if (tokens.Length >= 6 && int.TryParse(tokens[1], out int cType) && int.TryParse(tokens[2], out int cSkillTplId) && int.TryParse(tokens[3], out int f1) && int.TryParse(tokens[4], out int t1) && int.TryParse(tokens[5], out int t2))
                            {
                                return prefix + FormatIntrinsicCatalog(cType, cSkillTplId, f1, t1, t2, isEn);
                            }
                            return prefix + (isEn ? "Intrinsic Catalog" : "Danh mục nội tại");
                        }
                        // Without a parsable type, templates 291 and 292 fall through to the
                        // generic table path below.
                        if (id == 291) // Combine Top Text
                        {
                            if (tokens.Length > 1 && int.TryParse(tokens[1], out int combineType))
                            {
                                return prefix + GetCombineTopText(combineType, isEn);
                            }
                        }
                        if (id == 292) // Combine Info Text
                        {
                            if (tokens.Length > 1 && int.TryParse(tokens[1], out int combineType))
                            {
                                return prefix + GetCombineInfoText(combineType, isEn);
                            }
                        }

                        // Generic path: each argument is rendered by the ParamType at its
                        // position, and positions beyond the schema, or with no schema at all, use
                        // Raw. With a schema [Boss, Number], tokens "7" and "1500" become a boss
                        // name and a formatted number.
                        TemplateParamSchema.TryGetValue(id, out var schema);
                        var args = new List<string>();
                        for (int i = 1; i < tokens.Length; i++)
                        {
                            ParamType pType = schema != null && (i - 1) < schema.Length ? schema[i - 1] : ParamType.Raw;
                            args.Add(ResolveTypedParam(tokens[i], pType, isEn));
                        }

                        // Quest summary: args[5] carries the completion flag.
                        if (id == 77 && args.Count >= 6)
                        {
                            // The sixth argument is compared after resolution, and only "1" counts
                            // as completed. The replacement text starts with a '|n|' code that is
                            // carried into the formatted template.
                            bool completed = args[5] == "1";
                            args[5] = completed
                                ? (isEn ? "|2|COMPLETED! Claim your reward now!" : "|2|ĐÃ HOÀN THÀNH! Hãy nhận thưởng ngay!") // green status
                                : (isEn ? "|4|Objective not completed yet." : "|4|Chưa hoàn thành mục tiêu."); // gray status
                        }

                        // Formatting errors fall back to the raw template text.
                        if ((isEn ? TemplatesEN : TemplatesVI).TryGetValue(id, out string tplRaw))
                        {
                            try
                            {
                                return prefix + FormatSafely(tplRaw, args);
                            }
                            catch
                            {
                                return prefix + tplRaw;
                            }
                        }
                        // Stale and not cached: show a placeholder until the in-flight pull fills it in.
                        if (wantVer > 0 && !TemplatesVI.ContainsKey(id))
                            return prefix + "...";
                    }
                }
                catch
                {
                }
                // Misses and any exception inside the template branch return the token as
                // received.
                return prefix + rawText;
            }

            // Other "@type:value" tokens, such as "@map:3", go through ResolveParam. An empty or
            // unchanged result keeps the raw token.
            if (rawText.StartsWith("@") && !rawText.StartsWith("@tpl:") && !rawText.StartsWith("@btn:") && !rawText.StartsWith("@num:") )
            {
                string prefStr = rawText.Substring(1);
                if (prefStr.IndexOf(':') > 0)
                {
                    string resolved = ResolveParam(prefStr);
                    if (!string.IsNullOrEmpty(resolved) && resolved != prefStr)
                        return prefix + resolved;
                }
                return prefix + rawText;
            }

            // A bare '@' token without a colon is returned untouched.
            if (rawText.StartsWith("@"))
            {
                return prefix + rawText;
            }

            // Plain text is converted according to the current language.
            return prefix + (mResources.language == 0 ? ToVietnamese(rawText) : Translate(rawText));
        }

        /// <summary>
        /// Substitutes {0}, {1}, ... in a template, filling placeholders beyond the supplied arguments with empty strings.
        /// </summary>
        private static string FormatSafely(string pattern, List<string> args)
        {
            // Pads the argument list so every "{n}" has a value, which stops string.Format from
            // throwing on missing arguments. "{0} and {2}" with ["a"] is padded to three and
            // yields "a and ". A placeholder with a format spec such as "{0:N0}" fails the int
            // parse and is not counted, and malformed braces can still throw FormatException.
            if ((args == null || args.Count == 0) && !pattern.Contains('{')) return pattern;

            int maxIdx = -1;
            for (int i = 0; i < pattern.Length - 2; i++)
            {
                if (pattern[i] == '{' && char.IsDigit(pattern[i + 1]))
                {
                    int end = pattern.IndexOf('}', i + 1);
                    if (end > i + 1 && int.TryParse(pattern.Substring(i + 1, end - i - 1), out int idx))
                    {
                        if (idx > maxIdx) maxIdx = idx;
                    }
                }
            }

            // Pads a copy, so the caller's list is not modified.
            List<string> paddedArgs = args != null ? new List<string>(args) : new List<string>();
            while (paddedArgs.Count <= maxIdx)
            {
                paddedArgs.Add(string.Empty);
            }
            return string.Format(pattern, paddedArgs.ToArray());
        }

        private static string ResolveTypedParam(string val, ParamType pType, bool isEn)
        {
            if (string.IsNullOrEmpty(val)) return string.Empty;
            if (val.StartsWith("@tpl:")) return Resolve(val);

            switch (pType)
            {
                // Boss arguments carry no instance number here, so GetBossName drops any '%1'.
                case ParamType.Boss:
                {
                    if (int.TryParse(val, out int bossId))
                        return GetBossName(bossId, isEn);
                    break;
                }
                case ParamType.Map:
                {
                    if (int.TryParse(val, out int mapId))
                    {
                        // Missing tables, out-of-range ids and blank names all give "Map #n".
                        if (TileMap.mapNames == null || mapId < 0 || mapId >= TileMap.mapNames.Length || string.IsNullOrEmpty(TileMap.mapNames[mapId])) return $"Map #{mapId}";
                        return isEn ? Translate(TileMap.mapNames[mapId]) : TileMap.mapNames[mapId];
                    }
                    break;
                }
                case ParamType.Item:
                {
                    if (short.TryParse(val, out short itemId))
                    {
                        var t = ItemTemplates.get(itemId);
                        return t != null ? t.name : $"Item #{itemId}";
                    }
                    // Unlike the other cases, a non-numeric Item value in Vietnamese mode goes
                    // through ToVietnamese, not back unchanged.
                    return isEn ? Translate(val) : ToVietnamese(val);
                }
                case ParamType.Mob:
                {
                    if (int.TryParse(val, out int mobId))
                    {
                        if (Mob.arrMobTemplate == null || mobId < 0 || mobId >= Mob.arrMobTemplate.Length || Mob.arrMobTemplate[mobId] == null) return $"Mob #{mobId}";
                        return Mob.arrMobTemplate[mobId].name;
                    }
                    break;
                }
                case ParamType.Npc:
                {
                    if (int.TryParse(val, out int npcId))
                    {
                        if (Npc.arrNpcTemplate == null || npcId < 0 || npcId >= Npc.arrNpcTemplate.Length || Npc.arrNpcTemplate[npcId] == null) return $"NPC #{npcId}";
                        return Npc.arrNpcTemplate[npcId].name;
                    }
                    break;
                }
                case ParamType.Number:
                {
                    if (long.TryParse(val, out long numVal))
                        return Infrastructure.Collections.Res.formatNumber(numVal);
                    break;
                }
                // Level always returns here, so unknown values are never translated.
                case ParamType.Level:
                {
                    bool useEn = mResources.language == 1;
                    switch (val)
                    {
                        case "0": return useEn ? "easy" : "dễ";
                        case "1": return useEn ? "normal" : "bình thường";
                        case "2": return useEn ? "hard" : "khó";
                        case "3": return useEn ? "very hard" : "rất khó";
                        case "4": return useEn ? "nightmare" : "địa ngục";
                        default: return val;
                    }
                }
                case ParamType.Currency:
                {
                    bool useEn = mResources.language == 1;
                    string currVal = val.ToUpperInvariant();
                    switch (currVal)
                    {
                        case "GOLD":
                        case "0": return useEn ? "Gold" : "Vàng";
                        case "GEM":
                        case "1": return useEn ? "Gems" : "Ngọc";
                        case "RUBY":
                        case "2": return useEn ? "Ruby" : "Hồng ngọc";
                        case "GOLD_BAR":
                        case "3": return useEn ? "Gold Bar" : "Thỏi vàng";
                        case "DRAGON_BALL":
                        case "4": return useEn ? "Dragon Ball" : "Ngọc Rồng";
                        case "GOLD_BAR_PRICE":
                        case "5": return useEn ? "600M Gold" : "600Tr Vàng";
                        default: return useEn ? Translate(val) : val;
                    }
                }
                // Accepts English names, unaccented Vietnamese names or digit codes 0–2.
                case ParamType.Option:
                {
                    bool useEn = mResources.language == 1;
                    string optVal = val.ToUpperInvariant();
                    switch (optVal)
                    {
                        case "OVER":
                        case "TAI":
                        case "0": return useEn ? "OVER" : "TÀI";
                        case "UNDER":
                        case "XIU":
                        case "1": return useEn ? "UNDER" : "XỈU";
                        case "TRIPLE":
                        case "TAMHOA":
                        case "2": return useEn ? "TRIPLE" : "TAM HOA";
                        default: return useEn ? Translate(val) : val;
                    }
                }
                // The slot value is not parsed, so any text is wrapped in the slot phrase.
                case ParamType.Slot:
                {
                    bool useEn = mResources.language == 1;
                    return useEn ? $"at slot {val}" : $"tại ô {val}";
                }
            }

            // Reached on a parse failure in a typed case and for Raw; text is translated only in
            // English mode.
            return isEn ? Translate(val) : val;
        }

        private static string ResolveParam(string paramRaw)
        {
            if (string.IsNullOrEmpty(paramRaw)) return string.Empty;

            if (paramRaw.StartsWith("@") && !paramRaw.StartsWith("@tpl:") && !paramRaw.StartsWith("@num:") && !paramRaw.StartsWith("@btn:"))
            {
                paramRaw = paramRaw.Substring(1);
            }

            if (paramRaw.StartsWith("@tpl:") || paramRaw.StartsWith("@num:") || paramRaw.StartsWith("@btn:"))
            {
                string nested = paramRaw;
                if (!nested.Contains('|') && nested.StartsWith("@tpl:"))
                {
                    // A nested template written with colons is converted to pipes, so "@tpl:40:7"
                    // becomes "@tpl:40|7", with 7 as its first argument, not as a version.
                    nested = "@tpl:" + nested.Substring("@tpl:".Length).Replace(':', '|');
                }
                return Resolve(nested);
            }

            // The type is the text before the first colon, compared lower-cased; the value is
            // everything after it, colons included.
            int colonIdx = paramRaw.IndexOf(':');
            if (colonIdx > 0)
            {
                string type = paramRaw.Substring(0, colonIdx).ToLowerInvariant();
                string val = paramRaw.Substring(colonIdx + 1);

                switch (type)
                {
                    case "item":
                        if (short.TryParse(val, out short itemId))
                        {
                            var t = ItemTemplates.get(itemId);
                            return t != null ? t.name : $"Item #{itemId}";
                        }
                        break;
                    case "map":
                        if (int.TryParse(val, out int mapId))
                        {
                            if (TileMap.mapNames == null || mapId < 0 || mapId >= TileMap.mapNames.Length || string.IsNullOrEmpty(TileMap.mapNames[mapId])) return $"Map #{mapId}";
                            return mResources.language == 1 ? Translate(TileMap.mapNames[mapId]) : TileMap.mapNames[mapId];
                        }
                        break;
                    case "npc":
                        if (int.TryParse(val, out int npcId))
                        {
                            if (Npc.arrNpcTemplate == null || npcId < 0 || npcId >= Npc.arrNpcTemplate.Length || Npc.arrNpcTemplate[npcId] == null) return $"NPC #{npcId}";
                            return Npc.arrNpcTemplate[npcId].name;
                        }
                        break;
                    case "num":
                        if (long.TryParse(val, out long numVal))
                            return Infrastructure.Collections.Res.formatNumber(numVal);
                        return val;
                    case "slot":
                        return mResources.language == 1 ? $"at slot {val}" : $"tại ô {val}";
                    // Only currency names are recognised here, not digit codes; anything else is
                    // translated in English mode.
                    case "curr":
                    {
                        bool isEn = mResources.language == 1;
                        string cVal = val.ToUpperInvariant();
                        switch (cVal)
                        {
                            case "RUBY": return isEn ? "Ruby" : "Hồng ngọc";
                            case "GOLD_BAR": return isEn ? "Gold Bar" : "Thỏi vàng";
                            case "GOLD": return isEn ? "Gold" : "Vàng";
                            case "DRAGON_BALL": return isEn ? "Dragon Ball" : "Ngọc Rồng";
                            case "GOLD_BAR_PRICE": return isEn ? "600M Gold" : "600Tr Vàng";
                            default: return isEn ? Translate(val) : val;
                        }
                    }
                    // Only OVER/UNDER and their Vietnamese names are handled; other values are
                    // translated in English mode.
                    case "opt":
                    {
                        bool isEn = mResources.language == 1;
                        string oVal = val.ToUpperInvariant();
                        switch (oVal)
                        {
                            case "OVER":
                            case "TAI": return isEn ? "OVER" : "TÀI";
                            case "UNDER":
                            case "XIU": return isEn ? "UNDER" : "XỈU";
                            default: return isEn ? Translate(val) : val;
                        }
                    }
                    case "boss":
                    {
                        // The instance number may follow after '|' or ':', so "boss:12:3" calls
                        // GetBossName(12, en, 3).
                        var segs = val.Split(new[] { '|', ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (segs.Length > 0 && int.TryParse(segs[0], out int bossId))
                        {
                            int instNum = (segs.Length > 1 && int.TryParse(segs[1], out int parsedInst)) ? parsedInst : -1;
                            return GetBossName(bossId, mResources.language == 1, instNum);
                        }
                        return mResources.language == 1 ? Translate(val) : val;
                    }
                    // Integers 0–4 become difficulty words; anything else is returned as written.
                    case "lvl":
                    {
                        if (int.TryParse(val, out int lvl))
                        {
                            bool isEn = mResources.language == 1;
                            switch (lvl)
                            {
                                case 0: return isEn ? "easy" : "dễ";
                                case 1: return isEn ? "normal" : "bình thường";
                                case 2: return isEn ? "hard" : "khó";
                                case 3: return isEn ? "very hard" : "rất khó";
                                case 4: return isEn ? "nightmare" : "địa ngục";
                                default: return val;
                            }
                        }
                        return val;
                    }
                    // Any unresolvable mob value is returned raw, with no "Mob #n" placeholder.
                    case "mob":
                        if (int.TryParse(val, out int mobId) && Mob.arrMobTemplate != null && mobId >= 0 && mobId < Mob.arrMobTemplate.Length && Mob.arrMobTemplate[mobId] != null)
                        {
                            return Mob.arrMobTemplate[mobId].name;
                        }
                        return val;
                    // Translation only, and only in English mode.
                    case "str":
                    case "skill":
                        return mResources.language == 1 ? Translate(val) : val;
                }
            }

            // Plain numbers are returned unchanged, without Res.formatNumber.
            if (long.TryParse(paramRaw, out long finalNum))
            {
                return paramRaw;
            }

            // Unknown types and values without a colon end up here, translated in English mode.
            return mResources.language == 0 ? paramRaw : Translate(paramRaw);
        }

        /// <summary>
        /// Fixed two-line header per combine type; an unknown type yields an empty string, so
        /// Resolve returns just the '!' prefix.
        /// </summary>
        public static string GetCombineTopText(int type, bool isEn)
        {
            switch (type)
            {
                case 510: return isEn ? "I will upgrade\nyour equipment to make it stronger" : "Ta sẽ cường hóa\ncho trang bị của ngươi trở nên mạnh mẽ";
                case 511: return isEn ? "I will evolve\nyour equipment to a higher tier" : "Ta sẽ tiến hóa\ncho trang bị của ngươi lên bậc cao hơn";
                case 512: return isEn ? "I will activate, upgrade or clear\nequipment Activation Sets" : "Ta sẽ kích hoạt, nâng cấp\nhoặc tẩy Set kích hoạt cho trang bị";
                case 513: return isEn ? "I will enchant\nlow-tier Dragon Balls into a high-tier Dragon Ball" : "Ta sẽ phù phép\ncho viên Ngọc Rồng cấp thấp thành 1 viên Ngọc Rồng cấp cao";
                // These three types share one text.
                case 503:
                case 500:
                case 501: return isEn ? "I will crystallize or socket gems\ninto equipment star slots" : "Ta sẽ pha lê hóa mở lỗ sao\nhoặc ép ngọc sao pha lê vào trang bị";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Fixed multi-line instructions per combine type; empty for unknown types.
        /// </summary>
        public static string GetCombineInfoText(int type, bool isEn)
        {
            switch (type)
            {
                case 510: return isEn ? "Open inventory\nSelect equipment\nSelect Upgrade Stone (Tier 1-4)\nThen select 'Upgrade'" : "Vào hành trang\nChọn trang bị cần nâng cấp\nChọn Đá nâng cấp (Cấp 1-4)\nSau đó chọn 'Cường hóa'";
                case 511: return isEn ? "Open inventory\nSelect equipment\nSelect Evolution Stone\nThen select 'Evolve'" : "Vào hành trang\nChọn trang bị cần tiến hóa\nChọn Đá tiến hóa\nSau đó chọn 'Tiến hóa'";
                case 512: return isEn ? "Open inventory\nSelect equipment to activate or upgrade Set\nOr select option to clear Set\nRequires Five-color Stones and Gold Bars" : "Vào hành trang\nChọn trang bị cần kích hoạt hoặc nâng cấp Set\nHoặc chọn tùy chọn để tẩy Set\nCần Đá Ngũ Sắc và Thỏi Vàng";
                case 513: return isEn ? "Open inventory\nSelect 7 Dragon Balls of the same star\nThen select 'Fuse'" : "Vào hành trang\nChọn 7 viên ngọc cùng sao\nSau đó chọn 'Làm phép'";
                case 503:
                case 500:
                case 501: return isEn ? "Open inventory\nSelect equipment to open star sockets\nOr select equipment + Star Crystal to socket\nThen select 'Perform'" : "Vào hành trang\nChọn trang bị để mở thêm lỗ sao\nHoặc chọn trang bị + sao pha lê để ép ngọc\nSau đó chọn thực hiện";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Picks the skill by id. p1 is the bonus percentage, p2 is used only by id 3, and f1..t1
        /// is shown in brackets. Ids 5, 15 and 20 share the same text, and any other id, including
        /// 0, gives the not-activated text.
        /// </summary>
        public static string FormatIntrinsicSlot(int id, int p1, int p2, int f1, int t1, bool isEn)
        {
            return id switch
            {
                1 => isEn ? $"Dragon Fist +{p1}% damage [{f1} to {t1}]" : $"Chiêu đấm Dragon +{p1}% sát thương [{f1} đến {t1}]",
                2 => isEn ? $"Kamehameha +{p1}% damage [{f1} to {t1}]" : $"Chiêu Kamejoko +{p1}% sát thương [{f1} đến {t1}]",
                3 => isEn ? $"Solar Flare +{p1}% speed -{p2}% KI [{f1} to {t1}]" : $"Thái Dương Hạ San +{p1}% tốc độ -{p2}% KI [{f1} đến {t1}]",
                4 => isEn ? $"Spirit Bomb +{p1}% recovery speed [{f1} to {t1}]" : $"Quả cầu kênh khi +{p1}% tốc độ hồi phục [{f1} đến {t1}]",
                5 => isEn ? $"Energy Shield +{p1}% recovery speed [{f1} to {t1}]" : $"Khiên năng lượng +{p1}% tốc độ hồi phục [{f1} đến {t1}]",
                6 => isEn ? $"Instant Transmission +{p1}% next hit damage [{f1} to {t1}]" : $"Dịch chuyển tức thời +{p1}% sát thương đòn kế [{f1} đến {t1}]",
                7 => isEn ? $"Hypnosis +{p1}% next hit damage [{f1} to {t1}]" : $"Thôi miên +{p1}% sát thương đòn kế [{f1} đến {t1}]",
                8 => isEn ? $"Demon Fist +{p1}% damage [{f1} to {t1}]" : $"Chiêu đấm Demon +{p1}% sát thương [{f1} đến {t1}]",
                9 => isEn ? $"Masenko +{p1}% damage [{f1} to {t1}]" : $"Chiêu Masenko +{p1}% sát thương [{f1} đến {t1}]",
                10 => isEn ? $"Healing +{p1}% recovery speed [{f1} to {t1}]" : $"Trị thương +{p1}% tốc độ hồi phục [{f1} đến {t1}]",
                11 => isEn ? $"Special Beam Cannon +{p1}% recovery speed [{f1} to {t1}]" : $"Makankosappo +{p1}% tốc độ hồi phục [{f1} đến {t1}]",
                12 => isEn ? $"Egg Laying +{p1}% recovery speed [{f1} to {t1}]" : $"Đẻ trứng +{p1}% tốc độ hồi phục [{f1} đến {t1}]",
                13 => isEn ? $"Continuous Attack +{p1}% damage [{f1} to {t1}]" : $"Liên hoàn +{p1}% sát thương [{f1} đến {t1}]",
                14 => isEn ? $"Chocolate Beam +{p1}% next hit damage [{f1} to {t1}]" : $"Biến Sôcôla +{p1}% sát thương đòn kế [{f1} đến {t1}]",
                15 => isEn ? $"Energy Shield +{p1}% recovery speed [{f1} to {t1}]" : $"Khiên năng lượng +{p1}% tốc độ hồi phục [{f1} đến {t1}]",
                16 => isEn ? $"Galick Gun Fist +{p1}% damage [{f1} to {t1}]" : $"Chiêu đấm Galick +{p1}% sát thương [{f1} đến {t1}]",
                17 => isEn ? $"Atomic Blast +{p1}% damage [{f1} to {t1}]" : $"Chiêu Antomic +{p1}% sát thương [{f1} đến {t1}]",
                18 => isEn ? $"Transformation +{p1}% damage [{f1} to {t1}]" : $"Biến hình +{p1}% sát thương [{f1} đến {t1}]",
                19 => isEn ? $"Self-Destruction +{p1}% recovery speed [{f1} to {t1}]" : $"Tự phát nổ +{p1}% tốc độ hồi phục [{f1} đến {t1}]",
                20 => isEn ? $"Energy Shield +{p1}% recovery speed [{f1} to {t1}]" : $"Khiên năng lượng +{p1}% tốc độ hồi phục [{f1} đến {t1}]",
                21 => isEn ? $"Whistle +{p1}% recovery speed [{f1} to {t1}]" : $"Huýt sáo +{p1}% tốc độ hồi phục [{f1} đến {t1}]",
                22 => isEn ? $"Bind +{p1}% next hit damage [{f1} to {t1}]" : $"Trói +{p1}% sát thương đòn kế [{f1} đến {t1}]",
                23 => isEn ? $"Gold drop from monsters +{p1}% [{f1} to {t1}]" : $"Vàng rơi từ quái +{p1}% [{f1} đến {t1}]",
                24 => isEn ? $"Monster EXP gained +{p1}% [{f1} to {t1}]" : $"Kinh nghiệm (EXP) khi đánh quái +{p1}% [{f1} đến {t1}]",
                25 => isEn ? $"Continuous Critical when HP below {p1}% [{f1} to {t1}]" : $"Chí mạng liên tục khi HP dưới {p1}% [{f1} đến {t1}]",
                26 => isEn ? $"Kaioken +{p1}% damage [{f1} to {t1}]" : $"Chiêu Kaioken +{p1}% sát thương [{f1} đến {t1}]",
                _ => isEn ? "Intrinsic not activated" : "Chưa kích hoạt nội tại"
            };
        }

        /// <summary>
        /// Catalog line showing a percentage range. f2..t2 appears only for id 3, and unknown ids
        /// yield an empty string.
        /// </summary>
        public static string FormatIntrinsicCatalog(int id, int f1, int t1, int f2, int t2, bool isEn)
        {
            return id switch
            {
                1 => isEn ? $"Dragon Fist +{f1}% to {t1}% damage" : $"Chiêu đấm Dragon +{f1}% đến {t1}% sát thương",
                2 => isEn ? $"Kamehameha +{f1}% to {t1}% damage" : $"Chiêu Kamejoko +{f1}% đến {t1}% sát thương",
                3 => isEn ? $"Solar Flare +{f1}% to {t1}% speed -{f2}% to {t2}% KI" : $"Thái Dương Hạ San +{f1}% đến {t1}% tốc độ -{f2}% đến {t2}% KI",
                4 => isEn ? $"Spirit Bomb +{f1}% to {t1}% recovery speed" : $"Quả cầu kênh khi +{f1}% đến {t1}% tốc độ hồi phục",
                5 => isEn ? $"Energy Shield +{f1}% to {t1}% recovery speed" : $"Khiên năng lượng +{f1}% đến {t1}% tốc độ hồi phục",
                6 => isEn ? $"Instant Transmission +{f1}% to {t1}% next hit damage" : $"Dịch chuyển tức thời +{f1}% đến {t1}% sát thương đòn kế",
                7 => isEn ? $"Hypnosis +{f1}% to {t1}% next hit damage" : $"Thôi miên +{f1}% đến {t1}% sát thương đòn kế",
                8 => isEn ? $"Demon Fist +{f1}% to {t1}% damage" : $"Chiêu đấm Demon +{f1}% đến {t1}% sát thương",
                9 => isEn ? $"Masenko +{f1}% to {t1}% damage" : $"Chiêu Masenko +{f1}% đến {t1}% sát thương",
                10 => isEn ? $"Healing +{f1}% to {t1}% recovery speed" : $"Trị thương +{f1}% đến {t1}% tốc độ hồi phục",
                11 => isEn ? $"Special Beam Cannon +{f1}% to {t1}% recovery speed" : $"Makankosappo +{f1}% đến {t1}% tốc độ hồi phục",
                12 => isEn ? $"Egg Laying +{f1}% to {t1}% recovery speed" : $"Đẻ trứng +{f1}% đến {t1}% tốc độ hồi phục",
                13 => isEn ? $"Continuous Attack +{f1}% to {t1}% damage" : $"Liên hoàn +{f1}% đến {t1}% sát thương",
                14 => isEn ? $"Chocolate Beam +{f1}% to {t1}% next hit damage" : $"Biến Sôcôla +{f1}% đến {t1}% sát thương đòn kế",
                15 => isEn ? $"Energy Shield +{f1}% to {t1}% recovery speed" : $"Khiên năng lượng +{f1}% đến {t1}% tốc độ hồi phục",
                16 => isEn ? $"Galick Gun Fist +{f1}% to {t1}% damage" : $"Chiêu đấm Galick +{f1}% đến {t1}% sát thương",
                17 => isEn ? $"Atomic Blast +{f1}% to {t1}% damage" : $"Chiêu Antomic +{f1}% đến {t1}% sát thương",
                18 => isEn ? $"Transformation +{f1}% to {t1}% damage" : $"Biến hình +{f1}% đến {t1}% sát thương",
                19 => isEn ? $"Self-Destruction +{f1}% to {t1}% recovery speed" : $"Tự phát nổ +{f1}% đến {t1}% tốc độ hồi phục",
                20 => isEn ? $"Energy Shield +{f1}% to {t1}% recovery speed" : $"Khiên năng lượng +{f1}% đến {t1}% tốc độ hồi phục",
                21 => isEn ? $"Whistle +{f1}% to {t1}% recovery speed" : $"Huýt sáo +{f1}% đến {t1}% tốc độ hồi phục",
                22 => isEn ? $"Bind +{f1}% to {t1}% next hit damage" : $"Trói +{f1}% đến {t1}% sát thương đòn kế",
                23 => isEn ? $"Gold drop from monsters +{f1}% to {t1}%" : $"Vàng rơi từ quái +{f1}% đến {t1}%",
                24 => isEn ? $"Monster EXP gained +{f1}% to {t1}%" : $"Kinh nghiệm (EXP) khi đánh quái +{f1}% đến {t1}%",
                25 => isEn ? $"Continuous Critical when HP below {f1}% to {t1}%" : $"Chí mạng liên tục khi HP dưới {f1}% đến {t1}%",
                26 => isEn ? $"Kaioken +{f1}% to {t1}% damage" : $"Chiêu Kaioken +{f1}% đến {t1}% sát thương",
                _ => string.Empty
            };
        }

        private sealed class I18nEntryDto
        {
            public ushort v { get; set; } // 0 when absent (unversioned file or stale cache)
            public string? vi { get; set; }
            public string? en { get; set; }
            /// <summary>
            /// Read only for buttons, where it feeds ButtonKeyToId.
            /// </summary>
            public string? key { get; set; }
            /// <summary>
            /// ParamType names in argument order; unknown names load as Raw.
            /// </summary>
            public List<string>? @params { get; set; }
        }

        /// <summary>
        /// Root shape of i18n.json. Each section maps a decimal id string to an entry, and 'rules'
        /// maps a category name to Vietnamese-to-English pairs.
        /// </summary>
        private sealed class I18nFileDto
        {
            /// <summary>
            /// Stored in CurrentVersion on load.
            /// </summary>
            public int version { get; set; }
            public Dictionary<string, I18nEntryDto>? templates { get; set; }
            public Dictionary<string, I18nEntryDto>? buttons { get; set; }
            /// <summary>
            /// Spelled with an underscore so it matches the JSON key exactly.
            /// </summary>
            public Dictionary<string, I18nEntryDto>? boss_names { get; set; }
            public Dictionary<string, Dictionary<string, string>>? rules { get; set; }
        }
    }
}
