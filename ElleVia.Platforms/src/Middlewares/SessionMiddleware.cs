/*
 * Issues and checks bearer tokens bound to identities, and checks the permissions that a route's
 * AuthorizeAttribute asks for. One map goes from token to identity id. Another goes from identity
 * id to an IdentityEntry holding that identity's token expiries and permission set, and changes to
 * an entry happen under the entry's lock. Authentication or CreateCredential binds a token,
 * Authorization resolves it and expires it, Deauthorize and RemoveIdentity unbind tokens, and
 * Handle combines these checks for each request.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ElleVia.Contract;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Core;
using ElleVia.Platforms.Utils;
using ElleVia.Utf8;
using Time = ElleVia.Platforms.Utils.Time;

namespace ElleVia.Platforms.Middlewares;

[Middleware("Session")]
public class SessionMiddleware
{
    private readonly Utf8Map<ByteString> _tokens = new (false);
    private readonly Utf8Map<IdentityEntry> _identities = new (false);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Handle(IRoutable data, SessionTransport session, AuthorizeAttribute authAttr)
    {
        // A request without data is refused, while one without an AuthorizeAttribute needs no
        // token at all.
        if (data == null)
            return false;

        if (authAttr == null)
            return true;
        
        // The token must be bound and unexpired. After that, an empty permission list admits any
        // authenticated caller.
        if (!Authorization(data.AuthToken, out var identity) || identity == null)
            return false;

        var requiredPerms = authAttr.Permissions;
        bool requireAll = authAttr.RequireAllPermissions;

        if (requiredPerms.Count == 0)
            return true; 

        lock (identity)
        {
            // With RequireAllPermissions, every listed permission must be held; otherwise one
            // match is enough. For example, an identity holding only Guest passes [Guest, Admin]
            // in any-mode but fails it in all-mode.
            if (requireAll)
            {
                foreach (var perm in requiredPerms)
                {
                    if (!identity.Permissions.Contains(perm))
                        return false;
                }
                return true;
            }

            foreach (var perm in requiredPerms)
            {
                if (identity.Permissions.Contains(perm))
                    return true;
            }
            return false;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool GetIdentity<T>(ReadOnlySpan<T> token, out ByteString identityId) where T : unmanaged
    {
        identityId = default;

        // The token is resolved to its identity id without any expiry check, unlike Authorization.
        if (!_tokens.TryGetValue(token, out var found))
            return false;
        
        identityId = found;
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CreateIdentity<T>(ReadOnlySpan<T> identityId, out IdentityEntry identity) where T : unmanaged
    {
        // An existing identity is returned unchanged, and a new one starts with the single
        // permission Guest.
        identity = _identities.GetOrAdd(identityId, a => new()
        {
            ID = ByteString.CopyFrom(a),
            Permissions = new() { ByteString.CopyFrom("Guest") }
        });
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool RemoveIdentity<T>(ReadOnlySpan<T> identityId) where T : unmanaged
    {
        if (_identities.TryRemove(identityId, out var entry))
        {
            lock (entry)
            {
                // Every token of the removed identity is unbound from the global map, so those
                // tokens stop authorizing at once.
                foreach (var token in entry.Tokens.Keys)
                {
                    _tokens.TryRemove(token, out _);
                }
            }
            return true;
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CreateCredential<T>(ReadOnlySpan<T> identityId, Span<byte> credential, ReadOnlySpan<byte> dataset = default,
        TimeSpan? ttl = default)
        where T : unmanaged
    {
        // The caller's credential span is filled in place, and those bytes are then bound as a
        // token for the identity.
        Obvitia.Random(credential, dataset);
        return Authentication(credential, identityId, ttl);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Authentication<TToken, TIdentity>(ReadOnlySpan<TToken> token, ReadOnlySpan<TIdentity> identityId, 
        TimeSpan? ttl = default) 
        where TToken : unmanaged
        where TIdentity : unmanaged
    {
        // Unbinding first lets an existing token be issued again, moving it to this identity with
        // a fresh expiry.
        Deauthorize(token);
        
        CreateIdentity(identityId, out var identity);

        // The expiry is stored as ticks and defaults to one hour from now when ttl is not given.
        var expiresAt = (Time.Now + (ttl ?? TimeSpan.FromHours(1))).Ticks;

        lock (identity)
        {
            // Binding fails if another thread bound the same token after Deauthorize ran above.
            if (_tokens.TryAdd(token, identity.ID))
            {
                identity.Tokens.Add(ByteString.CopyFrom(token), expiresAt);
                return true;
            }
        }
        
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool AddPermission<TIdentity, TPermission>(ReadOnlySpan<TIdentity> identityId, ReadOnlySpan<TPermission> newPermission) 
        where TIdentity : unmanaged
        where TPermission : unmanaged
    {
        if (!_identities.TryGetValue(identityId, out var identity))
            return false;
        
        lock (identity)
        {
            identity.Permissions.Add(ByteString.CopyFrom(newPermission));
            return true;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool RevokePermission<TIdentity, TPermission>(ReadOnlySpan<TIdentity> identityId, ReadOnlySpan<TPermission> permissionToRemove) 
        where TIdentity : unmanaged
        where TPermission : unmanaged
    {
        if (!_identities.TryGetValue(identityId, out var identity))
            return false;
        
        lock (identity)
        {
            return identity.Permissions.Remove(ByteString.CopyFrom(permissionToRemove));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Authorization<T>(ReadOnlySpan<T> token, out IdentityEntry identity) where T : unmanaged
    {
        identity = null;

        if (!_tokens.TryGetValue(token, out var identityId))
            return false;
        
        if (!_identities.TryGetValue(identityId, out identity))
            return false;

        var now = Time.Now.Ticks;
        
        lock (identity)
        {
            // A token found in the global map but missing from the entry's own table is refused.
            if (identity.Tokens.TryGetValue(token, out var expiresAt))
            {
                // An expired token is removed from both maps the first time it is used after
                // expiry, so later lookups fail at the first map.
                if (now > expiresAt)
                {
                    identity.Tokens.TryRemove(token, out _);
                    _tokens.TryRemove(token, out _);
                    return false;
                }
                return true;
            }
        }
        
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Deauthorize<T>(ReadOnlySpan<T> token) where T : unmanaged
    {
        if (_tokens.TryRemove(token, out var identityId))
        {
            if (_identities.TryGetValue(identityId, out var identity))
            {
                lock (identity)
                {
                    // The entry's token table is cleaned under its lock. If the identity is
                    // already gone, only the global binding is removed.
                    identity.Tokens.TryRemove(token, out _);
                }
            }
            return true;
        }
        return false;
    }

    public class IdentityEntry
    {
        public ByteString ID;
        /// <summary>
        /// This table maps each bound token to its expiry in DateTime ticks.
        /// </summary>
        public Utf8Map<long> Tokens = new(false);
        /// <summary>
        /// These are the permission names checked by Handle; every change to the set in this class
        /// is made under the entry's lock.
        /// </summary>
        public HashSet<ByteString> Permissions = [];
    }
}
