/*
 * Appends UTF-8 log lines to one file per local calendar day inside a log directory. Format builds
 * a single line into a Utf8Builder. Write opens or rotates the daily file through RotateIfNeeded
 * before appending the bytes, so no file is opened until the first non-empty write. Close and
 * Dispose release the stream, and a later Write reopens it.
 */
#nullable enable

using System;
using System.IO;
using System.Runtime.CompilerServices;

using ElleVia.Utf8;

using ElleVia.Extensions;

namespace ElleVia.Platforms.Utils
{
    public sealed class FileLogger : IDisposable
    {
        private readonly string _logDir;

        private DateTime _currentDate;
        private FileStream? _logStream;

        public FileLogger(string? directory = null)
        {
            // Without a directory argument, logs go in a logs folder under the application base
            // directory, and that folder is created during construction.
            _logDir = directory ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");

            if (!Directory.Exists(_logDir))
            {
                Directory.CreateDirectory(_logDir);
            }
        }

        /// <summary>
        /// 格式化一行日志（含换行符）
        /// 支持实例对象名称
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Format(
            Utf8Builder buffer,
            DateTime now, LogLevel level,
            string? instanceName, ReadOnlySpan<byte> message)
        {
            var levelBytes = ConsoleLogger.GetLogLevel(level);

            buffer.Append('[')
                  .Append(now)
                  .Append(']')
                  .Append(' ')
                  .Append(levelBytes);

            // The bracketed instance name is emitted only when it is non-null, so an empty name
            // still produces "[] ".
            if (instanceName is not null)
                buffer.Append('[')
                      .Append(instanceName)
                      .Append(']')
                      .Append(' ');

            buffer.Append(message)
                  .Append('\n');
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RotateIfNeeded()
        {
            DateTime today = DateTime.Today;
            // Keeps the open file while the local date is unchanged; a new day or a closed stream
            // leads to a reopen.
            if (today == _currentDate && _logStream is not null)
            {
                return;
            }

            Close();

            _currentDate = today;

            string logFilePath = Path.Combine(_logDir, $"log_{_currentDate:yyyy-MM-dd}.txt");
            // Append mode keeps earlier lines from the same day. ReadWrite sharing lets other
            // processes read the file while it is open. The buffer is 256 KiB.
            _logStream = new FileStream(
                logFilePath,
                FileMode.Append,
                FileAccess.Write,
                FileShare.ReadWrite,
                bufferSize: 256 * 1024,
                FileOptions.None);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(ReadOnlySpan<byte> buffer)
        {
            // Empty input returns before rotation, so it never creates or reopens a file.
            if (buffer.IsEmpty)
            {
                return;
            }

            RotateIfNeeded();

            _logStream!.Write(buffer);
            // Passing false pushes the buffered bytes to the operating system without forcing a
            // sync to disk.
            _logStream.Flush(flushToDisk: false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Close()
        {
            _logStream?.Dispose();
            _logStream = null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            Close();
        }
    }
}
