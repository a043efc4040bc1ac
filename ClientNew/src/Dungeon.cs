/*
 * Holds two plain task data holders and a static server configuration. Task translates its text
 * through LocalizationBridge and wraps the name and detail into lines for the panel.
 * ServerConfig.Load reads a server.json once, from the first place it can find one, and lets its
 * keys override the built-in defaults. ApplyClusterJson replaces the server list and the bootstrap
 * file list from cluster JSON, then calls ApplyToServerListScreen. That method copies the list
 * into ServerListScreen's arrays and pushes the selected host, port and name into GameMidlet and
 * LoginScr. All of this state is static and shared, so each later call overwrites Host, Port and
 * ServerName set by an earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Godot;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Localization;

public class Task
{
    public int index;
    public int max;
    public short[] counts;
    public short taskId;
    public string[] names;
    public string[] details;
    public string[] subNames;
    public string[] contentInfo;
    public short count;
    /// <summary>
    /// Name and detail are kept only as wrapped line arrays, 20 narrower than Panel.WIDTH_PANEL.
    /// The subNames and contentInfo arrays are translated in place and then stored, so the caller's
    /// arrays end up holding the translated strings. The sbyte index widens to int, and max is left
    /// at zero.
    /// </summary>
    public Task(short taskId, sbyte index, string name, string detail, string[] subNames, short[] counts, short count, string[] contentInfo)
    {
        this.taskId = taskId;
        this.index = index;
        name = LocalizationBridge.Translate(name);
        detail = LocalizationBridge.Translate(detail);
        // Null entries stay null rather than being passed to the translator, and a null array is
        // stored as null.
        if (subNames != null)
        {
            for (int i = 0; i < subNames.Length; i++)
                subNames[i] = subNames[i] == null ? null : LocalizationBridge.Translate(subNames[i]);
        }
        if (contentInfo != null)
        {
            for (int i = 0; i < contentInfo.Length; i++)
                contentInfo[i] = contentInfo[i] == null ? null : LocalizationBridge.Translate(contentInfo[i]);
        }
        this.names = mFont.tahoma_7b_green2.splitFontArray(name, Panel.WIDTH_PANEL - 20);
        this.details = mFont.tahoma_7.splitFontArray(detail, Panel.WIDTH_PANEL - 20);
        this.subNames = subNames;
        this.counts = counts;
        this.count = count;
        this.contentInfo = contentInfo;
    }
}
public class TaskTemplate
{
    public short taskId;
    public string name;
    public string[] subNames;
}
public class ServerConfig
{
    public static string ClusterUrl { get; set; } = "https://assets-cdn.example/server_cluster.json";
    public static string CdnBaseUrl { get; set; } = "https://assets-cdn.example/assets";
    public static string ManifestUrl { get; set; } = "https://assets-cdn.example/assets_manifest.json";
    /// <summary>
    /// Only replaced when the cluster JSON has an integer res_version; any other value type keeps
    /// the current number.
    /// </summary>
    public static int RemoteResVersion { get; set; } = 1;

    /// <summary>
    /// Multiple game server definitions loaded from cluster.
    /// </summary>
    public static System.Collections.Generic.List<ClusterServerEntry> Servers { get; } = new System.Collections.Generic.List<ClusterServerEntry>();

    /// <summary>
    /// File names that must always be downloaded before the game can start.
    /// </summary>
    public static System.Collections.Generic.List<string> BootstrapFiles { get; } = new System.Collections.Generic.List<string>();

    // Server config defaults
    public static string Host { get; set; } = "127.0.0.1";
    /// <summary>
    /// Used when no server.json is found. ParseServerAddress falls back to the same number when an
    /// address has neither a port nor a scheme.
    /// </summary>
    public static int Port { get; set; } = 14445;
    public static string ServerName { get; set; } = "Obvitia Server";
    public static bool AutoDownloadResource { get; set; } = true;

    /// <summary>
    /// These defaults match the per-field fallbacks in ApplyClusterJson, so a missing or wrongly
    /// typed field in a server entry gives the same value as a new entry.
    /// </summary>
    public sealed class ClusterServerEntry
    {
        public int Id { get; set; } = 1;
        public string Name { get; set; } = "Obvitia Server";
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 14445;
        public short Language { get; set; } = 0;
        public string Status { get; set; } = "online";
    }

    private static bool isLoaded = false;

    public static void Load()
    {
        // The flag is set before any file is read, so a call that found no file or failed to parse
        // is never retried.
        if (isLoaded) return;
        isLoaded = true;

        // Try loading from various locations
        string jsonStr = null;
        
        // Try raw file paths first
        string[] paths = new string[] {
            System.AppDomain.CurrentDomain.BaseDirectory + "/server.json",
            System.IO.Directory.GetCurrentDirectory() + "/server.json",
            System.IO.Directory.GetCurrentDirectory() + "/RALDARO.ClientNew/server.json",
            "server.json"
        };

        // The first path that exists wins. A read error is logged and the next path is tried.
        foreach (var path in paths)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    jsonStr = System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8);
                    Godot.GD.Print("[ServerConfig] Loaded config from: " + path);
                    break;
                }
            }
            catch (System.Exception ex)
            {
                Godot.GD.PrintErr("[ServerConfig] Error reading " + path + ": " + ex.Message);
            }
        }

        // Try Godot virtual paths if raw paths failed
        if (string.IsNullOrEmpty(jsonStr))
        {
            try
            {
                if (Godot.FileAccess.FileExists("res://server.json"))
                {
                    using var file = Godot.FileAccess.Open("res://server.json", Godot.FileAccess.ModeFlags.Read);
                    if (file != null)
                    {
                        jsonStr = file.GetAsText();
                        Godot.GD.Print("[ServerConfig] Loaded config from res://server.json");
                    }
                }
                else if (Godot.FileAccess.FileExists("user://server.json"))
                {
                    using var file = Godot.FileAccess.Open("user://server.json", Godot.FileAccess.ModeFlags.Read);
                    if (file != null)
                    {
                        jsonStr = file.GetAsText();
                        Godot.GD.Print("[ServerConfig] Loaded config from user://server.json");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Godot.GD.PrintErr("[ServerConfig] Godot FileAccess check: " + ex.Message);
            }
        }

        // An empty file is treated the same as a missing one.
        if (string.IsNullOrEmpty(jsonStr))
        {
            Godot.GD.Print("[ServerConfig] No server.json found, using defaults: " + Host + ":" + Port);
            return;
        }

        try
        {
            using (var doc = System.Text.Json.JsonDocument.Parse(jsonStr))
            {
                var root = doc.RootElement;

                // Parse cluster_url
                if (root.TryGetProperty("cluster_url", out var clusterUrlProp))
                {
                    var s = clusterUrlProp.GetString();
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        ClusterUrl = s.Trim();
                    }
                }

                // Parse server address (legacy flat format: server_host, server_port)
                if (root.TryGetProperty("server", out var serverProp))
                {
                    ParseServerAddress(serverProp.GetString());
                }
                else if (root.TryGetProperty("server_host", out var serverHostProp))
                {
                    Host = serverHostProp.GetString() ?? Host;
                    if (root.TryGetProperty("server_port", out var serverPortProp))
                    {
                        // Accepts a JSON number or a numeric string, so "15000" sets Port to 15000
                        // and "abc" keeps the old port. Any other value kind throws in GetString
                        // and lands in the catch below.
                        if (serverPortProp.ValueKind == JsonValueKind.Number)
                            Port = serverPortProp.GetInt32();
                        else if (int.TryParse(serverPortProp.GetString(), out int p))
                            Port = p;
                    }
                }

                // Other settings
                if (root.TryGetProperty("server_name", out var nameProp))
                    ServerName = nameProp.GetString() ?? ServerName;

                // A non-boolean value throws and is caught below; settings assigned before it stay
                // applied.
                if (root.TryGetProperty("auto_download_resource", out var autoProp))
                    AutoDownloadResource = autoProp.GetBoolean();

                Godot.GD.Print($"[ServerConfig] Configured -> Host: {Host}, Port: {Port}, Name: {ServerName}, AutoDownload: {AutoDownloadResource}");
            }
        }
        catch (System.Exception ex)
        {
            // Parsing is not rolled back, so properties assigned before the failing key keep their
            // new values.
            Godot.GD.PrintErr($"[ServerConfig] Failed to parse server.json: {ex.Message}");
        }
    }

    /// <summary>
    /// Parse the cluster JSON response and populate Servers list, CDN info, etc.
    /// The Servers list is then applied to <see cref="ServerListScreen"/>.
    /// </summary>
    public static void ApplyClusterJson(string json)
    {
        // There is no catch here, so malformed JSON throws to the caller before any static state
        // is changed.
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        if (root.TryGetProperty("res_version", out var rv) && rv.TryGetInt32(out var ver))
            RemoteResVersion = ver;

        if (root.TryGetProperty("cdn_base_url", out var cbu))
        {
            var s = cbu.GetString();
            if (!string.IsNullOrWhiteSpace(s))
            {
                // Trailing slashes are stripped, for example "base//" becomes "base".
                CdnBaseUrl = s.TrimEnd('/');
            }
        }

        if (root.TryGetProperty("manifest_url", out var mu))
        {
            var s = mu.GetString();
            if (!string.IsNullOrWhiteSpace(s))
            {
                ManifestUrl = s.Trim();
            }
        }

        // ── Servers array ──
        Servers.Clear();
        // The list is cleared even when "servers" is missing or not an array, which leaves it
        // empty and sends ApplyToServerListScreen down its single-server fallback.
        if (root.TryGetProperty("servers", out var serversProp) && serversProp.ValueKind == System.Text.Json.JsonValueKind.Array)
        {
            foreach (var s in serversProp.EnumerateArray())
                Servers.Add(new ClusterServerEntry
                {
                    Id = s.TryGetProperty("id", out var id) && id.TryGetInt32(out int idVal) ? idVal : 1,
                    Name = (s.TryGetProperty("name", out var n) ? n.GetString() : null) ?? "Obvitia Server",
                    Host = (s.TryGetProperty("host", out var h) ? h.GetString() : null) ?? "127.0.0.1",
                    Port = s.TryGetProperty("port", out var p) && p.TryGetInt32(out int pVal) ? pVal : 14445,
                    Language = s.TryGetProperty("language", out var l) && l.TryGetInt16(out short lVal) ? lVal : (short)0,
                    Status = (s.TryGetProperty("status", out var st) ? st.GetString() : null) ?? "online"
                });
        }

        // ── Bootstrap ──
        BootstrapFiles.Clear();
        if (root.TryGetProperty("bootstrap", out var bootstrapProp) && bootstrapProp.ValueKind == System.Text.Json.JsonValueKind.Array)
        {
            foreach (var b in bootstrapProp.EnumerateArray())
            {
                var s = b.GetString();
                if (!string.IsNullOrWhiteSpace(s))
                    BootstrapFiles.Add(s.TrimStart('/'));
            }
        }

        // ── Legacy flat fallback (single server fields) ──
        if (Servers.Count > 0)
        {
            // The first server seeds the flat fields. ApplyToServerListScreen then replaces them
            // with the server at the current selection index.
            Host = Servers[0].Host;
            Port = Servers[0].Port;
            ServerName = Servers[0].Name;
        }

        // Update ServerListScreen with the parsed list
        ApplyToServerListScreen();
    }

    /// <summary>
    /// Populate <see cref="ServerListScreen"/> arrays from the loaded <see cref="Servers"/>.
    /// Call after <see cref="ApplyClusterJson"/> whenever the server list may have changed.
    /// </summary>
    public static void ApplyToServerListScreen()
    {
        // The arrays are rebuilt from scratch, so their length always equals the number of
        // servers.
        if (Servers.Count > 0)
        {
            var count = Servers.Count;
            ServerListScreen.nameServer = new string[count];
            ServerListScreen.address = new string[count];
            ServerListScreen.port = new short[count];
            ServerListScreen.language = new short[count];
            for (var i = 0; i < count; i++)
            {
                ServerListScreen.nameServer[i] = Servers[i].Name;
                ServerListScreen.address[i] = Servers[i].Host;
                // The port is narrowed to short, so values above 32767 wrap; for example, 40000 is
                // stored as -25536.
                ServerListScreen.port[i] = (short)Servers[i].Port;
                ServerListScreen.language[i] = Servers[i].Language;
            }
            // Preserve selected index if still valid, otherwise reset to 0
            if (ServerListScreen.ipSelect < 0 || ServerListScreen.ipSelect >= count)
                ServerListScreen.ipSelect = 0;
            // This selected entry, not Servers[0], decides the Host, Port and ServerName pushed
            // out below.
            var sel = Servers[ServerListScreen.ipSelect];
            Host = sel.Host;
            Port = sel.Port;
            ServerName = sel.Name;
        }
        else
        {
            // Fallback: single server from legacy fields
            ServerListScreen.nameServer = new string[] { ServerName };
            ServerListScreen.address = new string[] { Host };
            ServerListScreen.port = new short[] { (short)Port };
            ServerListScreen.language = new short[1];
            ServerListScreen.ipSelect = 0;
        }

        // Runs in both branches, so the game connection and the login screen always see the final
        // Host, Port and ServerName.
        GameMidlet.IP = Host;
        GameMidlet.PORT = Port;
        LoginScr.serverName = ServerName;
    }

    /// <summary>
    /// Only Load calls this, for the combined "server" key. A blank value leaves Host and Port
    /// unchanged.
    /// </summary>
    private static void ParseServerAddress(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return;
        raw = raw.Trim();
        int defPort = 14445;
        // Scheme checks ignore case; the scheme only changes the default port, to 80 or 443.
        if (raw.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
        {
            raw = raw.Substring(7);
            defPort = 80;
        }
        else if (raw.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            raw = raw.Substring(8);
            defPort = 443;
        }
        int slash = raw.IndexOf('/');
        if (slash >= 0) raw = raw.Substring(0, slash);
        int colon = raw.LastIndexOf(':');
        // The split uses the last colon, and colon > 0 stops a leading colon from being read as a
        // port. "myhost:15000" gives Host "myhost" and Port 15000. "myhost:abc" fails to parse, so
        // the whole string becomes Host with the default port.
        if (colon > 0 && int.TryParse(raw.Substring(colon + 1), out int p))
        {
            Host = raw.Substring(0, colon);
            Port = p;
        }
        else
        {
            Host = raw;
            Port = defPort;
        }
    }

}
