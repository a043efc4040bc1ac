/*
 * Maps every ConsoleCommandAttribute name to its static method in a table that is frozen after the
 * scan, then resolves console input against it. Execute checks the input in three steps: a "/cmd "
 * prefix goes to the operating system shell, an exact name runs its method, and otherwise a
 * registered name followed by a space runs with the rest of the input split into string arguments.
 * Run is the interactive loop that reads a line after F1 and passes it to Execute.
 */
using ElleVia.Extensions;
using ElleVia.Platforms.Attributes;
using ElleVia.Pool;
using ElleVia.Utf8;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using static ElleVia.Extensions.Utf8Extensions;
using static ElleVia.Memory.Buffer;

namespace ElleVia.Platforms.Core
{
    internal static class ObvitiaCMD
    {
        private static readonly Utf8Map<MethodInfo> s_commands;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static ObvitiaCMD()
        {
            s_commands = new Utf8Map<MethodInfo>(true);
            ScanInternal();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ScanInternal()
        {
            foreach (var method in Obvitia.GetStaticMethodsWithAttribute<ConsoleCommandAttribute>())
            {
                var attrs = method.GetCustomAttributes<ConsoleCommandAttribute>();

                foreach (var attr in attrs)
                {
                    s_commands[attr.Name] = method;
                }
            }

            // Freezing comes after every name is added, and the lookups in Execute only read the
            // table.
            s_commands.Freeze();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ConsoleCommand("/run", "Run host main loop")]
        public static void Run()
        {
            Console.WriteLine("Press F1 to enter command mode. Type /quit to exit.");

            while (true)
            {
                try
                {
                    // The key is intercepted so F1 is not echoed, and any other key is ignored.
                    if (Console.ReadKey(intercept: true).Key == ConsoleKey.F1)
                    {
                        string? line = ConsoleLogger.ReadLine("> ");

                        // Only the exact text "/quit" ends the loop, and it is checked before any
                        // command lookup.
                        if (line == "/quit") break;
                        if (string.IsNullOrWhiteSpace(line)) continue;

                        if (!Execute<char>(line))
                        {
                            Console.WriteLine($"Unknown command: {line}");
                        }
                    }
                }
                catch (Exception ex) { Console.WriteLine($"Error: {ex.Message}"); }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Execute<T>(ReadOnlySpan<T> input) where T : unmanaged
        {
            using Utf8Builder builder = ObjectPool.Rent<Utf8Builder>();

            // Char or byte input is gathered into one byte span, so both Obvitia.CMD overloads
            // share this lookup.
            builder.Append(input);

            // The prefix is five bytes, so "/cmd dir" passes "dir" to the shell after trimming.
            if (StartsWith<byte>(builder.Span, "/cmd "u8))
            {
                ExecuteOSCommand(Trim(builder.Span.Slice(5)).ToUtf8String());
                return true;
            }

            if (s_commands.TryGetValue(builder.Span, out MethodInfo? method))
            {
                // A method that takes parameters receives a single empty string array as its
                // argument.
                method.Invoke(null, method.GetParameters().Length == 0 ? null : [Array.Empty<string>()]);

                return true;
            }

            var matched = s_commands.TryResolvePrefix(builder.Span, (byte)' ', out method);

            if (!matched.IsEmpty && method != null)
            {
                // For input "/run x" with "/run" registered, the remainder holds "x" and is split
                // on spaces, with empty entries dropped.
                var arguments = builder.Span.Slice(matched.Length);

                // When the input is only the prefix, nothing is invoked, yet true is still
                // returned, so no unknown-command message appears.
                if (!arguments.IsEmpty)
                {
                    List<string> executableArgs = [];

                    executableArgs.AddRange(arguments.ToUtf8String().Split(' ', StringSplitOptions.RemoveEmptyEntries));

                    method.Invoke(null, method.GetParameters().Length == 0 ? null : [executableArgs.ToArray()]);
                }
                    

                return true;
            }

            return false;
        }

        private static void ExecuteOSCommand(string command)
        {
            try
            {
                bool isWindows = OperatingSystem.IsWindows();
                var startInfo = new ProcessStartInfo
                {
                    FileName = isWindows ? "cmd.exe" : "/bin/bash",
                    Arguments = isWindows ? $"/c \"{command}\"" : $"-c \"{command}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using Process? process = Process.Start(startInfo);
                // Standard error is read asynchronously while standard output is read
                // synchronously, so a full pipe on either stream does not stall the child process.
                var errorTask = process?.StandardError.ReadToEndAsync();
                string? output = process?.StandardOutput.ReadToEnd();
                string? error = errorTask?.Result;
                process?.WaitForExit();

                if (!string.IsNullOrEmpty(output)) Console.Write(output);
                if (!string.IsNullOrEmpty(error)) Console.WriteLine($"Error: {error}");
            }
            catch (Exception ex) { Console.WriteLine($"OS Error: {ex.Message}"); }
        }

        [ConsoleCommand("/cls", "Clear everything (Cross-platform)")]
        [ConsoleCommand("/clear", "Clear everything (Cross-platform)")]
        public static void ClearConsole()
        {
            try
            {
                Console.Clear();

                // The ANSI sequences clear the scrollback and move the cursor to the top left.
                Console.Write("\x1b[3J\x1b[H");
            }
            catch
            {
                try
                {
                    // When output is redirected the window height is not used, and a fixed 25
                    // blank lines push old text away instead.
                    int height = Console.IsOutputRedirected ? 25 : Console.WindowHeight;

                    for (int i = 0; i < height; i++)
                    {
                        Console.WriteLine();
                    }
                }
                catch {}
            }
        }
    }
}
