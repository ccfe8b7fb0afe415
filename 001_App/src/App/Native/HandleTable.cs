/*
 * Hands out integer handles that pack a slot id into the upper 16 bits and a key bucket (key
 * modulo 20000) into the lower 16 bits. It also keeps a per-bucket count of live handles, so
 * callers can ask roughly how many are registered for a key. Register and Unregister change the
 * tables under one lock, and ids from a FIFO free queue are reused before new ones are minted.
 * Bucket counts are wiped at most once every 30 s during an Unregister call, so CountFor reports a
 * recent figure rather than an exact one.
 */
namespace App.Native
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal static class HandleTable
    {
        private const ushort Capacity = 0x4e20;
        private static readonly int[] handles = new int[Capacity];
        private static readonly int[] keyCounts = new int[Capacity];
        private static readonly object sync = new object();
        private static int count;

        private static readonly Queue<short> freeIds = new Queue<short>();
        private static short lastId;

        private static int clearing = 0;
        private static long lastClear = Clock.Milliseconds;

        /// <summary>
        /// lastId starts at 0 and is incremented before use, so new ids run from 1 to 19999. A
        /// return of -1 means no id is free.
        /// </summary>
        private static short NextId()
        {
            if (freeIds.Count > 0)
            {
                return freeIds.Dequeue();
            }
            if (lastId >= 0x4e1f)
            {
                return -1;
            }
            lastId = (short)(lastId + 1);
            return lastId;
        }

        private static void ReleaseId(short id)
        {
            freeIds.Enqueue(id);
        }

        internal static int Register(uint key)
        {
            lock (sync)
            {
                short id = NextId();
                if (id == -1)
                {
                    // 0 signals failure. A real handle can't be 0 because its id is at least 1.
                    return 0;
                }
                ushort bucket = (ushort)(key % (uint)Capacity);
                // Example: id 3 and key 45000 give bucket 5000 and handle (3 << 16) | 5000 =
                // 201608.
                int handle = (id << 0x10) | bucket;
                handles[id] = handle;
                keyCounts[bucket]++;
                Count = Count + 1;
                return handle;
            }
        }

        internal static void Unregister(int handle)
        {
            lock (sync)
            {
                short id = (short)((handle >> 0x10) & 0xffff);
                if ((id < 0) || (id >= Capacity))
                {
                    return;
                }
                // Only a handle that still matches its slot is released, so a repeated Unregister
                // neither frees an id twice nor lowers the counts again.
                if (handles[id] == handle)
                {
                    handles[id] = 0;
                    ReleaseId(id);
                    Count = Count - 1;
                    int bucket = handle & 0xffff;
                    if ((bucket > -1) && (bucket < Capacity))
                    {
                        keyCounts[bucket]--;
                        // Clamped at zero because ResetCounts may have cleared the bucket while
                        // handles in it were still live.
                        if (keyCounts[bucket] < 0)
                        {
                            keyCounts[bucket] = 0;
                        }
                    }
                }
                // Runs on every Unregister but clears only when at least 30 s have passed since
                // the last clear.
                ResetCounts();
            }
        }

        internal static int CountFor(uint key)
        {
            // Read without the lock, so the value can be mid-update.
            int num = keyCounts[key % Capacity];
            if (num >= 0)
            {
                return num;
            }
            return 0;
        }

        private static void ResetCounts()
        {
            if ((Clock.Milliseconds - lastClear) < 30000L)
            {
                return;
            }
            if (Interlocked.CompareExchange(ref clearing, 1, 0) != 0)
            {
                return;
            }
            lastClear = Clock.Milliseconds;
            try
            {
                Array.Clear(keyCounts, 0, keyCounts.Length);
            }
            catch
            {
            }
            finally
            {
                Interlocked.Exchange(ref clearing, 0);
            }
        }

        internal static int Count
        {
            get { return count; }
            private set { count = value; }
        }
    }
}
