/*
 * Collects log messages from any thread into a bounded queue and writes them in batches from the
 * manager's own update loop. Log copies each message into a pooled Buffer and queues it with its
 * level and source object; Info, Warn, Error, Debug and Fatal only fix the level. Each Update
 * drains up to the backlog counted at the end of the previous Update. It formats every entry into
 * a file builder and a console builder and flushes each once per batch. After construction, only
 * Tick uses the two builders and the reader.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Channels;
using ElleVia.Extensions;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Utils;
using ElleVia.Utf8;
using Buffer = ElleVia.Memory.Buffer;

namespace ElleVia.Platforms.Managers;

[Manager("LogManager", Order = -2)]
internal sealed class LogManager : ManagerBase
{
    private Channel<(Buffer buffer, LogLevel level, object? instance)> _logChannel;
    private ChannelReader<(Buffer buffer, LogLevel level, object? instance)> _reader;
    private ChannelWriter<(Buffer buffer, LogLevel level, object? instance)> _writer;
    private readonly Utf8Builder _fileBuffer;
    private readonly Utf8Builder _consoleBuffer;
    private readonly FileLogger _fileLogger;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LogManager()
    {
        ThreadPriority = System.Threading.ThreadPriority.Lowest;
        _fileBuffer = ElleVia.Pool.ObjectPool.Rent<Utf8Builder>();
        // Each builder holds one whole formatted batch, so 256 KiB is reserved up front to spare
        // early batches from growing it.
        _fileBuffer.Cache.Reserve(256 * 1024);
        _consoleBuffer = ElleVia.Pool.ObjectPool.Rent<Utf8Builder>();
        _consoleBuffer.Cache.Reserve(256 * 1024);
        _fileLogger = new FileLogger();
        InitChannel();
        Console.InputEncoding = Encoding.UTF8;
        Console.OutputEncoding = Encoding.UTF8;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void Setup()
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void Update()
    {
        // The batch size is the queue length measured at the end of the previous Update, so
        // entries queued during a tick wait for the next one. The new count also drives the
        // wake-up throttle in Log.
        Tick(workload);
        workload = _reader.Count;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void InitChannel()
    {
        // Up to 100,000 entries may wait. When the queue is full, new entries are dropped instead
        // of blocking callers. Only Tick reads, while any thread may write.
        _logChannel = Channel.CreateBounded<(Buffer buffer, LogLevel level, object? instance)>(
            new BoundedChannelOptions(100_000)
            {
                SingleReader = true,
                SingleWriter = false,
                FullMode = BoundedChannelFullMode.DropWrite
            });

        _reader = _logChannel.Reader;
        _writer = _logChannel.Writer;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Log<T>(ReadOnlySpan<T> message, LogLevel level, object? instance = null) where T : unmanaged
    {
        // Messages sent while the manager is not running are discarded before any buffer is
        // rented.
        if (!IsRunning)
            return;
        
        // The message is copied into a pooled buffer because the caller's span cannot outlive this
        // call; Tick disposes the buffer after formatting it.
        var buffer = ElleVia.Pool.ObjectPool.Rent<Buffer>();
        buffer.Append(message);

        if (_writer.TryWrite((buffer, level, instance)))
        {
            // Wake-ups are throttled under load. With a backlog of 2 or less, every write
            // notifies; above that, only a backlog that is a multiple of 32 notifies, so 64
            // notifies and 65 does not.
            if (workload > 2 && (workload & 31) != 0) return;
            
            NotifyWork();
        }
        else
        {
            // A rejected entry never reaches Tick, so its buffer is returned here.
            buffer.Dispose();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Info<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged
        => Log(message, LogLevel.Info, instance);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Warn<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged
        => Log(message, LogLevel.Warn, instance);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Error<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged
        => Log(message, LogLevel.Error, instance);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Debug<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged
        => Log(message, LogLevel.Debug, instance);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Fatal<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged
        => Log(message, LogLevel.Fatal, instance);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int Tick(int batchSize)
    {
        var processed = 0;
        _fileBuffer.Clear();
        _consoleBuffer.Clear();
        // One timestamp is taken per batch, so every entry in the batch shows the same time.
        DateTime now = Time.Now;
        TimeSpan nowTime = now.TimeOfDay;
        while (processed < batchSize && _reader.TryRead(out var entry))
        {
            var (buffer, level, instance) = entry;
            // A Type passed as the instance logs under that type's own name, as the middlewares do
            // with typeof. Any other object logs under its runtime type name.
            string? instanceName = instance == null ? null : (instance as Type)?.Name ?? instance.GetType().Name;
            
            ReadOnlySpan<byte> span = buffer.AsSpan();
            
            FileLogger.Format(_fileBuffer, now, level, instanceName, span);
            ConsoleLogger.Format(_consoleBuffer, nowTime, level, instanceName, span);
            
            buffer.Dispose();
            processed++;
        }

        // Nothing is written for an empty batch, so idle ticks cost no console or file output.
        if (processed <= 0) return processed;
        ConsoleLogger.Write(_consoleBuffer.Span);
        _fileLogger.Write(_fileBuffer.Span);
        
        return processed;
    }
}
