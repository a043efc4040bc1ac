/*
 * Provides a process-local millisecond clock made from a Stopwatch started at class load plus an
 * adjustable offset. Wall-clock views are derived from a UTC snapshot taken at the same moment.
 * The clock value is cached and recomputed only when Environment.TickCount64 changes, and Update,
 * Advance and Reset let internal code refresh, shift or restart it. The rest are helpers:
 * elapsed-time measurement, a deadline wrapper for async work, thread-pool timers, and overloads
 * that schedule TimeoutEvent and TimeIntervalEvent instances whose deadlines are checked against
 * this clock.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using ElleVia.Platforms.Core;
using ElleVia.Platforms.Pool;

namespace ElleVia.Platforms.Utils
{
    public static class Time
    {
        // 基准时间（在类加载时快照）
        private static readonly Stopwatch s_stopwatch        = Stopwatch.StartNew();
        /// <summary>
        /// Now, Date and UnixMilliseconds add the clock to this one snapshot, so they follow the
        /// stopwatch and offset rather than later changes to the system clock.
        /// </summary>
        private static readonly DateTimeOffset s_baseSnapshot = DateTimeOffset.UtcNow;
        private static readonly DateTime s_baseTime           = s_baseSnapshot.UtcDateTime;
        private static readonly long s_baseUnixMilliseconds   = s_baseSnapshot.ToUnixTimeMilliseconds();

        // 缓存上次的 TickCount 和转换后的时间值
        private static long s_lastTickCount = -1;
        private static long s_cachedTime;
        private static long s_offset;

        /// <summary>
        /// 自基准时间起的毫秒数（含偏移），极速获取
        /// </summary>
        /// <remarks>仅在 Environment.TickCount64 变化时重新计算</remarks>
        public static long time
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                long currentTick = Environment.TickCount64;

                // 只有当 TickCount 跳动了（时间过去了），才重新计算
                if (currentTick != s_lastTickCount)
                {
                    s_lastTickCount = currentTick;
                    // Reads within the same tick return the cached value even if the stopwatch has
                    // moved on, so the clock advances in TickCount64 steps.
                    s_cachedTime    = s_stopwatch.ElapsedMilliseconds + s_offset;
                }

                return s_cachedTime;
            }
        }

        public static DateTime Now
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => s_baseTime.AddMilliseconds(time);
        }

        public static DateTime Date
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Now.Date;
        }

        /// <summary>
        /// Unix 毫秒时间戳，自 1970-01-01 起毫秒
        /// </summary>
        public static long UnixMilliseconds
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => s_baseUnixMilliseconds + time;
        }

        // === 控制方法(仅限内核使用) ===

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Update()
        {
            // Recomputes unconditionally and records the tick, so the next read in this tick
            // reuses the fresh value.
            s_lastTickCount = Environment.TickCount64;
            s_cachedTime    = s_stopwatch.ElapsedMilliseconds + s_offset;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Advance(long milliseconds)
        {
            // Shifts time, Now and UnixMilliseconds together, and a negative argument moves them
            // back. With time at 1000, Advance(5000) makes it 6000.
            s_offset += milliseconds;
            Update();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Reset()
        {
            // The base snapshot is not retaken, so after Reset the clock restarts near 0, and Now
            // and UnixMilliseconds return to about their class-load values.
            s_offset = 0;
            s_stopwatch.Restart();
            s_lastTickCount = -1;
            Update();
        }
        // === 计时工具 ===

        /// <summary>
        /// 纳秒计时,极速方式
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long TimeNano(Action action)
        {
            long startTick = Stopwatch.GetTimestamp();
            action();
            long endTick = Stopwatch.GetTimestamp();

            // Multiplies before dividing to keep sub-tick precision. For example, 25,000,000 ticks
            // at a frequency of 10,000,000 give 2,500,000,000 ns.
            return (endTick - startTick) * 1000000000L / Stopwatch.Frequency;
        }

        /// <summary>
        /// 微秒计时
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long TimeMicro(Action action)
        {
            long startTick = Stopwatch.GetTimestamp();
            action();
            long endTick = Stopwatch.GetTimestamp();

            return (endTick - startTick) * 1000000L / Stopwatch.Frequency;
        }

        /// <summary>
        /// 毫秒计时
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long TimeMs(Action action)
        {
            long startTick = Stopwatch.GetTimestamp();
            action();
            long endTick = Stopwatch.GetTimestamp();

            // Fractions of a millisecond are truncated: 9,999 ticks at 10,000,000 per second give
            // 0.
            return (endTick - startTick) * 1000L / Stopwatch.Frequency;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (long minNano, long maxNano, long avgNano) BenchmarkNano(Action action, int iterations = 100)
        {
            // min starts at long.MaxValue, so the first sample always replaces it.
            long min = long.MaxValue, max = 0, total = 0;

            for (int i = 0; i < iterations; i++)
            {
                long start = Stopwatch.GetTimestamp();
                action();
                long elapsed = (Stopwatch.GetTimestamp() - start) * 1000000000L / Stopwatch.Frequency;

                if (elapsed < min)
                {
                    min = elapsed;
                }

                if (elapsed > max)
                {
                    max = elapsed;
                }

                total += elapsed;
            }

            // The average uses integer division and truncates: samples of 100, 200 and 301 ns give
            // (100, 301, 200). iterations must be positive, because zero divides by zero.
            return (min, max, total / iterations);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task<(bool completed, T? result)> Deadline<T>(
            Func<CancellationToken, Task<T>> operation,
            TimeSpan timeout,
            Action? onTimeout = null)
        {
            // The same token goes to the operation and to WaitAsync, so the result is abandoned at
            // the timeout even if the operation ignores the token.
            using var cts = new CancellationTokenSource(timeout);

            try
            {
                // Any other exception from the operation reaches the caller unchanged.
                T result = await operation(cts.Token).WaitAsync(timeout, cts.Token).ConfigureAwait(false);
                return (true, result);
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested)
            {
                // The filter lets a cancellation not caused by this timeout propagate; only the
                // timeout runs onTimeout and returns (false, default).
                onTimeout?.Invoke();
                return (false, default);
            }
            catch (TimeoutException)
            {
                // WaitAsync reports an elapsed timeout this way when it fires before the token.
                onTimeout?.Invoke();
                return (false, default);
            }
        }
        /// <summary>
        /// 设置 JavaScript 类似的一次性延迟
        /// </summary>
        /// <param name="action">触发行为</param>
        /// <param name="delay">延迟时间</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetTimeout(Action action, TimeSpan delay)
        {
            // Declared before assignment so the callback can dispose its own timer after the
            // single run. No handle is returned, so the run cannot be cancelled.
            Timer? timer = null;
            timer = new Timer(_ =>
            {
                try
                {
                    action();
                }
                finally
                {
                    timer?.Dispose();
                }
            }, null, delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// 设置 JavaScript 类似的间隔运行
        /// </summary>
        /// <param name="action">触发行为</param>
        /// <param name="period">间隔时间</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Timer SetInterval(Action action, TimeSpan period)
        {
            // The first run comes one period after the call, then one every period after that; the
            // caller disposes the returned Timer to stop it.
            return new Timer(_ => action(), null, period, period);
        }

        /// <summary>
        /// 设置定时的事件（对接 Managers.Simulation）
        /// </summary>
        /// <param name="action">触发的实例行为</param>
        /// <param name="delayMs">设置延迟</param>
        /// <param name="key">设置对象键名</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TimeoutEvent SetTimeout(Action action, long delayMs, long key = 0)
        {
            // The event comes from Obvitia.Schedule with the delay and key. The callback is
            // attached after scheduling and ignores its event argument.
            var pEvent        = Obvitia.Schedule<TimeoutEvent>(delayMs, key);
            pEvent.OnExecute  = _ => action();
            pEvent.TimeoutMs  = delayMs;

            return pEvent;
        }

        /// <summary>
        /// 设置间隔的事件（对接 Managers.Simulation）
        /// </summary>
        /// <param name="action">触发的实例行为</param>
        /// <param name="intervalMs">设置间隔</param>
        /// <param name="key">设置对象键名</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TimeIntervalEvent SetInterval(Action action, long intervalMs, long key = 0)
        {
            var pEvent          = Obvitia.Schedule<TimeIntervalEvent>(intervalMs, key);
            pEvent.OnExecute    = _ => action();
            // Setting IntervalMs re-arms the deadline to Time.time plus the interval. Clearing
            // IsRunning on the returned event stops later runs.
            pEvent.IntervalMs   = intervalMs;

            return pEvent;
        }

        /// <summary>
        /// 设置定时的事件（对接 Managers.Simulation）
        /// </summary>
        /// <param name="action">触发的实例行为</param>
        /// <param name="delayMs">设置延迟</param>
        /// <param name="key">设置对象键名</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TimeoutEvent SetTimeout(Action<TimeoutEvent> action, long delayMs, long key = 0)
        {
            var pEvent          = Obvitia.Schedule<TimeoutEvent>(delayMs, key);
            // Unlike the Action overload, this callback receives the event instance itself.
            pEvent.OnExecute    = action;
            pEvent.TimeoutMs    = delayMs;
            
            return pEvent;
        }

        /// <summary>
        /// 设置间隔的事件（对接 Managers.Simulation）
        /// </summary>
        /// <param name="action">触发的实例行为</param>
        /// <param name="intervalMs">设置间隔</param>
        /// <param name="key">设置对象键名</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TimeIntervalEvent SetInterval(Action<TimeIntervalEvent> action, long intervalMs, long key = 0)
        {
            var pEvent          = Obvitia.Schedule<TimeIntervalEvent>(intervalMs, key);
            pEvent.OnExecute    = action;
            // The callback receives the event, so clearing IsRunning inside it stops the next
            // reschedule.
            pEvent.IntervalMs   = intervalMs;

            return pEvent;
        }
    }
}
