/*
 * FileCache maps keys to file bytes. InsertPath mounts a folder under a key prefix that follows
 * edits, additions and deletions on disk; WriteFile writes through to the folder; RemovePath drops
 * the mount. With lazy set, content loads on first read and entries with a timeout expire, to be
 * counted by Sweep. Each test gets its own temporary folder, which Dispose deletes. Changes on
 * disk reach the cache after a delay, so the tests wait for them.
 */
using System.Text;
using ElleVia.DSA;
using static ElleVia.Tests.TestSetup;

namespace ElleVia.Tests;

public class FileCacheTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("ellevia-cache-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Reports "&lt;missing&gt;" for an absent key so that a failed comparison shows what happened.
    /// </summary>
    private static string Read(FileCache cache, string key) =>
        cache.TryGetValue(key.AsSpan(), out var value) ? Encoding.UTF8.GetString(value) : "<missing>";

    [Fact]
    public void Loads_a_folder_and_follows_changes_on_disk()
    {
        File.WriteAllText(Path.Combine(dir, "a.txt"), "one");
        Directory.CreateDirectory(Path.Combine(dir, "css"));
        File.WriteAllText(Path.Combine(dir, "css", "b.css"), "body{}");
        using var cache = new FileCache(lazy: false);

        // Keys are the prefix plus the relative path with "/": css/b.css becomes
        // "/static/css/b.css".
        Assert.True(cache.InsertPath(dir, "/static"));
        Assert.True(cache.FindPath(dir));
        Assert.Equal("one", Read(cache, "/static/a.txt"));
        Assert.Equal("body{}", Read(cache, "/static/css/b.css"));

        File.WriteAllText(Path.Combine(dir, "a.txt"), "two");
        WaitFor(() => Read(cache, "/static/a.txt") == "two");

        // The key maps back to the mounted folder, so "/static/c.txt" is written to dir/c.txt.
        Assert.True(cache.WriteFile("/static/c.txt", "three"u8));
        Assert.Equal("three", File.ReadAllText(Path.Combine(dir, "c.txt")));
        WaitFor(() => Read(cache, "/static/c.txt") == "three");

        File.Delete(Path.Combine(dir, "c.txt"));
        WaitFor(() => !cache.Contains("/static/c.txt".AsSpan()));

        Assert.True(cache.RemovePath(dir));
        Assert.False(cache.Contains("/static/a.txt".AsSpan()));
    }

    [Fact]
    public void A_leading_slash_folder_resolves_under_the_base_directory()
    {
        using var cache = new FileCache(lazy: false);
        var name = Path.GetFileName(dir);
        var local = Directory.CreateDirectory(Path.Combine(cache.BaseDirectory, name)).FullName;
        try
        {
            File.WriteAllText(Path.Combine(local, "a.txt"), "local");

            // A leading "/" is resolved under BaseDirectory, not the filesystem root.
            Assert.True(cache.InsertPath("/" + name, "/www"));
            Assert.True(cache.FindPath("/" + name));
            Assert.Equal("local", Read(cache, "/www/a.txt"));
        }
        finally
        {
            // Removed by its full path, which names the same mount as "/" + name.
            cache.RemovePath(local);
            Directory.Delete(local, true);
        }
    }

    [Fact]
    public void Lazy_entries_load_on_first_read_and_expire_to_a_reload()
    {
        File.WriteAllText(Path.Combine(dir, "a.txt"), "one");
        using var cache = new FileCache(lazy: true);
        cache.InsertPath(dir, "/", timeout: TimeSpan.FromMilliseconds(1));
        cache.Add("mem".AsSpan(), "kept"u8.ToArray(), TimeSpan.FromMilliseconds(1));
        cache.Add("forever".AsSpan(), "x"u8.ToArray());

        // The hash is still 0 before the first read.
        Assert.True(cache.TryGetContentHash("/a.txt".AsSpan(), out var hash));
        Assert.Equal(0, hash);
        Assert.Equal("one", Read(cache, "/a.txt"));
        Thread.Sleep(20);

        // Two entries have expired, /a.txt and mem. After the sweep mem is gone, "forever" has no
        // timeout and stays, and /a.txt later reads the new content from disk.
        Assert.Equal(2, cache.Sweep());
        Assert.False(cache.Contains("mem".AsSpan()));
        Assert.True(cache.Contains("forever".AsSpan()));
        File.WriteAllText(Path.Combine(dir, "a.txt"), "reloaded");
        WaitFor(() => Read(cache, "/a.txt") == "reloaded");
    }
}
