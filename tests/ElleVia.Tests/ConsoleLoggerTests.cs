/*
 * Format appends one line per call: "[hh:mm:ss.fff] ", the coloured level label, "[name] " only
 * when a name is given, then the message and a newline.
 */
using ElleVia.Extensions;
using ElleVia.Pool;
using ElleVia.Utf8;

namespace ElleVia.Tests;

public class ConsoleLoggerTests
{
    [Fact]
    public void Format_builds_one_coloured_line_with_time_level_and_name()
    {
        using var line = ObjectPool.Rent<Utf8Builder>();

        line.Format(new TimeSpan(0, 9, 5, 7, 42), LogLevel.ERROR, "db", "lost"u8);
        line.Format(new TimeSpan(0, 9, 5, 8), LogLevel.INFO, null, "ok"u8);

        Assert.Equal("[09:05:07.042] \e[91mfail:  \e[0m[db] lost\n[09:05:08.000] \e[92minfo:  \e[0mok\n", line.ToString());
    }
}
