/*
 * Provides a static Resources API for a Godot client that reads assets from the user
 * resources_cache folder. Load expands a requested path into alternative relative paths and tries
 * each with a set of extensions in a lazily built shared file cache. It then tries a zoom-stripped
 * form, then disk. The bytes found become a Texture2D, Font, AudioClip or raw TextAsset, chosen by
 * requested type, extension or PNG signature. ReadResourceBytes wraps Load to return raw bytes,
 * and the config helpers read and write directly under the same user folder, with a packaged
 * fallback for reads.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.IO;
using ElleVia.DSA;

namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    public class TextAsset
    {
        public byte[]? bytes { get; set; }
        /// <summary>
        /// A null bytes array gives an empty string rather than null.
        /// </summary>
        public string text => bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(bytes);
    }

    public static class Resources
    {
        /// <summary>
        /// _fileCache is built on first use and shared by all loads, and _cacheLock keeps its
        /// building and disposal from overlapping.
        /// </summary>
        private static readonly object _cacheLock = new();
        private static FileCache? _fileCache;

        /// <summary>
        /// Double-checked lazy init: the unlocked read returns an existing cache quickly, and the
        /// second check inside the lock keeps two threads that both saw null from building two
        /// caches.
        /// </summary>
        private static FileCache GetFileCache()
        {
            if (_fileCache != null) return _fileCache;

            lock (_cacheLock)
            {
                if (_fileCache != null) return _fileCache;

                var cache = new FileCache(true);

                string r = ProjectSettings.GlobalizePath("user://resources_cache");
                string[] resPaths = new[] { r };

                // Roots are inserted from last to first under the "/" prefix, which matches the
                // "/" + attempt + ext keys that Load looks up.
                for (int i = resPaths.Length - 1; i >= 0; i--)
                {
                    // A missing folder is skipped, so the cache is stored empty and is not rebuilt
                    // until InvalidateCache runs.
                    if (!string.IsNullOrEmpty(resPaths[i]) && Directory.Exists(resPaths[i]))
                    {
                        cache.InsertPath(resPaths[i], "/", "*.*");
                    }
                }

                _fileCache = cache;
                return _fileCache;
            }
        }

        public static void InvalidateCache()
        {
            lock (_cacheLock)
            {
                // Disposing stops the dropped cache's file watcher.
                _fileCache?.Dispose();
                // With the field cleared, the next GetFileCache call rebuilds from the folder's
                // current contents.
                _fileCache = null;
            }
        }

        /// <summary>Unity compatibility overload.</summary>
        public static object Load(string path) => Load(path, typeof(object));

        /// <summary>
        /// Reads a resource as raw bytes from the virtual or physical path.
        /// </summary>
        public static byte[]? ReadResourceBytes(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;

            // Substring(3) removes exactly three characters, so "/x2/img/a.png" becomes
            // "/img/a.png" and is looked up as Main.res + "/img/a.png".
            string cleanPath = path;
            if (cleanPath.StartsWith($"/x{mGraphics.zoomLevel}") || cleanPath.StartsWith("/x1") ||
                cleanPath.StartsWith("/x2") || cleanPath.StartsWith("/x3") || cleanPath.StartsWith("/x4"))
            {
                cleanPath = cleanPath.Substring(3);
            }

            string virtualPath = Main.res + (cleanPath.StartsWith("/") ? cleanPath : "/" + cleanPath);
            // Load returns a TextAsset only when the bytes were not turned into a texture, font or
            // audio clip, so for those files this check fails and the attempt below runs.
            if (Load(virtualPath, typeof(TextAsset)) is TextAsset ta && ta.bytes != null)
                return ta.bytes;

            // The second try uses the path as given, joined to Main.res without adding a slash,
            // and its bytes may be null.
            string simpleVirtualPath = Main.res + path;
            if (Load(simpleVirtualPath, typeof(TextAsset)) is TextAsset ta2)
                return ta2.bytes;

            return null;
        }

        /// <summary>
        /// The name is ignored, and a fresh default instance is returned.
        /// </summary>
        public static T GetBuiltinResource<T>(string name) where T : new()
        {
            return new T();
        }

        /// <summary>Resolves the native font size from game path keywords + zoomLevel.</summary>
        private static int ResolveFontNativeSize(string path)
        {
            // A zoom of zero or below counts as 2, and only 4 and 3 have their own sizes. A path
            // containing "Staccato" gives 35 at zoom 3 and 22 at zoom 1, matched
            // case-insensitively.
            int z = mGraphics.zoomLevel > 0 ? mGraphics.zoomLevel : 2;
            string p = path.ToLowerInvariant();
            if (p.Contains("barmeneb")) return z switch { 4 => 39, 3 => 28, _ => 19 };
            if (p.Contains("staccato")) return z switch { 4 => 45, 3 => 35, _ => 22 };
            return z switch { 4 => 34, 3 => 24, _ => 16 };
        }

        /// <summary>Loads a resource from the virtual file system or physical file.</summary>
        public static object? Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;

            // Leading slashes are dropped so every attempt is relative; cache keys add one slash
            // back and the disk probe joins each attempt to a root.
            string cleanPath = path.TrimStart('/');
            string userCachePath = Godot.ProjectSettings.GlobalizePath("user://resources_cache");
            string[] inRoots = new[] { userCachePath };
            // The empty extension comes first, so a path that already carries its extension
            // matches as-is before any suffix is tried.
            string[] exts = new[] { "", ".png", ".txt", ".json", ".ogg", ".wav", ".mp3", ".ttf" };

            // Attempts run in insertion order and the first hit wins. For example, "/res/t/grass"
            // yields "res/t/grass", "t/grass" and then "tile/grass", while a bare "logo" yields
            // "logo" and "bg/logo".
            var attempts = new List<string> { cleanPath };
            if (cleanPath.StartsWith("res/", StringComparison.OrdinalIgnoreCase))
                attempts.Add(cleanPath.Substring(4));
            
            // The t/ and tile/ folders act as aliases in both directions; only the first matching
            // prefix adds an alias.
            if (cleanPath.StartsWith("res/t/", StringComparison.OrdinalIgnoreCase))
                attempts.Add("tile/" + cleanPath.Substring(6));
            else if (cleanPath.StartsWith("t/", StringComparison.OrdinalIgnoreCase))
                attempts.Add("tile/" + cleanPath.Substring(2));
            else if (cleanPath.StartsWith("res/tile/", StringComparison.OrdinalIgnoreCase))
                attempts.Add("t/" + cleanPath.Substring(9));
            else if (cleanPath.StartsWith("tile/", StringComparison.OrdinalIgnoreCase))
                attempts.Add("t/" + cleanPath.Substring(5));

            if (cleanPath.StartsWith("res/bg/", StringComparison.OrdinalIgnoreCase))
                attempts.Add("bg/" + cleanPath.Substring(7));

            // Replace rewrites every img/ occurrence, not just the first.
            if (cleanPath.Contains("img/")) attempts.Add(cleanPath.Replace("img/", "ui/"));

            if (!cleanPath.Contains('/'))
                attempts.Add("bg/" + cleanPath);

            byte[]? bytes = null;
            string? loadedPath = null;

            var fileCache = GetFileCache();
            // Because of the loop nesting, path order outranks extension order: every extension of
            // one attempt is tried before the next attempt.
            foreach (var attempt in attempts)
            {
                foreach (var ext in exts)
                {
                    string vPath = "/" + attempt + ext;
                    // A miss gives an empty array, not null, so bytes is set only on a hit.
                    if (fileCache.TryGetValue(vPath.AsSpan(), out var hit))
                    {
                        bytes = hit;
                        loadedPath = vPath;
                        break;
                    }
                }
                if (bytes != null) break;
            }

            // On a cache miss, a zoom-prefixed path gets one more cache-only try without its
            // res/xN/ segment. For example, "res/x3/ui/btn.png" is looked up as "/res/ui/btn.png"
            // with each extension; this form is never probed on disk.
            if (bytes == null)
            {
                string? xzoomPath = null;
                if (cleanPath.StartsWith("res/x1/", StringComparison.OrdinalIgnoreCase))
                    xzoomPath = "res/" + cleanPath.Substring("res/x1/".Length);
                else if (cleanPath.StartsWith("res/x2/", StringComparison.OrdinalIgnoreCase))
                    xzoomPath = "res/" + cleanPath.Substring("res/x2/".Length);
                else if (cleanPath.StartsWith("res/x3/", StringComparison.OrdinalIgnoreCase))
                    xzoomPath = "res/" + cleanPath.Substring("res/x3/".Length);
                else if (cleanPath.StartsWith("res/x4/", StringComparison.OrdinalIgnoreCase))
                    xzoomPath = "res/" + cleanPath.Substring("res/x4/".Length);

                if (xzoomPath != null)
                {
                    foreach (var ext in exts)
                    {
                        string xzoomVPath = "/" + xzoomPath + ext;
                        if (fileCache.TryGetValue(xzoomVPath.AsSpan(), out var hit))
                        {
                            bytes = hit;
                            loadedPath = xzoomVPath;
                            break;
                        }
                    }
                }
            }

            string? resolvedDisk = null;

            // The disk probe repeats the attempt-by-extension order under each existing root and
            // keeps only the path; the file is read inside the try below.
            if (bytes == null)
            {
                foreach (var root in inRoots)
                {
                    if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) continue;
                    foreach (var attempt in attempts)
                    {
                        foreach (var ext in exts)
                        {
                            string p = root + "/" + attempt + ext;
                            if (File.Exists(p))
                            {
                                resolvedDisk = p;
                                break;
                            }
                        }
                        if (resolvedDisk != null) break;
                    }
                    if (resolvedDisk != null) break;
                }
            }

            if (bytes == null && resolvedDisk == null)
                return null;

            // Any exception the inner handlers don't catch, such as a failed file read, is logged
            // and turned into null.
            try
            {
                if (bytes == null)
                    bytes = File.ReadAllBytes(resolvedDisk!);

                // Type checks use the key or disk path that actually matched, so a request without
                // an extension that resolved to "x.png" still decodes as an image.
                string effectivePath = loadedPath ?? resolvedDisk!;
                // Only the first four signature bytes are compared, although eight must be
                // present.
                bool isPngMagic = bytes!.Length >= 8 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47;
                if ((type == typeof(Texture2D) || effectivePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) || isPngMagic)
                {
                    var tex = new Texture2D(0, 0);
                    // When image decoding fails, control falls through to the font, audio and
                    // raw-bytes branches instead of returning.
                    if (tex.LoadImage(bytes))
                        return tex;
                }
                
                if (type == typeof(Font) || effectivePath.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var fontFile = new Godot.FontFile();
                        fontFile.Data = bytes;
                        // The font size comes from the requested path, not the resolved one, so
                        // the size keywords must appear in what the caller passed.
                        return new Font { godotFont = fontFile, defaultFontSize = ResolveFontNativeSize(path) };
                    }
                    catch (System.Exception ex)
                    {
                        Godot.GD.PrintErr($"[Font Load Error] {path}: {ex.Message}");
                        // A failed font load still returns a Font, backed by the theme's fallback
                        // font and without a size set.
                        return new Font { godotFont = Godot.ThemeDB.FallbackFont };
                    }
                }

                // Asking for AudioClip enters this branch even for a non-audio file; its extension
                // then matches no decoder and the stream stays null.
                if (type == typeof(AudioClip) || 
                    effectivePath.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase) || 
                    effectivePath.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) ||
                    effectivePath.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        string ext = Path.GetExtension(effectivePath);
                        string godotResPath;

                        if (!string.IsNullOrEmpty(resolvedDisk))
                        {
                            string resAbsolute = Godot.ProjectSettings.GlobalizePath("res://");
                            // Separators are unified to forward slashes and the root's trailing
                            // slash is removed, so the prefix test and the Substring after it line
                            // up.
                            resAbsolute = resAbsolute.Replace('\\', '/').TrimEnd('/');
                            string diskNormalized = resolvedDisk.Replace('\\', '/');

                            if (diskNormalized.StartsWith(resAbsolute, StringComparison.OrdinalIgnoreCase))
                            {
                                string relative = diskNormalized.Substring(resAbsolute.Length).TrimStart('/');
                                godotResPath = "res://" + relative;
                            }
                            else
                            {
                                godotResPath = "res://Resources/" + cleanPath + ext;
                            }
                        } 
                        else
                        {
                            string trimmedPath = effectivePath.TrimStart('/');
                            godotResPath = trimmedPath.EndsWith(ext, StringComparison.OrdinalIgnoreCase)
                                ? "res://Resources/" + trimmedPath
                                : "res://Resources/" + cleanPath + ext;
                        }

                        AudioStream? audioStream = null;

                        if (Godot.ResourceLoader.Exists(godotResPath, ""))
                        {
                            audioStream = Godot.GD.Load<Godot.AudioStream>(godotResPath);
                        }
                        
                        // With no such resource, the bytes are decoded by extension, compared
                        // case-insensitively, and WAV goes through the parser below.
                        if (audioStream == null)
                        {
                            string lowerExt = ext.ToLowerInvariant();
                            if (lowerExt == ".wav")
                            {
                                audioStream = LoadWavFromBuffer(bytes);
                            }
                            else if (lowerExt == ".mp3")
                            {
                                audioStream = new Godot.AudioStreamMP3 { Data = bytes };
                            }
                            else if (lowerExt == ".ogg")
                            {
                                audioStream = Godot.AudioStreamOggVorbis.LoadFromBuffer(bytes);
                            }
                        }

                        return new AudioClip { name = Path.GetFileName(effectivePath), stream = audioStream };
                    }
                    catch (System.Exception ex)
                    {
                        // A failure still returns a clip that has its file name but no stream.
                        Godot.GD.PrintErr($"[Audio Load Error] {path}: {ex.Message}");
                        return new AudioClip { name = Path.GetFileName(effectivePath) };
                    }
                }
                
                // Anything not decoded above, including images whose decoding failed, is returned
                // as raw bytes.
                return new TextAsset { bytes = bytes };
            }
            catch (System.Exception ex)
            {
                Godot.GD.PrintErr($"[Resources.Load Error] {path}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Turns a RIFF/WAVE buffer into a Godot WAV stream. It returns null unless the buffer is
        /// at least 44 bytes, carries the RIFF and WAVE tags, and has a non-empty data chunk.
        /// </summary>
        private static AudioStreamWav? LoadWavFromBuffer(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 44) return null;
            if (bytes[0] != 'R' || bytes[1] != 'I' || bytes[2] != 'F' || bytes[3] != 'F') return null;
            if (bytes[8] != 'W' || bytes[9] != 'A' || bytes[10] != 'V' || bytes[11] != 'E') return null;

            // Chunks begin after the 12-byte RIFF header; if no fmt chunk comes before data, the
            // defaults of mono, 44100 Hz and 16-bit are kept.
            int offset = 12;
            int channels = 1, sampleRate = 44100, bitsPerSample = 16;
            byte[]? pcmData = null;

            while (offset + 8 <= bytes.Length)
            {
                // Each chunk is an 8-byte header, a 4-character ASCII id followed by a 4-byte
                // size, and then that many bytes.
                string chunkId = System.Text.Encoding.ASCII.GetString(bytes, offset, 4);
                int chunkSize = System.BitConverter.ToInt32(bytes, offset + 4);
                offset += 8;

                if (chunkId == "fmt ")
                {
                    if (chunkSize >= 16 && offset + 16 <= bytes.Length)
                    {
                        // Inside fmt, channels sit at +2, the sample rate at +4 and bits per
                        // sample at +14; the format code at +0 is not checked.
                        channels = System.BitConverter.ToInt16(bytes, offset + 2);
                        sampleRate = System.BitConverter.ToInt32(bytes, offset + 4);
                        bitsPerSample = System.BitConverter.ToInt16(bytes, offset + 14);
                    }
                    offset += chunkSize;
                }
                else if (chunkId == "data")
                {
                    // The length is clamped to the bytes actually present, so a truncated file
                    // yields the samples it has, and parsing stops at the first data chunk.
                    int dataLen = System.Math.Min(chunkSize, bytes.Length - offset);
                    if (dataLen > 0)
                    {
                        pcmData = new byte[dataLen];
                        System.Buffer.BlockCopy(bytes, offset, pcmData, 0, dataLen);
                    }
                    break;
                }
                else
                {
                    offset += chunkSize;
                }

                // RIFF pads odd-sized chunks to an even length, so one extra byte is skipped.
                if ((chunkSize & 1) != 0) offset += 1;
            }

            if (pcmData == null) return null;

            // 8-bit samples are unsigned and centred on 128. Each is recentred and scaled to
            // signed 16-bit little-endian: 0 becomes -32768 (bytes 0x00, 0x80) and 200 becomes
            // 18432.
            if (bitsPerSample == 8)
            {
                byte[] converted = new byte[pcmData.Length * 2];
                for (int i = 0; i < pcmData.Length; i++)
                {
                    short val = (short)((pcmData[i] - 128) * 256);
                    converted[i * 2] = (byte)(val & 0xFF);
                    converted[i * 2 + 1] = (byte)((val >> 8) & 0xFF);
                }
                pcmData = converted;
                bitsPerSample = 16;
            }

            var stream = new Godot.AudioStreamWav
            {
                Format = bitsPerSample == 16 ? AudioStreamWav.FormatEnum.Format16Bits : AudioStreamWav.FormatEnum.Format8Bits,
                MixRate = sampleRate,
                Stereo = channels == 2,
                Data = pcmData
            };

            // LoopEnd counts frames, not bytes: 16-bit stereo uses 4-byte frames, so 4000 data
            // bytes give 1000.
            int frameSize = (bitsPerSample == 16 ? 2 : 1) * (channels == 2 ? 2 : 1);
            stream.LoopBegin = 0;
            stream.LoopEnd = frameSize > 0 ? pcmData.Length / frameSize : pcmData.Length;

            return stream;
        }

        /// <summary>Raw text from <c>user://resources_cache</c> or packaged <c>Resources/</c> (best-effort; Godot FileAccess).</summary>
        public static string? ReadConfigText(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath)) return null;
            string rel = relativePath.TrimStart('/').Replace('\\', '/');
            string diskPath = $"user://resources_cache/{rel}";
            if (Godot.FileAccess.FileExists(diskPath))
            {
                using var userFa = Godot.FileAccess.Open(diskPath, Godot.FileAccess.ModeFlags.Read);
                if (userFa != null)
                    return userFa.GetAsText();
            }

            string resPath = $"res://Resources/{rel}";
            if (Godot.FileAccess.FileExists(resPath))
            {
                using var resFa = Godot.FileAccess.Open(resPath, Godot.FileAccess.ModeFlags.Read);
                if (resFa != null)
                    return resFa.GetAsText();
            }

            return null;
        }

        /// <summary>Persists bytes to the user resource cache.</summary>
        public static void WriteConfigBytes(string relativePath, byte[]? bytes)
        {
            if (string.IsNullOrWhiteSpace(relativePath) || bytes == null) return;
            string rel = relativePath.TrimStart('/').Replace('\\', '/');
            string godot = $"user://resources_cache/{rel}";
            // Parent folders are created first on the globalized path, because Godot's FileAccess
            // does not create missing folders; a failed open simply returns.
            string? dir = System.IO.Path.GetDirectoryName(Godot.ProjectSettings.GlobalizePath(godot));
            if (!string.IsNullOrEmpty(dir))
                Godot.DirAccess.MakeDirRecursiveAbsolute(dir);
            // This does not touch _fileCache, and calling InvalidateCache after writing makes the
            // next lookup rebuild the cache from the folder.
            using var fa = Godot.FileAccess.Open(godot, Godot.FileAccess.ModeFlags.Write);
            if (fa == null) return;
            fa.StoreBuffer(bytes);
        }

        public static void WriteConfigText(string relativePath, string? content)
        {
            if (string.IsNullOrWhiteSpace(relativePath) || content == null) return;
            // Text is stored as UTF-8, the same encoding TextAsset.text decodes with.
            WriteConfigBytes(relativePath, System.Text.Encoding.UTF8.GetBytes(content));
        }

        public static void UnloadUnusedAssets()
        {
        }
    }
}
