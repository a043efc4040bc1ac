using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.GameplayModes;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Localization;
using RALDARO.ClientNew.Network.Core;
using ElleVia.Extensions;
using ElleVia.NetCoreServer.Client;
using ElleVia.NetCoreServer.Transport.SSL;

namespace RALDARO.ClientNew.Network;
using Task = System.Threading.Tasks.Task;

/// <summary>
/// Manages the two-phase CDN boot pipeline:
///   Phase 1 (bootstrap) — fetches server_cluster.json + the bootstrap files needed to render
///     the login screen.
///   Phase 2 (assets)    — fetches the full asset manifest and downloads any missing or
///     outdated files in the background.
/// </summary>
public static class CdnBootstrapClient
{
    private static readonly object _diLock = new();
    public static volatile bool IsBootstrapDone;
    public static volatile bool IsAllSynced;
    public static volatile bool HasFailed;

    /// <summary>Monotonically increasing generation stamp. Every Start/Reset bumps it;
    /// in-flight workers compare their captured value and silently discard results when
    /// it no longer matches, preventing stale state from a previous attempt from being applied.</summary>
    private static int _runToken;

    private static string? _registeredHttpsHost;
    private static int _registeredHttpsPort;

    // ── Phase 1 ───────────────────────────────────────────────────────────────

    /// <summary>
    /// Phase 1: fetch server_cluster.json + bootstrap files, then hydrate the UI
    /// (localization, theme, fonts, assets) enough to display the login screen correctly.
    /// </summary>
    public static void Start(string clusterUrl)
    {
        var token = Interlocked.Increment(ref _runToken);
        IsBootstrapDone = false;
        IsAllSynced = false;
        HasFailed = false;

        Task.Run(async () =>
        {
            try
            {
                // Step 1 — cluster config
                var clusterBytes = await FetchBytesAsync(clusterUrl);
                if (token != _runToken) return;
                ServerConfig.ApplyClusterJson(System.Text.Encoding.UTF8.GetString(clusterBytes));
                GD.Print($"[CdnBootstrap] Loaded server_cluster.json -> Servers={ServerConfig.Servers.Count}, ResVersion={ServerConfig.RemoteResVersion}");

                // Fast-path: if resource version matches, skip bootstrap file download entirely
                // and hydrate what's already on disk.
                string rmsVersion = Rms.loadRMSString("CdnResVersion");
                if (int.TryParse(rmsVersion, out int localVersion) && localVersion == ServerConfig.RemoteResVersion)
                {
                    bool fastSynced = await HydrateOnMainThreadAsync(fullSync: true);
                    if (token == _runToken)
                    {
                        IsAllSynced = fastSynced;
                        IsBootstrapDone = fastSynced;
                        HasFailed = !fastSynced;
                    }
                    return;
                }

                // Step 2 — collect the bootstrap files missing from the cache.
                string cacheRoot = ProjectSettings.GlobalizePath("user://resources_cache");
                string baseUrl = ServerConfig.CdnBaseUrl.TrimEnd('/');
                var toDownload = new List<string>();
                foreach (var file in ServerConfig.BootstrapFiles)
                {
                    string dest = Path.Combine(cacheRoot, file.Replace('/', Path.DirectorySeparatorChar));
                    if (!File.Exists(dest)) toDownload.Add(file);
                }

                // Step 3 — download bootstrap files concurrently (semaphore-bounded)
                if (toDownload.Count > 0)
                    await DownloadFilesAsync(baseUrl, cacheRoot, toDownload, token);

                if (token != _runToken) return;

                // Step 4 — hydrate: one bootstrap pass.
                bool bootstrapReady = await HydrateOnMainThreadAsync(fullSync: false);
                if (token == _runToken)
                {
                    IsBootstrapDone = bootstrapReady;
                    HasFailed = !bootstrapReady;
                    // Phase 2 runs in the background once the bootstrap is in.
                    if (bootstrapReady)
                        StartAssetsDownload();
                }
            }
            catch (Exception ex)
            {
                if (token == _runToken)
                {
                    HasFailed = true;
                    GD.PrintErr($"[CdnBootstrap] Bootstrap error: {ex.Message}");
                }
            }
        });
    }

