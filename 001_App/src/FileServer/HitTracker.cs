/*
 * Keeps a per-address score that Hit raises by one and Decay lowers by two, so IsHot flags
 * addresses that are hit faster than Decay drains them. All three share one dictionary behind a
 * reader-writer lock. Hit and Decay give up if the write lock is not free within 200 ms, so a busy
 * moment can drop a hit or skip a pass. For example, twelve hits give 12 and IsHot is true; one
 * Decay pass leaves 10, still hot; a second leaves 8, no longer hot.
 */
using System;
using System.Collections.Generic;

namespace FileServer
{
    using System.Threading;

    internal static class HitTracker
    {
        /// <summary>
        /// Hit caps scores at 19, so an address needs ten net hits to count as hot.
        /// </summary>
        private const int HotThreshold = 10;

        private static readonly Dictionary<uint, int> scores;

        private static readonly ReaderWriterLockSlim scoreLock;

        /// <summary>
        /// Holds the ConnectionManager.GetClockSeconds value from the last pass that actually decayed
        /// scores.
        /// </summary>
        private static long lastDecay;

        static HitTracker()
        {
            scores = new Dictionary<uint, int>(1000);
            scoreLock = new ReaderWriterLockSlim();
            lastDecay = ConnectionManager.GetClockSeconds();
        }

        public static void Decay(object state)
        {
            var now = ConnectionManager.GetClockSeconds();
            // Cheap check before taking the lock: a pass runs only once the value has advanced by
            // at least 10.
            if ((now - lastDecay) < 10L)
            {
                return;
            }

            try
            {
                if (!scoreLock.TryEnterWriteLock(200))
                {
                    return;
                }

                var table = HitTracker.scores;
                if (table.Count < 1)
                {
                    return;
                }

                // Checked again under the lock, because another caller may have finished a pass
                // after the first check.
                if ((now - lastDecay) < 10L)
                {
                    return;
                }

                lastDecay = now;
                // Walks a copy of the keys, because removing or updating entries while enumerating
                // the dictionary itself would throw.
                foreach (var key in new List<uint>(table.Keys))
                {
                    var value = table[key];
                    value -= 2;
                    if (value < 0)
                    {
                        value = 0;
                    }

                    // Removing zeroed entries keeps the dictionary holding only active addresses.
                    if (value == 0)
                    {
                        table.Remove(key);
                    }
                    else
                    {
                        table[key] = value;
                    }
                }
            }
            finally
            {
                if (scoreLock.IsWriteLockHeld)
                {
                    scoreLock.ExitWriteLock();
                }
            }
        }

        public static void Hit(uint address)
        {
            try
            {
                if (!scoreLock.TryEnterWriteLock(200))
                {
                    return;
                }

                int value;
                HitTracker.scores.TryGetValue(address, out value);
                value++;
                // At 19 the incremented value of 20 is not stored, so the score stays at 19 and
                // Decay can clear it in ten passes.
                if (value < 20)
                {
                    HitTracker.scores[address] = value;
                }
            }
            finally
            {
                if (scoreLock.IsWriteLockHeld)
                {
                    scoreLock.ExitWriteLock();
                }
            }
        }

        public static bool IsHot(uint address)
        {
            if (HitTracker.scores.Count < 1)
            {
                return false;
            }

            try
            {
                // Unlike Hit and Decay, this blocks until the read lock is free.
                scoreLock.EnterReadLock();
                int value;
                if (!HitTracker.scores.TryGetValue(address, out value))
                {
                    return false;
                }

                return value >= HotThreshold;
            }
            finally
            {
                if (scoreLock.IsReadLockHeld)
                {
                    scoreLock.ExitReadLock();
                }
            }
        }
    }
}
