/*
 * Checks a map keyed by UTF-8 text that takes keys as bytes or as chars and still accepts writes
 * after Freeze. Lookups must agree across both key forms and across freezing, with optional ASCII
 * case folding and a longest-prefix lookup cut at a separator.
 */
using System.Text;
using ElleVia.Utf8;

namespace ElleVia.Tests;

public class Utf8MapTests
{
    [Fact]
    public void Keys_added_as_chars_are_found_by_bytes_and_back_before_and_after_freeze()
    {
        var map = new Utf8Map<int>();
        map.Add("Content-Type".AsSpan(), 1);
        map.Add("héllo"u8, 2);

        // The same lookups run once before Freeze and once after it.
        for (var frozen = 0; frozen < 2; frozen++)
        {
            Assert.True(map.TryGetValue("Content-Type"u8, out var a));
            Assert.Equal(1, a);
            Assert.Equal(2, map["héllo".AsSpan()]);
            // Without ignoreCase, a key that differs only in letter case is not found.
            Assert.False(map.ContainsKey("content-type".AsSpan()));
            map.Freeze();
        }

        map["x".AsSpan()] = 3;
        Assert.Equal(3, map.Count);
        Assert.True(map.TryRemove("x"u8, out var removed));
        Assert.Equal(3, removed);
        Assert.Throws<KeyNotFoundException>(() => map["x"u8]);
    }

    [Fact]
    public void Case_insensitive_map_folds_ascii_letters_in_every_key_form()
    {
        var map = new Utf8Map<string>(ignoreCase: true);
        map.Add("Content-Type", "text/html");

        Assert.Equal("text/html", map["CONTENT-TYPE"u8]);
        Assert.True(map.ContainsKey("content-type".AsSpan()));
        map.Freeze();
        Assert.Equal("text/html", map["content-TYPE".AsSpan()]);

        map.AddOrUpdate("CONTENT-type"u8, "text/plain");
        // A case variant of an existing key updates that entry instead of adding a second one.
        Assert.Equal(1, map.Count);
        Assert.Equal("text/plain", map["Content-Type"u8]);
    }

    [Fact]
    public void Prefix_lookup_and_GetOrAdd()
    {
        var map = new Utf8Map<string>();
        map.Add("/api", "api");
        map.Add("/api/users", "users");

        // The longest stored key that matches up to a '/' wins, so /api/users beats /api.
        Assert.Equal("/api/users", Encoding.UTF8.GetString(map.TryResolvePrefix("/api/users/7/name"u8, (byte)'/', out var hit)));
        Assert.Equal("users", hit);
        Assert.Equal("/api", map.TryResolvePrefix("/api/items".AsSpan(), '/', out hit).ToString());
        Assert.True(map.TryResolvePrefix("/other/x"u8, (byte)'/', out hit).IsEmpty);
        Assert.Null(hit);

        Assert.Equal("made:/new", map.GetOrAdd("/new".AsSpan(), key => "made:" + key));
        // The key already exists, so the stored value comes back and "again" is never used.
        Assert.Equal("made:/new", map.GetOrAdd("/new"u8, _ => "again"));
        Assert.Contains(ByteString.CopyFrom("/new"u8), map.Keys);
    }
}
