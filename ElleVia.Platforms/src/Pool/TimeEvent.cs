/*
 * Events that fire once a millisecond deadline on the Time clock is reached, plus a form that
 * repeats itself at a fixed interval. SetDelay arms TargetTimestamp and Precondition checks it.
 * ExecuteEvent then either runs Execute and the OnExecute callback, or asks the SimulationManager
 * resolved from Index to RescheduleNextCycle. After each run the interval form re-arms and
 * reschedules the same instance while IsRunning stays set.
 */
using System;
using System.Runtime.CompilerServices;

using ElleVia.Platforms.Managers;
using ElleVia.Platforms.Utils;
using ElleVia.Pool;

namespace ElleVia.Platforms.Pool
{
    public abstract class TimeEvent<T> : Event<T> where T : TimeEvent<T>, new()
    {
        /// <summary>
        /// Zero means not armed, and Precondition never passes while it is zero.
        /// </summary>
        public long TargetTimestamp { get; internal set; } = 0;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetDelay(long delayMs)
        {
            // Negative delays are clamped to zero. With Time.time at 1000, SetDelay(250) gives
            // 1250 and SetDelay(-5) gives 1000.
            TargetTimestamp = Time.time + (delayMs > 0 ? delayMs : 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Precondition()
        {
            return TargetTimestamp > 0 && Time.time >= TargetTimestamp;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void ExecuteEvent()
        {
            if (Precondition())
            {
                Execute();
                OnExecute?.Invoke((T)this);
            }
            else
            {
                // When the event is not yet due, it is retried on the next cycle with no extra
                // delay, and its deadline is left unchanged.
                ManagerBase<SimulationManager>.Resolve(Index).RescheduleNextCycle<T>((T)this, 0);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void Cleanup()
        {
            TargetTimestamp = 0;
            Index             = 0;
            base.Cleanup();
        }
    }

    public class TimeIntervalEvent<T> : TimeEvent<T> where T : TimeIntervalEvent<T>, new()
    {
        private long _intervalMs = 0;

        public long IntervalMs
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _intervalMs;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // Setting the interval also arms the deadline. A value of -10 is stored as 0, and
                // the event becomes due at the current Time.time.
                _intervalMs = value > 0 ? value : 0;
                SetDelay(_intervalMs);
            }
        }

        /// <summary>
        /// Clearing this lets the current run finish, but no further run fires, even one already
        /// scheduled.
        /// </summary>
        public bool IsRunning { get; set; } = true;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void Execute()
        {
        }

        /// <summary>
        /// 这里永远不返回线程池
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void ExecuteEvent()
        {
            // Returns without running or rescheduling, so a stopped event drops out of the
            // schedule here.
            if (!IsRunning) return;

            if (Precondition())
            {
                try
                {
                    Execute();
                    OnExecute?.Invoke((T)this);
                }
                catch (Exception ex)
                {
                    // Errors from Execute or the callback are logged, not thrown, so the interval
                    // keeps going after a failing run.
                    Core.Obvitia.Error<char>($"[{typeof(T).Name} Error] {ex}", this);
                }

                // 调度下一次执行
                if (IsRunning)
                {
                    // The deadline is re-armed from the current time, not from the previous
                    // deadline, so a late run pushes later runs back by the same amount.
                    SetDelay(IntervalMs);

                    ManagerBase<SimulationManager>.Resolve(Index).Reschedule((T)this, IntervalMs);

                    // ⚡ 不返回线程池，保留闭包和IO资源
                }
            }
            else
            {
                ManagerBase<SimulationManager>.Resolve(Index).RescheduleNextCycle<T>((T)this, 0);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void Cleanup()
        {
            // 保留 OnExecute 赋值
            IsRunning = true;
            _intervalMs = 0;

            base.Cleanup();
        }
    }

    /// <summary>
    /// Closed form used by Time.SetInterval, so callers need no type argument.
    /// </summary>
    public class TimeIntervalEvent : TimeIntervalEvent<TimeIntervalEvent>
    {
    } // 非泛型版本
}
