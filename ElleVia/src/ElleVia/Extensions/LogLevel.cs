using System.Runtime.CompilerServices;

namespace ElleVia.Extensions
{
    /// <summary>
    /// Defines the severity levels for log messages.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Information messages that highlight the progress of the application at a coarse-grained level.
        /// </summary>
        INFO,

        /// <summary>
        /// Warning messages that indicate a potential problem or unexpected behavior that is not yet an error.
        /// </summary>
        WARN,

        /// <summary>
        /// Error messages that indicate a problem that prevents the application from functioning as expected.
        /// </summary>
        ERROR,

        /// <summary>
        /// Debug messages that provide detailed information useful for diagnosing problems.
        /// </summary>
        DEBUG,

        /// <summary>
        /// Fatal messages that indicate a critical failure, typically causing the application to stop.
        /// </summary>
        FATAL,

        // The same levels under the names Obvitia (ElleVia.Platforms) logs with.
        Info = INFO,
        Warn = WARN,
        Error = ERROR,
        Debug = DEBUG,
        Fatal = FATAL
    }
}
