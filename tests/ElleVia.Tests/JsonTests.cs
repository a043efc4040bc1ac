/*
 * Checks JSON lookup by dotted path with array indexes, both as an extension on a byte span and
 * through a pooled JsonModel that edits its own text. Each test builds its model with Model, which
 * registers the type before renting, so each test can run alone.
 */
using System.Text;
using ElleVia.Extensions;
using ElleVia.Model;
using ElleVia.Pool;

namespace ElleVia.Tests;

public class JsonTests
{
    private static string Text(ReadOnlySpan<byte> span) => Encoding.UTF8.GetString(span);

    private static JsonModel Model(ReadOnlySpan<byte> json)
    {
        // Rent below needs the type registered first; PoolTests shows that renting an unregistered
        // type throws.
        DIExtensions.SetModelT<JsonModel>();
        var model = ObjectPool.Rent<JsonModel>();
        model.Load(json);
        return model;
    }

    [Fact]
    public void Find_walks_objects_and_arrays_by_path()
    {
        ReadOnlySpan<byte> json = """{"users":[{"name":"ann"},{"name":"bo","tags":[1,2]}],"n":3}"""u8;

        Assert.Equal("\"bo\"", Text(json.Find("users[1].name"u8)));
        Assert.Equal("bo", Text(json.Find("users[1].name"u8, unquote: true)));
        Assert.Equal("[1,2]", Text(json.Find("users[1].tags"u8)));
        Assert.Equal("3", Text(json.Find("n"u8)));
        // An index past the end of the two-element array gives an empty span rather than an
        // exception, and so does a key looked up inside a bare number.
        Assert.True(json.Find("users[5].name"u8).IsEmpty);
        Assert.True("42"u8.Find("a"u8).IsEmpty);
    }

    [Fact]
    public void Model_gets_sets_inserts_and_deletes()
    {
        using var model = Model("""{"a":{"b":1},"list":[1,2],"s":"x"}"""u8);

        Assert.True(model.Get("a.b"u8, out int b));
        Assert.Equal(1, b);
        Assert.True(model.Set("s".AsSpan(), "\"longer\"".AsSpan()));
        Assert.True(model.Insert("list[]"u8, "3"u8));
        Assert.True(model.Insert("a.c"u8, "true"u8));
        Assert.True(model.Delete("a.b"u8));
        // Set only replaces a member that exists; unlike Insert, it creates nothing.
        Assert.False(model.Set("missing"u8, "1"u8));

        Assert.Equal("""{"a":{"c":true},"list":[1,2,3],"s":"longer"}""", model.ToString());
        Assert.Equal("\"longer\"", Text(model.Get("s"u8)));
    }

    [Fact]
    public void After_a_set_in_batch_mode_enclosing_values_read_whole()
    {
        using var model = Model("""{"a":{"b":1,"x":[1,2]},"c":2}"""u8);
        model.BeginBatch();

        Assert.True(model.Set("a.b"u8, "12345"u8));

        Assert.Equal("""{"b":12345,"x":[1,2]}""", Text(model.Get("a"u8)));
        Assert.Equal("[1,2]", Text(model.Get("a.x"u8)));
        Assert.Equal("2", Text(model.Get("c"u8)));
    }
}