    // ── Phase 2 ───────────────────────────────────────────────────────────────

    /// <summary>
    /// Phase 2: download the full manifest, fetch any files that are missing or whose size
    /// differs from the manifest, then do a full re-hydration.
    /// </summary>
    public static void StartAssetsDownload()
    {
        var token = Interlocked.Increment(ref _runToken);
        HasFailed = false;

        Task.Run(async () =>
        {
            try
            {
                if (string.IsNullOrEmpty(ServerConfig.ManifestUrl)) return;

                var manifestBytes = await FetchBytesAsync(ServerConfig.ManifestUrl);
                if (token != _runToken) return;

                string cacheRoot = ProjectSettings.GlobalizePath("user://resources_cache");
                string baseUrl = ServerConfig.CdnBaseUrl.TrimEnd('/');

                var toDownload = new List<string>();
                using (var doc = JsonDocument.Parse(manifestBytes))
                {
                    if (doc.RootElement.TryGetProperty("files", out var filesEl) &&
                        filesEl.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var item in filesEl.EnumerateArray())
                        {
                            if (!item.TryGetProperty("path", out var pathEl)) continue;
                            string? relPath = pathEl.GetString()?.TrimStart('/');
                            if (string.IsNullOrEmpty(relPath)) continue;

                            long expectedSize = item.TryGetProperty("size", out var sizeEl)
                                && sizeEl.TryGetInt64(out long sz) ? sz : -1;

                            string dest = Path.Combine(cacheRoot, relPath.Replace('/', Path.DirectorySeparatorChar));
                            if (expectedSize <= 0 || !File.Exists(dest) || new FileInfo(dest).Length != expectedSize)
                                toDownload.Add(relPath);
                        }
                    }
                }

                GD.Print($"[CdnBootstrap] Downloading {toDownload.Count} asset/tile files...");
                if (toDownload.Count > 0)
                    await DownloadFilesAsync(baseUrl, cacheRoot, toDownload, token, updateProgress: true);

                if (token != _runToken) return;

                bool fullSynced = await HydrateOnMainThreadAsync(fullSync: true);
                if (token == _runToken)
                {
                    IsAllSynced = fullSynced;
                    HasFailed = !fullSynced;
                }
            }
            catch (OperationCanceledException)
            {
                GD.Print("[CdnBootstrap] Download cancelled.");
            }
            catch (Exception ex)
            {
                if (token == _runToken)
                {
                    HasFailed = true;
                    GD.PrintErr($"[CdnBootstrap] Download error: {ex.Message}");
                }
            }
        });
    }

    /// <summary>Cancels any in-flight Phase 2 background download by bumping the run token.</summary>
    public static void CancelAssetsDownload() { Interlocked.Increment(ref _runToken); }

    /// <summary>Clears all async state (used before retry). Bumps run token so any
    /// worker task still running cannot write back into the new state.</summary>
    public static void ResetState()
    {
        Interlocked.Increment(ref _runToken);
        IsBootstrapDone = false;
        IsAllSynced = false;
        HasFailed = false;
    }

    // ── Shared helpers ────────────────────────────────────────────────────────

    private static async Task DownloadFilesAsync(
        string baseUrl, string cacheRoot, List<string> files, int token, bool updateProgress = false)
    {
        using var semaphore = new SemaphoreSlim(6);
        int completed = 0;
        int total = files.Count;
        var tasks = new List<Task>(total);

        foreach (var rel in files)
        {
            await semaphore.WaitAsync();
            if (token != _runToken)
            {
                semaphore.Release();
                throw new OperationCanceledException();
            }
            tasks.Add(Task.Run(async () =>
            {
                try
                {
                    if (token != _runToken) throw new OperationCanceledException();
                    var data = await FetchBytesAsync(baseUrl + "/" + rel);
                    if (token != _runToken) throw new OperationCanceledException();

                    string dest = Path.Combine(cacheRoot, rel.Replace('/', Path.DirectorySeparatorChar));
                    string? dir = Path.GetDirectoryName(dest);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    File.WriteAllBytes(dest, data);

                    if (updateProgress)
                    {
                        int c = Interlocked.Increment(ref completed);
                        ServerListScreen.percent = total > 0 ? (c * 100 / total) : 100;
                    }
                }
                finally
                {
                    semaphore.Release();
                }
            }));
        }

        await Task.WhenAll(tasks);
    }

    private static async Task<byte[]> FetchBytesAsync(string url)
    {
        var uri = new Uri(url);
        int port = uri.Port > 0 ? uri.Port : 443;

        // Register an HttpsClient for this host:port whenever the target changes.
        lock (_diLock)
        {
            if (_registeredHttpsHost != uri.Host || _registeredHttpsPort != port)
            {
                string host = uri.Host;
                DIExtensions.SetModelT<HttpsClient>(() => new HttpsClient(
                    new SslContext(
                        SslProtocols.Tls12 | SslProtocols.Tls13),
                    host, port));
                _registeredHttpsHost = host;
                _registeredHttpsPort = port;
            }
        }

        var tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        HttpsClient.SendGetRequest<byte>(
            System.Text.Encoding.UTF8.GetBytes(uri.PathAndQuery),
            response =>
            {
                if (response.Status >= 200 && response.Status < 300)
                    tcs.TrySetResult(response.BodySpan.ToArray());
                else
                    tcs.TrySetException(new Exception($"HTTP {response.Status} for {url}"));
            },
            error => tcs.TrySetException(new Exception($"HTTPS error for {url}: {error}")));

        using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(20));
        using var _ = cts.Token.Register(() => tcs.TrySetException(new TimeoutException($"Timeout fetching {url}")));
        return await tcs.Task;
    }

    private static Task<bool> HydrateOnMainThreadAsync(bool fullSync)
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        MainGodot.RunOnMainThread(() =>
        {
            try
            {
                // Bust the Resources cache so all subsequent Resources.Load calls
                // resolve to the freshly downloaded CDN files instead of the default ones.
                Resources.InvalidateCache();

                UITheme.LoadTheme();

                string i18nPath = Path.Combine(ProjectSettings.GlobalizePath("user://resources_cache"), "configs", "i18n", "i18n.json");
                if (System.IO.File.Exists(i18nPath))
                    LocalizationBridge.LoadFromJson(i18nPath);

                mFont.init();
                GraphicsMode.DrawFont = mFont.tahoma_7;

                // Reload all CDN-backed assets so that GameCanvas.loadImage / Resources.Load
                // resolve to the newly downloaded versions instead of the embedded defaults.
                RALDARO.ClientNew.Engine.GameCanvas.ReloadAllAssets();

                // Load the default language only when no text has been loaded yet,
                // so text that is already loaded is not overwritten.
                if (string.IsNullOrEmpty(RALDARO.ClientNew.Localization.mResources.playNew))
                    mResources.loadLanguague();

                if (fullSync)
                {
                    // The version is kept only with every bootstrap file in, so the start after a
                    // sync that lacks one downloads them again instead of taking the fast path.
                    Rms.saveRMSString("CdnResVersion", RALDARO.ClientNew.Engine.GameCanvas.IsBootstrapReady() ? ServerConfig.RemoteResVersion.ToString() : string.Empty);
                    CmdModel.isLoadingData = false;
                    ServerListScreen.bigOk = true;
                    ServerListScreen.loadScreen = true;
                    ServerListScreen.isGetData = false;
                    ServerListScreen.percent = 100;
                }

                bool bootstrapReady = RALDARO.ClientNew.Engine.GameCanvas.IsBootstrapReady();
                if (fullSync && bootstrapReady)
                {
                    ServerConfig.ApplyToServerListScreen();
                    RALDARO.ClientNew.Engine.GameCanvas.connect();
                    if (RALDARO.ClientNew.Engine.GameCanvas.currentScreen is SplashScr)
                        GameCanvas.StartUiFadeIn();
                    if (RALDARO.ClientNew.Engine.GameCanvas.currentScreen != GameCanvas.loginScr)
                        GameCanvas.serverScreen.switchToMe();
                }

                tcs.TrySetResult(bootstrapReady);
            }
            catch (Exception ex)
            {
                GD.PrintErr($"[CdnBootstrap] Hydration error: {ex.Message}");
                tcs.TrySetResult(false);
            }
        });
        return tcs.Task;
    }
}
