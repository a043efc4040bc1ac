/*
 * Tests the rate limiter, the credential and permission store, token sessions and random fill, all
 * on the process-wide Obvitia state that the "Obvitia" collection starts once. Names and tokens
 * stay in that shared state after a test ends. The session middleware is the DI singleton. Its
 * Handle call reads the token through a ProbeRequest and checks it against the role that an
 * AuthorizeAttribute requires.
 */
using ElleVia.Extensions;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Core;
using ElleVia.Platforms.Middlewares;

namespace ElleVia.Platforms.Tests;

[Collection("Obvitia")]
public class MiddlewareTests
{
    [Fact]
    public void Rate_limit_holds_within_its_window_and_resets_after()
    {
        // TwoPerMinute allows 2 calls per 60 s, so the first two calls pass.
        Assert.True(Obvitia.Allow(typeof(TwoPerMinute)));
        Assert.True(Obvitia.Allow(typeof(TwoPerMinute)));
        // The third call comes only 100 ms later, well inside the 60 s window, so it is refused.
        Thread.Sleep(100);
        Assert.False(Obvitia.Allow(typeof(TwoPerMinute)));

        Assert.True(Obvitia.Allow(typeof(OnePerSecond)));
        Assert.False(Obvitia.Allow(typeof(OnePerSecond)));
        // OnePerSecond allows 1 call per second; after 1100 ms the window has passed and a call is
        // allowed again.
        Thread.Sleep(1100);
        Assert.True(Obvitia.Allow(typeof(OnePerSecond)));
    }

    [Fact]
    public void Credential_identity_permissions_and_deauthorize()
    {
        var token = new byte[24];
        var sessions = DIExtensions.GetModelI<SessionMiddleware>();
        var admin = new AuthorizeAttribute("Admin");
        // ProbeRequest returns this same array as its AuthToken, so it sees the bytes
        // CreateCredential writes into it below.
        var request = new ProbeRequest(token);

        Assert.True(Obvitia.CreateCredential<char>("alice", token, "xy"u8));
        // CreateCredential overwrote each of the 24 zeroed bytes with a byte drawn from the "xy"
        // charset.
        Assert.All(token, b => Assert.True(b is (byte)'x' or (byte)'y'));
        Assert.True(Obvitia.GetIdentity<byte>(token, out var identity));
        Assert.Equal("alice", identity.ToString());

        // Guest passes with no permission added; Admin passes only while the permission is
        // granted.
        Assert.True(sessions.Handle(request, null!, new AuthorizeAttribute("Guest")));
        Assert.False(sessions.Handle(request, null!, admin));
        Assert.True(Obvitia.AddPermission<char>("alice", "Admin"));
        Assert.True(sessions.Handle(request, null!, admin));
        Assert.True(Obvitia.RevokePermission<char>("alice", "Admin"));
        Assert.False(sessions.Handle(request, null!, admin));

        // Deauthorize drops the token, so both the identity lookup and the Admin check fail after
        // it.
        Assert.True(Obvitia.Deauthorize<byte>(token));
        Assert.False(Obvitia.GetIdentity<byte>(token, out _));
        Assert.False(sessions.Handle(request, null!, admin));
    }

    [Fact]
    public void Authentication_expires_and_moves_tokens()
    {
        var sessions = DIExtensions.GetModelI<SessionMiddleware>();

        // The token lives 50 ms; after sleeping 100 ms, Authorization no longer accepts it.
        Assert.True(Obvitia.Authentication<char>("token-1", "bob", TimeSpan.FromMilliseconds(50)));
        Assert.True(sessions.Authorization<char>("token-1", out _));
        Thread.Sleep(100);
        Assert.False(sessions.Authorization<char>("token-1", out _));

        Assert.True(Obvitia.Authentication<char>("token-2", "bob"));
        // A second Authentication with the same token and another name moves the token to carol.
        Assert.True(Obvitia.Authentication<char>("token-2", "carol"));
        Assert.True(Obvitia.GetIdentity<char>("token-2", out var owner));
        Assert.Equal("carol", owner.ToString());

        // Removing carol's identity also drops the token that pointed to her.
        Assert.True(Obvitia.RemoveIdentity<char>("carol"));
        Assert.False(Obvitia.GetIdentity<char>("token-2", out _));
    }

    [Fact]
    public void Random_draws_from_the_charset()
    {
        var bytes = new byte[64];

        Obvitia.Random(bytes, "ab"u8);
        Assert.All(bytes, b => Assert.True(b is (byte)'a' or (byte)'b'));

        // With no charset given, bytes are drawn from the ASCII letters and digits.
        Obvitia.Random(bytes);
        Assert.All(bytes, b => Assert.True(char.IsAsciiLetterOrDigit((char)b)));
    }
}
