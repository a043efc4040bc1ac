/*
 * Applies fixed-window rate limits either per session or per shared key derived from a type or
 * method. Limits come from RateLimiterAttribute on the type or method, default to 5 requests per 5
 * seconds, and are cached per type and per method in static maps. Session counters are keyed by
 * session id, and global counters are keyed by type or method name. Each counter is a pooled
 * RateState changed only under its own lock. RemoveRateLimit drops a session's counter and returns
 * it to the pool.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Utils;
using ElleVia.Pool;
using ElleVia.Utf8;
using Time = ElleVia.Platforms.Utils.Time;

namespace ElleVia.Platforms.Middlewares;

[Middleware("RateLimit")]
public class RateLimitMiddleware
{
    private readonly ConcurrentDictionary<long, RateState> _session = new();
    private readonly Utf8Map<RateState> _global = new(false);

    private static readonly ConcurrentDictionary<Type, RateLimiterInfo> s_classLimiters = new();
    private static readonly ConcurrentDictionary<MethodInfo, RateLimiterInfo> s_methodLimiters = new();
    
    /// <summary>
    /// Fixed-window counter: Count is the number of requests allowed since WindowStartMs.
    /// Instances are pooled and reset when rented again.
    /// </summary>
    internal class RateState : PooledObject<RateState>
    {
        public int Count;
        /// <summary>
        /// A newly created state starts its window at creation time, and a pooled one gets the same
        /// start through Reset.
        /// </summary>
        public double WindowStartMs = Time.time;
        public double LastAccessMs = Time.time;

        /// <summary>
        /// This flag is set once the state leaves the map, so a thread that fetched the state
        /// earlier retries with the current one instead of counting on a discarded state.
        /// </summary>
        public bool IsRemoved;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void Reset()
        {
            var now = Time.time;
            WindowStartMs = now;
            Count = 0;
            LastAccessMs = now;
            IsRemoved = false;
        }
    }

    internal readonly struct RateLimiterInfo(int limit, int periodSeconds, ByteString cachedKey)
    {
        public int Limit { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; } = limit;
        public int PeriodSeconds { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; } = periodSeconds;
        /// <summary>
        /// These name bytes key the shared counter in the global map.
        /// </summary>
        public ByteString CachedKey { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; } = cachedKey;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Handle(SessionTransport session)
    {
        // The limit comes from the session's runtime type, but the counter belongs to the session
        // id, so two sessions of the same type are counted separately.
        return AllowSession(session.SessionInfo.Id, session.GetType());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void RemoveRateLimit(long sessionId)
    {
        if (_session.TryRemove(sessionId, out var rs))
        {
            bool shouldReturn;

            // The mark is set under the state's lock, so any Allow call that takes the lock
            // afterwards sees the flag and retries instead of updating a disposed state.
            lock (rs)
            {
                shouldReturn = !rs.IsRemoved;
                rs.IsRemoved = true;
            }

            if (shouldReturn)
            {
                rs.Dispose();
            }
            else
            {
                if (!_session.TryAdd(sessionId, rs))
                {
                    lock (rs)
                        rs.IsRemoved = true;
                    rs.Dispose();
                }
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Allow(object limiter) => limiter switch
    {
        SessionTransport s => AllowSession(s.SessionInfo.Id, s.GetType()),
        Type t => AllowGlobal(GetRateInfoForType(t)),
        MethodInfo m => AllowGlobal(GetRateInfoForMethod(m)),
        _ => AllowGlobal(GetRateInfoForType(limiter.GetType()))
    };

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool AllowSession(long sessionId, Type type)
    {
        var info = GetRateInfoForType(type);
        return AllowLong(sessionId, info.Limit, info.PeriodSeconds);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool AllowLong(long key, int limit, int periodSeconds)
    {
        // Time.time counts milliseconds.
        var periodMs = periodSeconds * 1000d;

        RateState handle;
        long now;
        bool result;

        while (true)
        {
            handle = _session.GetOrAdd(key, _ => ObjectPool.Rent<RateState>());
            lock (handle)
            {
                now = Time.time;
                // A state removed while this thread waited for its lock is skipped. continue
                // releases the lock, and the loop fetches whatever state is now in the map.
                if (handle.IsRemoved) continue;
                handle.LastAccessMs = now;
                // Example with limit 5 and period 5 s: calls at 0, 100, 200, 300 and 400 ms raise
                // Count to 5, a call at 900 ms is refused, and the first call at 5000 ms or later
                // starts a new window with Count 1.
                if (now - handle.WindowStartMs >= periodMs)
                {
                    handle.WindowStartMs = now;
                    handle.Count = 1;
                    result = true;
                }
                else if (handle.Count >= limit)
                    result = false;
                else
                {
                    handle.Count++;
                    result = true;
                }
            }
            break;
        }

        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool AllowGlobal(RateLimiterInfo info)
    {
        return AllowString(info.CachedKey.AsReadOnlySpan(), info.Limit, info.PeriodSeconds);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool AllowString(ReadOnlySpan<byte> key, int limit, int periodSeconds)
    {
        // Time.time counts milliseconds.
        var periodMs = periodSeconds * 1000d;
        
        RateState handle;
        long now;
        bool result;

        while (true)
        {
            // The fixed-window logic matches AllowLong, but every caller with the same type or
            // method name shares this counter.
            handle = _global.GetOrAdd(key, _ => ObjectPool.Rent<RateState>());

            lock (handle)
            {
                now = Time.time;
                if (handle.IsRemoved) continue;
                handle.LastAccessMs = now;
                if (now - handle.WindowStartMs >= periodMs)
                {
                    handle.WindowStartMs = now;
                    handle.Count = 1;
                    result = true;
                }
                else if (handle.Count >= limit)
                    result = false;
                else
                {
                    handle.Count++;
                    result = true;
                }
            }
            break;
        }

        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static RateLimiterInfo GetRateInfoForType(Type type) =>
        s_classLimiters.GetOrAdd(type, t =>
        {
            // The info is computed once per type and cached. Without the attribute the limit is 5
            // requests per 5 seconds. The key is the full type name, or the short name when there
            // is no full name.
            var attr = t.GetCustomAttribute<RateLimiterAttribute>();
            return new RateLimiterInfo(
                attr?.Limit ?? 5,
                attr?.PeriodSeconds ?? 5,
                ByteString.CopyFrom(t.FullName ?? t.Name)
            );
        });

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static RateLimiterInfo GetRateInfoForMethod(MethodInfo method) =>
        s_methodLimiters.GetOrAdd(method, m =>
        {
            var attr = m.GetCustomAttribute<RateLimiterAttribute>();

            return new RateLimiterInfo(
                attr?.Limit ?? 5,
                attr?.PeriodSeconds ?? 5,
                ByteString.CopyFrom(m.DeclaringType?.FullName + "." + m.Name)
            );
        });
}
