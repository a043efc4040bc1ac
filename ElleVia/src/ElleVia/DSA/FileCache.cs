using System.Collections;
using ElleVia.Memory;
using ElleVia.Utf8;
using System.Diagnostics.CodeAnalysis;
using ElleVia.Pool;
using ElleVia.Model;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.DSA;

/// <summary>
/// File content cache with lookups by <see cref="char"/> or <see cref="byte"/> span keys.
/// Supports lazy and strict content loading.
/// <para>
/// <b>Strategy</b>. Directories inserted with <see cref="InsertPath"/> are scanned and monitored 
/// by a <see cref="FileSystemWatcher"/>. Created, changed, deleted and renamed files are passed 
/// to an <see cref="InsertHandler"/> callback, which inserts them into the cache dynamically. 
/// This makes it suitable for scenarios requiring cache updates based on live file system modifications.
/// </para>
/// Storage is provided by <see cref="Utf8Map{T}"/>. In <b>lazy</b> mode, content is loaded 
/// on first access of a key. In <b>strict mode</b>, content is loaded when the path is inserted. 
/// Each entry has its own timeout, after which <see cref="Sweep"/> evicts it.
/// </summary>
/// <seealso cref="Utf8Map{T}"/>
public class FileCache : IDisposable
{
    private bool _isLazy;
    private string _watchBasePath;
    private bool _disposed;
    private readonly object _dictionaryLock = new();
    private readonly Utf8Map<CacheEntry> _dictionary = new(false);
    private Utf8Map<HashSet<string>> _fileToKeysMap = new(false);
    private Utf8Map<WatchEntry> _pathToWatcher = new(false);

    /// <summary>
    /// Initializes a new instance of the <see cref="FileCache"/> class.
    /// <para>
    /// Default <c>base-directory</c> is <see cref="AppDomain.CurrentDomain.BaseDirectory"/>.
    /// If running in a Visual Studio/Debug environment (binary folder), it automatically 
    /// traverses upwards to find the project source root for relative path resolution.
    /// </para>
    /// </summary>
    /// <param name="lazy">Specifies whether the file content is loaded in a strict and immediate manner or if it's resolved lazily upon 1st access of the value.</param>
    public FileCache(bool lazy = true)
    {
        IsLazy = lazy;
        string currentDir = AppDomain.CurrentDomain.BaseDirectory;
        string? projectRoot = null;

        // Check if running from a debug/release bin folder
        if (currentDir.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase) ||
            currentDir.Contains($"{Path.AltDirectorySeparatorChar}bin{Path.AltDirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase) ||
            currentDir.EndsWith($"{Path.DirectorySeparatorChar}bin", StringComparison.OrdinalIgnoreCase) ||
            currentDir.EndsWith($"{Path.AltDirectorySeparatorChar}bin", StringComparison.OrdinalIgnoreCase))
        {
            // For example, a base directory of ".../App/bin/Debug/net9.0/" yields ".../App" when
            // that folder holds a .csproj file.
            try 
            {
                // Go three levels up assuming standard Visual Studio output folders (e.g. bin/Debug/net9.0)
                string potentialRoot = Path.GetFullPath(Path.Combine(currentDir, "../../.."));
                // Verify it's a valid project root by looking for a project file
                if (Directory.Exists(potentialRoot) && Directory.EnumerateFiles(potentialRoot, "*.csproj").Any())
                {
                    projectRoot = potentialRoot;
                }
            }
            catch { /* Fallback to base folder on traversal failure */ }
        }

        // When no project root is found, relative paths resolve against the application base
        // folder.
        BaseDirectory = projectRoot ?? currentDir;
    }

    /// <summary>
    /// Gets a <see cref="bool"/> value indicating whether the file contents are loaded in a lazy manner (on-demand).
    /// </summary>
    public bool IsLazy
    {
        get => _isLazy;
        private set => _isLazy = value;
    }

    /// <summary>
    /// Gets the base directory used to resolve relative file paths.
    /// </summary>
    public string BaseDirectory
    {
        get => _watchBasePath;
        private set => _watchBasePath = value;
    }

