/*
 * Writes UTF-8 log lines straight to the process's standard output stream, reads console input,
 * and builds colored log lines into a Utf8Builder. Write and ReadLine share one lock. Format
 * produces a line that already ends in a newline, so Write emits it without adding another.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using ElleVia.Utf8;

namespace ElleVia.Extensions;

public static class ConsoleLogger
{
    /// <summary>
    /// Shared by Write and ReadLine so that calls from different threads don't interleave their
    /// output.
    /// </summary>
    private static readonly Lock Lock = new();
    private static readonly Stream StdOut = Console.OpenStandardOutput();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ReadOnlySpan<byte> buffer)
    {
        // Empty input writes nothing, not even a newline. This check also keeps buffer[^1] below
        // from indexing an empty span.
        if (buffer.IsEmpty) return;
        
        using var scope = Lock.EnterScope();
        StdOut.Write(buffer);
        // The newline is added only when it is missing: "ok" goes out as "ok\n", while "ok\n" is
        // written unchanged.
        if (buffer[^1] != (byte)'\n') StdOut.WriteByte((byte)'\n');
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string ReadLine(string prompt = "> ")
    {
        using var scope = Lock.EnterScope();
        if (!string.IsNullOrEmpty(prompt)) Console.Write(prompt);
        return Console.ReadLine();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Format(this Utf8Builder buffer, TimeSpan timeOfDay, LogLevel level, string? instanceName, ReadOnlySpan<byte> message)
    {
        var prefix = GetLogLevel(level);
        var levelColor = GetLevelColor(level);
        buffer.Append('[')
            .Append(timeOfDay)
            .Append(']')
            .Append(' ')
            .Append(levelColor)
            .Append(prefix)
            .ResetColor();
        // A null instanceName leaves out the bracket group entirely, but an empty string still
        // writes "[] ".
        if (instanceName != null)
        {
            buffer.Append('[')
                .Append(instanceName.AsSpan())
                .Append(']')
                .Append(' ');
        }
        buffer.Append(message)
            .Append('\n');
    }
    
    /// <summary>
    /// Levels not listed fall back to green, the same as INFO.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ConsoleColor GetLevelColor(LogLevel level) => level switch
    {
        LogLevel.INFO  => ConsoleColor.Green,
        LogLevel.ERROR => ConsoleColor.Red,
        LogLevel.WARN  => ConsoleColor.Yellow,
        LogLevel.DEBUG => ConsoleColor.Cyan,
        LogLevel.FATAL => ConsoleColor.Magenta,
        _              => ConsoleColor.Green
    };
    /// <summary>
    /// Each tag is padded to seven bytes so that messages line up across levels. Values not listed
    /// get "unkn:  ".
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ReadOnlySpan<byte> GetLogLevel(LogLevel level) => level switch
    {
        LogLevel.INFO  => "info:  "u8,
        LogLevel.WARN  => "warn:  "u8,
        LogLevel.ERROR => "fail:  "u8,
        LogLevel.DEBUG => "dbug:  "u8,
        LogLevel.FATAL => "crit:  "u8,
        _              => "unkn:  "u8
    };
}
