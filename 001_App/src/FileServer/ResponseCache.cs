/*
 * In-memory cache of response bodies keyed by request hash, with a lifetime in seconds per entry
 * and a total size cap of 0x8000000 bytes (128 MiB). Store adds only new keys, and Fetch returns
 * data plus remaining seconds while at least 2 seconds remain. Cleanup purges expired entries on a
 * thread-pool thread. It is queued when the cap is reached, when Fetch finds an expired entry, or
 * when a Store comes over 300 seconds after the last cleanup. A ReaderWriterLockSlim guards the
 * map, and the cleaning flag lets one Cleanup run at a time.
 */
namespace FileServer {
    using App.Native;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal static class ResponseCache {
        private static int totalBytes;
        private const int MaxCacheBytes = 0x8000000;
        private static readonly Dictionary<int, Entry> entries = new Dictionary<int, Entry>();
        private static readonly ReaderWriterLockSlim entriesLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private static long lastCleanup = (Clock.Milliseconds / 0x3e8L);
        private static int cleaning;

        public static int GetTotalBytes() {
            return totalBytes;
        }

        private static void SetTotalBytes(int value) {
            totalBytes = value;
        }

        public static void Store(int key, string contentType, byte[] data, int ttl) {
            // A ttl below 2 is ignored. At the cap nothing is stored and only a cleanup is queued,
            // so that response goes uncached.
            if (ttl >= 2) {
                if (GetTotalBytes() >= MaxCacheBytes) {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Cleanup));
                } else {
                    entriesLock.EnterWriteLock();
                    try {
                        // An existing key is not replaced, even with a stale entry, until Cleanup
                        // removes it.
                        if (!entries.ContainsKey(key)) {
                            Entry item = new Entry();
                            item.Data = data;
                            item.StoredAt = Clock.Milliseconds;
                            item.TtlSeconds = ttl;
                            item.ContentType = contentType;
                            entries.Add(key, item);
                            SetTotalBytes(GetTotalBytes() + data.Length);
                        }
                    } finally {
                        entriesLock.ExitWriteLock();
                        // This check sits in finally, so it also runs when the key already
                        // existed.
                        if ((ConnectionManager.GetClockSeconds() - lastCleanup) > 300L) {
                            ThreadPool.QueueUserWorkItem(new WaitCallback(Cleanup));
                        }
                    }
                }
            }
        }

        public static byte[] Fetch(int key, ref string contentType, ref long storedAt, ref int secondsLeft) {
            bool expired = false;
            entriesLock.EnterReadLock();
            try {
                Entry local;
                if (!entries.TryGetValue(key, out local)) {
                    return null;
                }
                // Remaining is the ttl minus whole elapsed seconds. Example: ttl 60 stored 59.5 s
                // ago gives 60 - 59 = 1, so Fetch returns null without a cleanup. At 60 s it gives
                // 0, which marks the entry expired and queues a cleanup.
                long remaining = local.TtlSeconds - ((Clock.Milliseconds - local.StoredAt) / 0x3e8L);
                if (remaining < 2L) {
                    if (remaining < 1L) {
                        expired = true;
                    }
                    return null;
                }
                contentType = local.ContentType;
                // StoredAt is kept in milliseconds but returned in seconds.
                storedAt = local.StoredAt / 0x3e8L;
                secondsLeft = (int) remaining;
                return local.Data;
            } finally {
                entriesLock.ExitReadLock();
                if (expired) {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Cleanup));
                }
            }
        }

        private static void Cleanup(object state) {
            // A caller that finds cleaning already set returns at once and does nothing.
            if (Interlocked.CompareExchange(ref cleaning, 1, 0) == 0) {
                entriesLock.EnterWriteLock();
                try {
                    if (!(entries.Keys.Count < 1)) {
                        int[] keys = new int[entries.Keys.Count];
                        entries.Keys.CopyTo(keys, 0);
                        long now = Clock.Milliseconds;
                        foreach (int key in keys) {
                            Entry local = entries[key];
                            // An entry is removed once elapsed milliseconds reach ttl × 1000, for
                            // example 60000 ms for ttl 60. Entries that Fetch already refuses with
                            // under 2 seconds left stay until then.
                            if ((now - local.StoredAt) >= ((long) (local.TtlSeconds * 0x3e8))) {
                                int length = local.Data.Length;
                                if (entries.Remove(key)) {
                                    SetTotalBytes(GetTotalBytes() - length);
                                }
                            }
                        }
                        // Only updated when the map was non-empty, so an empty cache lets the
                        // 300-second check in Store keep queueing cleanups.
                        lastCleanup = ConnectionManager.GetClockSeconds();
                    }
                } catch {
                } finally {
                    entriesLock.ExitWriteLock();
                    Interlocked.Exchange(ref cleaning, 0);
                }
            }
        }

        private sealed class Entry {
            public byte[] Data;
            public int TtlSeconds;
            public long StoredAt;
            public string ContentType;
        }
    }
}
