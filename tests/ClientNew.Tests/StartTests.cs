/*
 * Checks client startup and resource loading against the shared harness. One test checks the
 * singletons and settings that Ready leaves. Another starts a CDN helper process and a loopback
 * game server. It runs CdnBootstrapClient through a full sync, the connect and a login frame, a
 * repeat with the same version, and a run after a bootstrap file is deleted. The last test writes
 * files into the cache and checks which cached file each Resources.Load path finds.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Network;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

[Collection("Client")]
public class StartTests(ClientHarness client)
{
    [Fact]
    public void ReadyStartsTheClient()
    {
        Assert.Same(client.Node, MainGodot.Instance);
        Assert.Same(GameMidlet.gameCanvas, GameCanvas.instance);
        Assert.Equal(2, mGraphics.zoomLevel);
        // Main.Start read the harness's user://server.json.
        Assert.StartsWith("https://127.0.0.1:", ServerConfig.ClusterUrl);
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [Fact]
    public void CdnSyncAppliesTheClusterSavesTheFilesConnectsAndSkipsAKnownVersion()
    {
        // Folder served by the CDN helper; cluster.json is added once the game server's port is
        // known.
        string dir = Path.Combine(client.UserDir, "cdn-served");
        Directory.CreateDirectory(Path.Combine(dir, "assets", "mainImage"));
        File.WriteAllText(Path.Combine(dir, "assets", "mainImage", "theme.json"), "{}");
        File.WriteAllText(Path.Combine(dir, "assets", "a.txt"), "asset");
        // The size of 5 matches the five bytes of "asset" written above.
        File.WriteAllText(Path.Combine(dir, "manifest.json"), "{\"files\": [{\"path\": \"a.txt\", \"size\": 5}]}");

        string cert = Path.Combine(client.UserDir, "cdn.pem");
        // The helper prints its address on its first output line, read below.
        var cdn = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Cdn.dll"), "0", dir, cert])
        {
            RedirectStandardOutput = true,
        })!;
        // server.json's auto_download_resource governs -74's download, not the CDN phases.
        ServerConfig.AutoDownloadResource = false;
        try
        {
            // "serving <folder> on https://127.0.0.1:<port>/, certificate in <file>"
            string line = cdn.StandardOutput.ReadLine()!;
            string url = line.Split(" on ")[1].Split('/', 4)[2];
            // .NET reads SSL_CERT_FILE from the native environment at its first TLS validation.
            setenv("SSL_CERT_FILE", cert, 1);
            using var game = new LoopbackServer();
            File.WriteAllText(Path.Combine(dir, "cluster.json"), $$"""
                {"res_version": 7, "cdn_base_url": "https://{{url}}/assets", "manifest_url": "https://{{url}}/manifest.json",
                 "servers": [{"host": "127.0.0.1", "port": {{game.Port}}}], "bootstrap": ["mainImage/theme.json"]}
                """);

            CdnBootstrapClient.Start($"https://{url}/cluster.json");
            Assert.True(client.StepUntil(() => CdnBootstrapClient.IsAllSynced || CdnBootstrapClient.HasFailed));
            Assert.True(CdnBootstrapClient.IsAllSynced);
            // The cluster file gives only host and port, so this name does not come from it.
            Assert.Equal(["Obvitia Server"], ServerListScreen.nameServer);
            Assert.Equal(("127.0.0.1", game.Port), (GameMidlet.IP, GameMidlet.PORT));
            string cache = Path.Combine(client.UserDir, "resources_cache");
            Assert.Equal("asset", File.ReadAllText(Path.Combine(cache, "a.txt")));
            Assert.True(File.Exists(Path.Combine(cache, "mainImage", "theme.json")));
            // The version from cluster.json is stored after the full sync; the second Start
            // compares against it.
            Assert.Equal("7", Rms.loadRMSString("CdnResVersion"));
            // After the full sync the client connects to the server the cluster named.
            game.Accept();
            Assert.True(client.StepUntil(() => CmdModel.isConnectOK));
            var login = GameCanvas.loginScr;
            game.Send(ClientHarness.Frame(-74, []));
            // A new loginScr instance that is also the current screen shows the -74 frame was
            // handled.
            Assert.True(client.StepUntil(() => GameCanvas.loginScr != login && GameCanvas.currentScreen == GameCanvas.loginScr));
            var (cmd, payload) = game.ReadFrame();
            Assert.Equal(-74, cmd);
            Assert.Equal([0, 0, 0, 3], payload);

            // Same version: nothing is downloaded again.
            File.Delete(Path.Combine(cache, "a.txt"));
            CdnBootstrapClient.Start($"https://{url}/cluster.json");
            Assert.True(client.StepUntil(() => CdnBootstrapClient.IsAllSynced || CdnBootstrapClient.HasFailed));
            Assert.True(CdnBootstrapClient.IsAllSynced);
            // The file stays missing because version 7 matches the stored one, so no download
            // happens.
            Assert.False(File.Exists(Path.Combine(cache, "a.txt")));

            // A full sync that finds a bootstrap file missing keeps no version: the next start
            // downloads the file again.
            File.Delete(Path.Combine(cache, "mainImage", "theme.json"));
            // The first run ends without IsAllSynced; the second then succeeds and restores the
            // file.
            foreach (var synced in new[] { false, true })
            {
                CdnBootstrapClient.Start($"https://{url}/cluster.json");
                Assert.True(client.StepUntil(() => CdnBootstrapClient.IsAllSynced || CdnBootstrapClient.HasFailed));
                Assert.Equal(synced, CdnBootstrapClient.IsAllSynced);
            }
            Assert.True(File.Exists(Path.Combine(cache, "mainImage", "theme.json")));
        }
        finally
        {
            // The harness is shared across the collection, so the setting is put back and the
            // helper stopped even when an assertion fails.
            ServerConfig.AutoDownloadResource = true;
            cdn.Kill();
            cdn.WaitForExit();
        }
    }

    [Fact]
    public void ResourcesLoadFindsADownloadedFileUnderEachPathVariant()
    {
        string cache = Path.Combine(client.UserDir, "resources_cache");
        foreach (var file in new[] { "tile/5.txt", "res/ui/b.txt", "bg/c.txt", "res/d.txt" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(cache, file))!);
            File.WriteAllText(Path.Combine(cache, file), file);
        }
        // The files are written before the cache is invalidated, so the lookups below see them.
        Resources.InvalidateCache();

        string Text(string path) => (Resources.Load(path, typeof(TextAsset)) as TextAsset)?.text;
        // Each lookup has no extension and maps to a differently named cached path: res/t to tile,
        // res/img to res/ui, a bare name to bg, and res/x2 to res.
        Assert.Equal("tile/5.txt", Text("res/t/5"));
        Assert.Equal("res/ui/b.txt", Text("res/img/b"));
        Assert.Equal("bg/c.txt", Text("c"));
        Assert.Equal("res/d.txt", Text("res/x2/d"));
        Assert.Null(Text("res/none"));
    }
}
