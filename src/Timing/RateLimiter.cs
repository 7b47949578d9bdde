/*
 * Paces repeated events by keeping a next-due tick. Advance returns false while the given tick is
 * before that tick, and otherwise moves it forward by intervals derived from a rate. The first
 * Advance after construction or Stop starts the limiter at the given tick. Frequency bounds how
 * many missed intervals keep the schedule's phase before it resyncs to the current tick.
 */
using Diagnostics2;
using Formatting;
using System;
using System.Runtime.CompilerServices;

namespace Timing
{
    public sealed partial class RateLimiter
    {
        private long startTicks;
        private bool running;
        private int frequency;

        /// <summary>
        /// Advance treats values below 1 as 1; the constructor sets 1.
        /// </summary>
        public int Frequency
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return frequency; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { frequency = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RateLimiter()
        {
            FlushPending();
            InitializeInstance(this);
            Frequency = 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start(long ticks, int rate)
        {
            running = true;
            startTicks = ticks;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            running = false;
        }

        public bool IsRunning
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return running; }
        }

        public long StartTicks
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return startTicks; }
        }

        /// <summary>
        /// Returns false only while running with ticks earlier than startTicks; a tick equal to
        /// startTicks counts as due.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Advance(long ticks, int rate)
        {
            if (!running)
            {
                Start(ticks, rate);
            }
            else if (ticks < startTicks)
            {
                return false;
            }

            int interval = ComputeNextDelay(rate);
            long elapsed = ticks - startTicks;
            // steps counts the whole intervals by which ticks is past the due tick. Directly after
            // Start, elapsed is 0, so the next due tick becomes ticks plus one interval.
            long steps = elapsed > 0 ? elapsed / interval : 0;
            int limit = MaxOf(1, Frequency);

            // Within the limit the schedule keeps its phase. With interval 40, startTicks 100,
            // ticks 185 and Frequency 3, steps is 2 and startTicks becomes 100 + 3 * 40 = 220.
            // With Frequency 1 the same call resyncs to 185 + 40 = 225.
            if (steps < limit)
            {
                startTicks += (steps + 1) * interval;
            }
            else
            {
                startTicks = ticks + interval;
            }

            return true;
        }

        /// <summary>
        /// The interval is 1000 divided by the clamped rate, rounded to nearest and never below 1.
        /// A clamped value of 25 gives 40, and one of 2000 or more would round to 0 and be raised
        /// to 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ComputeDelay(int e)
        {
            int h = ScaleValue(e);
            int i = (int)RoundValue(1000.0 / h);

            return MaxOf(1, i);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FlushPending()
        {
            Bootstrapper.Initialize();
        }

        /// <summary>
        /// The instance initialiser: a new limiter is stopped, with no start tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeInstance(RateLimiter limiter)
        {
            limiter.running = false;
            limiter.startTicks = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeNextDelay(int e)
        {
            return ComputeDelay(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int MaxOf(int e, int h)
        {
            return Math.Max(e, h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ScaleValue(int e)
        {
            return FormatSpec.ClampRepeat(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double RoundValue(double e)
        {
            return Math.Round(e);
        }
    }
}
