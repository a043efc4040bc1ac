using System;
using System.Net;
using System.Runtime.CompilerServices;
using ElleVia.NetCoreServer.Transport.Core;

namespace JsonParsing
{
    /// <summary>
    /// Placeholder server transport bound to any address, used internally by client transports.
    /// </summary>
    internal class AnyAddressServerTransport : ServerTransport
    {
        /// <summary>
        /// Binds to any address on port 0. The base constructor registers this instance in Servers
        /// under port 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AnyAddressServerTransport() : base(IPAddress.Any, 0)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override SessionTransport CreateSession()
        {
            // Creating sessions through this transport always throws.
            throw new NotSupportedException();
        }
    }
}
