/*
 * Blocks requests by client address for a limited time and offers console commands to add, remove
 * and list blocks. The block list is static, so every instance and all the commands share it.
 * Expired entries are removed lazily, when Handle or the list command meets them.
 */
using System.Runtime.CompilerServices;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Core;
using ElleVia.Platforms.Utils;
using ElleVia.Utf8;
using Time = ElleVia.Platforms.Utils.Time;

namespace ElleVia.Platforms.Middlewares;

[Middleware("Firewall")]
public class FirewallMiddleware
{
    private static readonly Utf8Map<DateTime> _blockedIps = new(false);
    
    public bool Handle(SessionTransport session)
    {
        string address = session.Address;
        // Handle returns false while the stored expiry is still in the future. Once the expiry has
        // passed, the entry is removed and the request is allowed.
        if (_blockedIps.TryGetValue(address, out var until))
        {
            if (until > Time.Now)
            {
                return false; // Block request
            }
            _blockedIps.TryRemove(address, out _);
        }
        return true; // Allow request
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/block firewall", "")]
    [ConsoleCommand("/bf", "")]
    static void BlockIp(params string[] args)
    {
        if (args.Length == 0) return;

        string ip = args[0];
        // The second argument is minutes, and a missing or unparseable value gives 60, so "/bf
        // <ip> 15" blocks for 15 minutes. Blocking an address again replaces its expiry. Zero or
        // negative minutes give an entry that is dropped at its next check.
        int duration = (args.Length > 1 && int.TryParse(args[1], out int minutes)) ? minutes : 60;

        DateTime until = Time.Now.AddMinutes(duration);
        _blockedIps[ip] = until;
        
        Obvitia.Info<char>($"Blocked IP: {ip} for {duration} minutes, until {until}", typeof(FirewallMiddleware));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/unblock firewall", "")]
    [ConsoleCommand("/uf", "")]
    static void UnblockIp(params string[] args)
    {
        if (args.Length == 0) return;

        string ip = args[0];
        if (_blockedIps.TryRemove(ip, out _))
        {
            Obvitia.Info<char>($"Unblocked IP: {ip}", typeof(FirewallMiddleware));
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [ConsoleCommand("/list firewall", "")]
    [ConsoleCommand("/lf", "")]
    static void ListBlockedIps(params string[] args)
    {
        int limit = (args.Length > 0 && int.TryParse(args[0], out int num)) ? num : 10;
        var now = Time.Now;

        foreach (var (ip, until) in _blockedIps)
        {
            // The limit counts every entry visited, including expired ones removed below, so fewer
            // lines than the limit may be printed.
            if (limit-- <= 0) break;

            if (until > now)
            {
                Obvitia.Info<char>($"IP: {ip}, Blocked Until: {until}", typeof(FirewallMiddleware));
            }
            else
            {
                _blockedIps.TryRemove(ip, out _);
            }
        }
    }
}