    /// <summary>
    /// Gets <see cref="bool"/> value indicating whether the <see cref="FileCache"/> is empty.
    /// </summary>
    public bool IsEmpty
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _dictionary.Count == 0;
    }

    /// <summary>
    /// Gets a <see cref="int"/> value representing the number of <see cref="FileCache"/> entries.
    /// </summary>
    public int Size
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _dictionary.Count;
    }

    /// <summary>
    /// Adds a key to a precached <see cref="byte"/> array content file. If the key already exists, 
    /// its value is updated or replaced.
    /// </summary>
    /// <param name="key">The key identifying the cached item.</param>
    /// <param name="value">The value associated with the specified key.</param>
    /// <param name="timeout">The TTL (Time-To-Live) after the item expires.</param>
    /// <returns><see langword="true"/> if the item is added or updated successfully.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Add<T>(ReadOnlySpan<T> key, byte[] value, TimeSpan timeout = default)
        where T : unmanaged
    {
        // The stored hash lets AddFile skip reloading identical file content.
        int hash = Buffer.ComputeHash<byte>(value, false);

        string? watchPath = null;
        string? watchPrefix = null;
        InsertHandler? handler = null;
        string? originalKey = null;

        // The new entry keeps the old one's file link (source path, watch path, handler, raw key).
        // That lets a replaced value still be reloaded lazily and removed with its watched
        // directory. Timeout and content come only from this call.
        if (_dictionary.TryGetValue(key, out var existing))
        {
            watchPath = existing.SourcePath;
            watchPrefix = existing.KeyText;
            handler = existing.Handler;
            originalKey = existing.RawKey;
        }

        var item = new CacheEntry(value, timeout, hash, watchPath, watchPrefix, handler);
        item.RawKey = originalKey;

        return _dictionary.AddOrUpdate(key, item);
    }

    /// <summary>
    /// Attempts to find the value associated with the specified key.
    /// </summary>
    /// <param name="key">The key of the value to locate.</param>
    /// <returns>A tuple indicating success and the found value.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public (bool found, byte[] value) Find<T>(ReadOnlySpan<T> key)
        where T : unmanaged
    {
        if (TryGetValue(key, out var value)) return (true, value);
        return (false, Array.Empty<byte>());
    }

    /// <summary>
    /// Attempts to retrieve the value associated with the specified key.
    /// </summary>
    /// <param name="key">The key whose associated value is to be retrieved.</param>
    /// <param name="value">When this method returns, contains the value associated with the specified key if the key is found; otherwise, an empty array.</param>
    /// <returns>A <b>boolean</b> indicating whether the key was found in the cache and the associated value was successfully retrieved.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryGetValue<T>(ReadOnlySpan<T> key, out byte[] value)
        where T : unmanaged
    {
        if (_dictionary.TryGetValue(key, out var entry))
        {
            // Any lookup refreshes the access time, including one that then has to load lazily, so
            // Sweep measures idle time from the last read.
            Volatile.Write(ref entry.lastAccessTicks, Environment.TickCount64);
            if (entry.Content is not null)
            {
                value = entry.Content!;
                return true;
            }
            else if (entry.SourcePath is not null)
            {
                return TryGetValueSync(key, entry, out value);
            }
        }

        value = Array.Empty<byte>();
        return false;
    }

    /// <summary>
    /// Attempts to retrieve the content hash of a cached entry, without triggering lazy loads.
    /// </summary>
    /// <typeparam name="T">The unmanaged memory type of the key.</typeparam>
    /// <param name="key">The lookup key span.</param>
    /// <param name="hash">When this method returns, contains the content hash if the key exists.</param>
    /// <returns>True if the key exists; otherwise, false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryGetContentHash<T>(ReadOnlySpan<T> key, out int hash)
        where T : unmanaged
    {
        if (_dictionary.TryGetValue(key, out var entry))
        {
            hash = entry.ContentHash;
            return true;
        }

        hash = 0;
        return false;
    }

    /// <summary>
    /// Determines whether a <see cref="FileCache"/> key exists.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Contains<T>(ReadOnlySpan<T> key) where T : unmanaged
    {
        return _dictionary.TryGetValue(key, out _);
    }

    /// <summary>
    /// Removes a value from the <see cref="FileCache"/>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Remove<T>(ReadOnlySpan<T> key) where T : unmanaged
    {
        return _dictionary.TryRemove(key, out _);
    }

    /// <summary>
    /// Inserts a static path into the file cache for monitoring. Monitors path and ensures 
    /// actively tracking live filesystem modification events using a <see cref="FileSystemWatcher"/>. 
    /// Supported operations: Create, Edit, Delete, and Rename with error recovery.
    /// </summary>
    /// <param name="path">The absolute or relative root directory to scan and monitor.</param>
    /// <param name="prefix">The <b>base-directory</b> path representation for cache keys (default: "/").</param>
    /// <param name="filter">The glob pattern to filter target files (default: "*.*").</param>
    /// <param name="timeout">The TTL applied to the cached files.</param>
    /// <param name="handler">An optional custom handler to intercept added files.</param>
    /// <returns>True if the path was successfully configured for scanning; otherwise false on access error.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool InsertPath(string path, string prefix = "/", string filter = "*.*", TimeSpan timeout = default, InsertHandler? handler = null)
    {
        // The default handler stores the bytes under the key unchanged. A custom handler must
        // store under the same key for file metadata to be attached.
        handler ??= static (cache, key, value, fileTimeout) => cache.Add(key.AsSpan(), value, fileTimeout);
        string resolved = ResolveDirectory(path);
        if (!Directory.Exists(resolved))
        {
            // Fallback for absolute path outside of BaseDirectory
            if (Directory.Exists(path)) resolved = Path.GetFullPath(path);
            else return false;
        }

        string rawDir = Normalize(resolved);
        string basePrefix = Normalize(prefix);

        // Inserting the same directory again first stops its old watcher and drops its keys, so
        // one directory never has two watchers.
        RemovePathInternal(rawDir);

        // The WatchEntry constructor starts raising events at once, before the scan. A file that
        // changes during the scan is then picked up by an event too.
        _pathToWatcher.AddOrUpdate<char>(rawDir, new WatchEntry(this, basePrefix, rawDir, filter, handler, timeout));
        _fileToKeysMap.AddOrUpdate<char>(rawDir, new HashSet<string>());

        // On false the watcher and the entries added so far stay registered.
        if (!ScanDirectoryRecursive(rawDir, rawDir, basePrefix, filter, timeout, handler))
            return false;

        return true;
    }

    /// <summary>
    /// Determines whether a directory is monitored by the <see cref="ElleVia.DSA.FileCache.InsertPath"/>.
    /// </summary>
    /// <param name="path">The absolute or relative path to check.</param>
    /// <returns>True if it is monitored, otherwise false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool FindPath(string path)
    {
        if (string.IsNullOrEmpty(path))
            return false;
        // Stored directory keys never end in a separator, so a path ending in one is rejected
        // before lookup.
        if (path.EndsWith('/') || path.EndsWith('\\'))
            return false;

        try
        {
            // Tries the resolved absolute form first, then the caller's text as given.
            string resolved = Normalize(ResolveDirectory(path));
            if (_pathToWatcher.TryGetValue<char>(resolved, out _))
                return true;

            return _pathToWatcher.TryGetValue<char>(Normalize(path), out _);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Removes a monitored path.
    /// </summary>
    /// <param name="path">The absolute or relative path to target.</param>
    /// <returns><b>True</b> if the path was found and removed.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool RemovePath(string path)
    {
        if (string.IsNullOrEmpty(path))
            return false;
        try
        {
            // Tries the resolved absolute form first, then the caller's text as given.
            string resolved = Normalize(ResolveDirectory(path));
            if (RemovePathInternal(resolved))
                return true;

            return RemovePathInternal(Normalize(path));
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Clears all cached items and terminates watchers from the <see cref="FileCache"/>.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Clear()
    {
        // Watchers are stopped before the maps are cleared, so their events do not add entries
        // back into a cleared cache.
        foreach (var kvp in _pathToWatcher)
        {
            kvp.Value.StopWatching();
        }
        _dictionary.Clear();
        _fileToKeysMap.Clear();
        _pathToWatcher.Clear();
    }

    /// <summary>
    /// Removes all expired files from the cache based on their individual timeout values.
    /// </summary>
    /// <returns>The number of items removed or expired.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int Sweep()
    {
        long now = Environment.TickCount64;
        int removedCount = 0;

        lock (_dictionaryLock)
        {
            foreach (var kvp in _dictionary)
            {
                var item = kvp.Value;
                // Zero or negative timeout means the entry never expires. This includes the
                // default timeout of every insert method.
                if (item.Timeout <= TimeSpan.Zero) continue;

                long itemTimeoutMs = (long)item.Timeout.TotalMilliseconds;
                long lastAccess = Volatile.Read(in item.lastAccessTicks);

                // TickCount64 is monotonic milliseconds. For example, a 30 s timeout is 30000 ms;
                // with last access at 1000 and now at 31000, 31000 - 1000 >= 30000, so the entry
                // expires.
                if (now - lastAccess >= itemTimeoutMs)
                {
                    // A lazy entry with a source path loses only its bytes and still counts as
                    // removed. The next read loads it again from disk.
                    if (IsLazy && item.SourcePath is not null)
                    {
                        // Only evict cached byte content, preserving key, metadata, and SourcePath so FileCache can reload it lazily!
                        if (item.Content is not null)
                        {
                            item.Content = null;
                            removedCount++;
                        }
                    }
                    else
                    {
                        // Completely remove if it's eager or static (no file path)
                        if (_dictionary.TryRemove<byte>(kvp.Key.AsSpan(), out _))
                        {
                            removedCount++;
                        }
                    }
                }
            }
        }

        return removedCount;
    }

    /// <summary>
    /// Writes content to a file in the cache. Overwrites existing files and persists changes to disk.
    /// </summary>
    /// <param name="key">The unique <see cref="string"/> key for the file to write.</param>
    /// <param name="content">The byte content to write.</param>
    /// <returns>True if the write succeeded; otherwise false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool WriteFile(string key, ReadOnlySpan<byte> content)
    {
        if (string.IsNullOrEmpty(key))
            return false;

        string? targetPath = null;

        // 1. First, check if the key is already cached with a known SourcePath
        if (_dictionary.TryGetValue<char>(key, out var item) && !string.IsNullOrEmpty(item.SourcePath))
        {
            targetPath = item.SourcePath;
        }
        else
        {
            // 2. If not in cache, try to infer path from any registered watcher prefix
            string normalizedKey = key.Replace('\\', '/');
            foreach (var kvp in _pathToWatcher)
            {
                var watcher = kvp.Value;
                string prefix = watcher.Prefix;

                if (normalizedKey.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    // For example, prefix "/static" and directory "C:/site/www" turn key
                    // "/static/css/a.css" into "C:/site/www/css/a.css".
                    string relative = normalizedKey.Substring(prefix.Length).TrimStart('/');
                    targetPath = Path.Combine(watcher.Directory, relative);
                    break;
                }
            }

            // 3. Default to BaseDirectory if no match was found
            if (targetPath is null)
            {
                targetPath = Path.Combine(BaseDirectory, normalizedKey.TrimStart('/'));
            }
        }

        try
        {
            // The cache itself is not updated here. For a file in a watched folder, the watcher's
            // Changed event reloads it.
            using var file = ObjectPool.Rent<FileModel>();
            file.Write(content);
            file.Save(targetPath);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Resolves a given path relative to the project or application root directory (<see cref="BaseDirectory"/>).
    /// Accepts Absolute fully-qualified paths or slashes.
    /// </summary>
    /// <param name="path">The absolute or relative path to resolve.</param>
    /// <returns>The fully qualified resolved path string.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string ResolveDirectory(string path)
    {
        if (string.IsNullOrEmpty(path))
            return BaseDirectory;

        try
        {
            if (Path.IsPathFullyQualified(path) && !((path[0] == '/' || path[0] == '\\') && Directory.Exists(Path.Combine(BaseDirectory, path.TrimStart('/', '\\')))))
                return Path.GetFullPath(path);

            // Leading slashes are trimmed, so "/wwwroot" resolves under BaseDirectory and not at
            // the filesystem root.
            string relative = path.TrimStart('/', '\\');
            return Path.GetFullPath(Path.Combine(BaseDirectory, relative));
        }
        catch
        {
            // When resolution fails, the input comes back unchanged.
            return path;
        }
    }

    public IEnumerable<string> Keys => GetAllKeys();

    /// <summary>
    /// Enumerates the keys of all entries currently held in the cache.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IEnumerable<string> GetAllKeys()
    {
        foreach (var kvp in _dictionary)
        {
            // Entries created by Add without an earlier file entry have no RawKey. For those the
            // map key's text is used.
            yield return kvp.Value.RawKey ?? kvp.Key.ToString()!;
        }
    }

    /// <summary>
    /// Enumerates the full absolute paths of all root directories tracked 
    /// by active <see cref="FileSystemWatcher"/> components.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IEnumerable<string> GetAllMonitoredPaths()
    {
        foreach (var kvp in _pathToWatcher)
        {
            yield return kvp.Value.Directory;
        }
    }

    /// <summary>
    /// Enumerates tuples containing:
    /// (RawAbsolutePath, CacheVirtualPrefix) for each registered monitoring directory.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IEnumerable<(string dir, string prefix)> GetMonitoredDirectories()
    {
        foreach (var kvp in _pathToWatcher)
        {
            yield return (kvp.Value.Directory, kvp.Value.Prefix);
        }
    }

    /// <summary>
    /// Freezes the lookup storage for query speed and stops all path monitoring. Has no effect in lazy mode.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Freeze()
    {
        // After freezing, the path maps are empty. FindPath and RemovePath then find nothing, and
        // WriteFile falls back to SourcePath or BaseDirectory.
        if (IsLazy) return;

        foreach (var watcher in _pathToWatcher.Values)
        {
            watcher.StopWatching();
        }
        _dictionary.Freeze();
        _fileToKeysMap = new(false);
        _pathToWatcher = new(false);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string Normalize(string path)
    {
        // For example, "C:\site\" becomes "C:/site". "/" trims to "" and is returned as "/", while
        // an empty input stays empty.
        string normalized = path.Replace('\\', '/').TrimEnd('/');
        return normalized.Length == 0 && path.Length > 0 ? "/" : normalized;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool TryGetValueSync<T>(ReadOnlySpan<T> key, CacheEntry entry, out byte[] value) where T : unmanaged
    {
        // The lock is per entry, so concurrent first reads of one key load the file once. The
        // Content check is repeated because another thread may have finished loading while this
        // one waited.
        lock (entry)
        {
            if (entry.Content is not null)
            {
                value = entry.Content!;
                return true;
            }

            if (entry.SourcePath is null || !File.Exists(entry.SourcePath))
            {
                value = Array.Empty<byte>();
                return false;
            }
            byte[]? bytes = null;
            // A file still held by a writer throws IOException. This allows 5 attempts with 15 ms
            // between them, so at most about 75 ms of sleeping. A false TryRead ends the loop at
            // once with no retry.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    using var file = ObjectPool.Rent<FileModel>();
                    if (file.TryRead(entry.SourcePath))
                        bytes = file.Cache.AsReadOnlySpan().ToArray();
                    break;
                }
                catch (IOException)
                {
                    Thread.Sleep(15);
                }
            }

            if (bytes is null)
            {
                value = Array.Empty<byte>();
                return false;
            }

            int hash = Buffer.ComputeHash<byte>(bytes, false);
            entry.ContentHash = hash;
            // The key string is rebuilt only when RawKey is null. A char span is copied as is, and
            // any other unmanaged span is decoded as UTF-8 bytes.
            string key_str = entry.RawKey ?? (typeof(T) == typeof(char)
                ? new string(MemoryMarshal.Cast<T, char>(key))
                : System.Text.Encoding.UTF8.GetString(MemoryMarshal.AsBytes(key)));

            // The handler normally re-enters Add, which swaps in a new CacheEntry that keeps
            // SourcePath, KeyText, Handler and RawKey. The entry locked here is then no longer the
            // one in the map.
            InsertHandler handler = entry.Handler ?? (static (cache, k, v, t) => cache.Add(k.AsSpan(), v, t));
            if (!handler(this, key_str, bytes, entry.Timeout))
            {
                value = Array.Empty<byte>();
                return false;
            }

            // Prefer the content of the entry now in the map, so callers get what the handler
            // stored.
            if (_dictionary.TryGetValue(key, out var updatedEntry) && updatedEntry.Content is not null)
            {
                value = updatedEntry.Content!;
                return true;
            }

            // Reached when the handler returned true but stored no content under this key. The
            // bytes are kept on the locked entry so later reads skip the disk.
            entry.Content = bytes;
            value = bytes;
            return true;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool AddFile(string? watchPath, string rawFullPath, string cacheKey, TimeSpan fileTimeout, InsertHandler handler)
    {
        byte[]? bytes = null;

        for (int attempt = 0; attempt < 5; attempt++)
        {
            try
            {
                // The existence check is repeated on each attempt, because a file deleted between
                // the event and the read must give false rather than retries.
                if (!File.Exists(rawFullPath)) return false;
                using (var file = ObjectPool.Rent<FileModel>())
                {
                    if (file.TryRead(rawFullPath))
                        bytes = file.Cache.AsReadOnlySpan().ToArray();
                    break;
                }
            }
            catch (IOException)
            {
                Thread.Sleep(15);
            }
        }

        if (bytes is null) return false;

        // The hash is computed outside the lock to keep the locked section short.
        int hash = Buffer.ComputeHash<byte>(bytes, false);

        lock (_dictionaryLock)
        {
            try
            {
                // A single write usually raises several Changed events. Identical content that is
                // already loaded is skipped, so the handler does not run again.
                if (_dictionary.TryGetValue<char>(cacheKey, out var existing) && existing.ContentHash == hash && existing.Content is not null)
                {
                    return true;
                }

                if (!handler(this, cacheKey, bytes, fileTimeout))
                    return false;

                // Metadata is attached only if the handler stored something under cacheKey. A
                // handler that uses another key leaves that entry without SourcePath, so
                // RemovePath will not clear it.
                if (_dictionary.TryGetValue<char>(cacheKey, out var entry))
                {
                    entry.ContentHash = hash;
                    entry.SourcePath = rawFullPath;
                    entry.KeyText = watchPath;
                    entry.Handler = handler;
                    entry.RawKey = cacheKey;
                }

                // Records the key under its watch directory, which lets RemovePathInternal drop
                // every key of that directory.
                if (_fileToKeysMap.TryGetValue<char>(watchPath!, out var set))
                {
                    set.Add(cacheKey);
                }
                else
                {
                    _fileToKeysMap.AddOrUpdate<char>(watchPath!, new HashSet<string> { cacheKey });
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void AddFileLazy(string? watchPath, string rawFullPath, string cacheKey, TimeSpan fileTimeout, InsertHandler handler)
    {
        lock (_dictionaryLock)
        {
            // A lazy entry starts with no content and hash 0, so TryGetContentHash reports 0 until
            // the first read. The handler runs only on that read.
            CacheEntry entry = new CacheEntry(null, fileTimeout, 0, rawFullPath.Replace('\\', '/').TrimEnd('/'), watchPath, handler);
            entry.RawKey = cacheKey;
            _dictionary.AddOrUpdate<char>(cacheKey, entry);

            if (_fileToKeysMap.TryGetValue<char>(watchPath!, out var set))
            {
                set.Add(cacheKey);
            }
            else
            {
                _fileToKeysMap.AddOrUpdate<char>(watchPath!, new HashSet<string> { cacheKey });
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool RemoveFile(string watchPath, string cacheKey)
    {
        lock (_dictionaryLock)
        {
            try
            {
                if (_fileToKeysMap.TryGetValue<char>(watchPath, out var set))
                {
                    // cacheKey is the key OnFileDeleted and OnFileRenamed pass, and the key set
                    // holds cache keys.
                    set.Remove(cacheKey);
                }

                return Remove(cacheKey.AsSpan());
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool ScanDirectoryRecursive(string watchPath, string currentDir, string prefix, string filter, TimeSpan timeout, InsertHandler handler)
    {
        try
        {
            // Trimming keeps keys from starting with "//". For example, prefix "/" becomes "" and
            // gives "/a.txt", while "/static/" gives "/static/css/a.css" for a file in subfolder
            // css.
            string basePrefixNorm = prefix.TrimEnd('/');

            // Subfolders are scanned before the files of the current folder. The first failure
            // anywhere stops the whole scan with false.
            foreach (string subDir in Directory.GetDirectories(currentDir))
            {
                string dirName = Path.GetFileName(subDir);
                string newPrefix = basePrefixNorm + "/" + dirName;
                string rawSubDirNorm = Normalize(subDir);
                if (!ScanDirectoryRecursive(watchPath, rawSubDirNorm, newPrefix, filter, timeout, handler))
                    return false;
            }

            // The filter applies only to file names, and every subfolder is still descended into.
            string pattern = string.IsNullOrWhiteSpace(filter) ? "*.*" : filter;
            foreach (string filePath in Directory.GetFiles(currentDir, pattern))
            {
                string fileName = Path.GetFileName(filePath);
                string cacheKey = basePrefixNorm + "/" + fileName;

                if (IsLazy)
                {
                    AddFileLazy(watchPath, filePath, cacheKey, timeout, handler);
                }
                else
                {
                    if (!AddFile(watchPath, filePath, cacheKey, timeout, handler))
                        return false;
                }
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool RemovePathInternal(string rawDirNorm)
    {
        lock (_dictionaryLock)
        {
            if (!_pathToWatcher.TryGetValue<char>(rawDirNorm, out var watcher))
                return false;

            // The watcher is stopped before keys are removed so its events cannot re-add them. The
            // whole step runs under the dictionary lock, like AddFile.
            watcher.StopWatching();
            if (_fileToKeysMap.TryGetValue<char>(rawDirNorm, out var keysInWatch))
            {
                foreach (string cachedKey in keysInWatch)
                {
                    _dictionary.TryRemove(cachedKey.AsSpan(), out _);
                }
            }
            _fileToKeysMap.TryRemove<char>(rawDirNorm, out _);
            _pathToWatcher.TryRemove<char>(rawDirNorm, out _);
            return true;
        }
    }

    private sealed class CacheEntry
    {
        private byte[]? _content;
        private int _contentHash;
        private readonly TimeSpan _timeout;
        /// <summary>
        /// A public field so Volatile.Read and Volatile.Write can take it by reference.
        /// </summary>
        public long lastAccessTicks;
        private string? _sourcePath;
        private string? _keyText;
        private InsertHandler? _handler;
        private string? _rawKey;

        public byte[]? Content
        {
            get => _content;
            set => _content = value;
        }

        public int ContentHash
        {
            get => _contentHash;
            set => _contentHash = value;
        }

        public TimeSpan Timeout => _timeout;

        public string? SourcePath
        {
            get => _sourcePath;
            set => _sourcePath = value;
        }

        public string? KeyText
        {
            get => _keyText;
            set => _keyText = value;
        }

        public InsertHandler? Handler
        {
            get => _handler;
            set => _handler = value;
        }

        public string? RawKey
        {
            get => _rawKey;
            set => _rawKey = value;
        }

        public bool HasContent => Content is not null;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CacheEntry(byte[]? bytes, TimeSpan timeout = default, int hash = 0, string? rawPath = null, string? watchPath = null, InsertHandler? handler = null)
        {
            Content = bytes;
            _timeout = timeout;
            ContentHash = hash;
            // Creation counts as an access, so a new entry gets a full timeout before Sweep can
            // expire it.
            lastAccessTicks = Environment.TickCount64;
            SourcePath = rawPath;
            KeyText = watchPath;
            Handler = handler;
        }
    }

    private sealed class WatchEntry
    {
        private readonly string BasePrefix;
        private readonly string RawDirectory;
        private readonly InsertHandler AddHandler;
        private readonly TimeSpan FileTimeout;
        private readonly FileSystemWatcher FileWatcher;

        public string Prefix => BasePrefix;

        public string Directory => RawDirectory;

        public TimeSpan Timeout => FileTimeout;

        public InsertHandler Handler => AddHandler;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WatchEntry(FileCache cache, string prefix, string rawDirectory, string filePattern, InsertHandler handler, TimeSpan timeout)
        {
            this.BasePrefix = prefix;
            this.RawDirectory = rawDirectory;
            this.AddHandler = handler;
            this.FileTimeout = timeout;
            FileWatcher = new FileSystemWatcher();
            InitializeWatcher(cache, rawDirectory, filePattern);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InitializeWatcher(FileCache cache, string rawDirectory, string filter)
        {
            FileWatcher.Created += (s, e) => OnFileCreated(s, e, cache, this);
            FileWatcher.Changed += (s, e) => OnFileChanged(s, e, cache, this);
            FileWatcher.Deleted += (s, e) => OnFileDeleted(s, e, cache, this);
            FileWatcher.Renamed += (s, e) => OnFileRenamed(s, e, cache, this);
            FileWatcher.Error += (s, e) =>
            {
                try
                {
                    // Error is raised, for example, when the internal buffer overflows. Toggling
                    // restarts the watcher, but events lost before the restart are not replayed.
                    this.FileWatcher.EnableRaisingEvents = false;
                    this.FileWatcher.EnableRaisingEvents = true;
                }
                catch { /* Silent recovery failure */ }
            };

            FileWatcher.Path = rawDirectory;
            FileWatcher.IncludeSubdirectories = true;
            FileWatcher.Filter = filter;
            FileWatcher.InternalBufferSize = 64 * 1024;
            // Only file name and last-write changes are reported, so renaming a folder raises no
            // event.
            FileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            // From here on, events arrive on thread-pool threads, concurrently with callers of the
            // cache.
            FileWatcher.EnableRaisingEvents = true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void StopWatching()
        {
            FileWatcher.Dispose();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsDirectoryPath(string path)
        {
            try
            {
                if (File.GetAttributes(path).HasFlag(FileAttributes.Directory))
                    return true;
            }
            catch (Exception) { /* Handled as file/non-existent */ }
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void OnFileCreated(object s, FileSystemEventArgs e, FileCache cache, WatchEntry watcher)
        {
            string cacheKey = TransformPath(e.FullPath, watcher.RawDirectory, watcher.BasePrefix);
            string normalizedPath = e.FullPath.Replace('\\', '/').TrimEnd('/');
            // Created is raised for folders too. Only regular files are cached.
            if (!File.Exists(normalizedPath) || IsDirectoryPath(normalizedPath)) return;
            cache.AddFile(watcher.RawDirectory, normalizedPath, cacheKey, watcher.FileTimeout, watcher.AddHandler);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void OnFileChanged(object s, FileSystemEventArgs e, FileCache cache, WatchEntry watcher)
        {
            // The Changed handler acts only on content or name changes of existing files.
            if (e.ChangeType != WatcherChangeTypes.Changed) return;
            string cacheKey = TransformPath(e.FullPath, watcher.RawDirectory, watcher.BasePrefix);
            string normalizedPath = e.FullPath.Replace('\\', '/').TrimEnd('/');
            if (!File.Exists(normalizedPath) || IsDirectoryPath(normalizedPath)) return;
            cache.AddFile(watcher.RawDirectory, normalizedPath, cacheKey, watcher.FileTimeout, watcher.AddHandler);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void OnFileDeleted(object s, FileSystemEventArgs e, FileCache cache, WatchEntry watcher)
        {
            string cacheKey = TransformPath(e.FullPath, watcher.RawDirectory, watcher.BasePrefix);
            // The file is already gone, so there is no existence check. The key is derived from
            // the path alone.
            cache.RemoveFile(watcher.RawDirectory, cacheKey);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void OnFileRenamed(object s, RenamedEventArgs e, FileCache cache, WatchEntry watcher)
        {
            string oldKey = TransformPath(e.OldFullPath, watcher.RawDirectory, watcher.BasePrefix);
            string newKey = TransformPath(e.FullPath, watcher.RawDirectory, watcher.BasePrefix);

            string normalizedPath = e.FullPath.Replace('\\', '/').TrimEnd('/');
            // If the new name is not a regular file, nothing changes and the old key stays cached.
            if (!File.Exists(normalizedPath) || IsDirectoryPath(normalizedPath)) return;

            // The old key is removed before the new one is added, so a rename never leaves both
            // keys.
            cache.RemoveFile(watcher.RawDirectory, oldKey);
            cache.AddFile(watcher.RawDirectory, normalizedPath, newKey, watcher.FileTimeout, watcher.AddHandler);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string TransformPath(string fullPath, string rawDirectory, string prefix)
        {
            string normalizedPath = fullPath.Replace('\\', '/').TrimEnd('/');
            // rawDirectory must be in Normalize form (forward slashes, no trailing slash) so it
            // matches the normalized full path. InsertPath stores it that way.
            string cachePrefix = prefix.TrimEnd('/');
            // Maps a disk path to a cache key by swapping the directory for the prefix. For
            // example, directory "C:/site/www", prefix "/static/", file "C:\site\www\css\a.css"
            // gives "C:/site/www/css/a.css" and then "/static/css/a.css". With prefix "/" the
            // result is "/css/a.css".
            string relative = normalizedPath.Replace(rawDirectory, cachePrefix);
            return relative.StartsWith('/') ? relative : "/" + relative;
        }
    }

    /// <summary>
    /// Represents the method that inserts a file's content into the cache.
    /// </summary>
    public delegate bool InsertHandler(FileCache cache, string key, byte[] value, TimeSpan timeout);

    /// <summary>
    /// Releases all resources used by the current instance, including clearing internal dictionaries.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposingManagedResources)
    {
        if (!_disposed)
        {
            if (disposingManagedResources)
            {
                Clear();
            }
            _disposed = true;
        }
    }
}
