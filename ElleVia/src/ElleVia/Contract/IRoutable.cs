namespace ElleVia.Contract
{
    /// <summary>
    /// Defines an interface for objects that provide routing information and optionally an authentication token.
    /// </summary>
    public interface IRoutable
    {
        /// <summary>
        /// Gets the HTTP method route for the packet, typically represented as a read-only span of bytes.
        /// </summary>
        public ReadOnlySpan<byte> MethodRoute { get; }
        /// <summary>
        /// Gets the URL route for the packet, represented as a read-only span of bytes.
        /// </summary>
        public ReadOnlySpan<byte> UrlRoute { get; }

        /// <summary>
        /// Gets an optional authentication token as a read-only span of bytes.
        /// </summary>
        public ReadOnlySpan<byte> AuthToken { get => default; }
    }
}
