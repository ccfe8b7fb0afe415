/*
 * Holds one request's parsed fields and recycles the object through a static 8192-slot pool
 * instead of allocating per request. Rent takes the object at the oldest queued free index, or
 * allocates when none is queued. Release resets every field and parks the object at a slot derived
 * from its hash code, or leaves it to the GC when that slot is taken. ComputeKey caches a hash of
 * method, raw path, host, port and query string until ResetHash or Release clears it.
 */
using System;
using System.Collections.Generic;
using App.Resources;

namespace FileServer
{
    internal sealed class PooledContext
    {
        private const int PoolSize = 0x2000;
        public bool reusable;
        private int hashKey;
        public byte[] Payload;
        /// <summary>
        /// pool and freeSlots are both guarded by locking freeSlots. freeSlots lists indexes of
        /// filled pool entries in the order they were filled.
        /// </summary>
        private static readonly PooledContext[] pool = new PooledContext[PoolSize];
        private static readonly Queue<int> freeSlots = new Queue<int>(PoolSize);
        public int Port;
        public bool KeepAlive;
        public bool HasRange;
        public bool AcceptsCompression;
        public long Timestamp;
        public string Method = StringDecoder.GetString3();
        public string RawPath = StringDecoder.GetString3();
        public string RequestPath = StringDecoder.GetString3();
        public string Path = StringDecoder.GetString3();
        public string QueryString = StringDecoder.GetString3();
        public string HttpVersion = StringDecoder.GetString3();
        public string Host = StringDecoder.GetString3();
        public string PhysicalPath = StringDecoder.GetString3();
        public string ETag = StringDecoder.GetString3();
        public string PathInfo = StringDecoder.GetString3();

        public static PooledContext Rent()
        {
            lock (freeSlots)
            {
                if (freeSlots.Count < 1)
                {
                    return new PooledContext();
                }
                int index = freeSlots.Dequeue();
                // A queued index whose entry is empty yields a fresh object instead of failing.
                if (pool[index] == null)
                {
                    return new PooledContext();
                }
                PooledContext context = pool[index];
                pool[index] = null;
                return context;
            }
        }

        private static void ReturnToPool(PooledContext g)
        {
            int hashCode = g.GetHashCode();
            if (hashCode < 0)
            {
                hashCode = Math.Abs(hashCode);
            }
            // Example: a hash code of 20000 lands in slot 20000 % 8192 = 3616; negative hash codes
            // are made positive first.
            int index = hashCode % PoolSize;
            lock (freeSlots)
            {
                // An occupied slot means the object is neither reset nor queued, so an index is
                // never queued twice.
                if (pool[index] == null)
                {
                    g.hashKey = 0;
                    g.ETag = StringDecoder.GetString3();
                    g.Host = StringDecoder.GetString3();
                    g.Port = 0;
                    g.PathInfo = StringDecoder.GetString3();
                    g.QueryString = StringDecoder.GetString3();
                    g.HttpVersion = StringDecoder.GetString3();
                    g.Payload = null;
                    g.Path = StringDecoder.GetString3();
                    g.AcceptsCompression = false;
                    g.PhysicalPath = StringDecoder.GetString3();
                    g.KeepAlive = false;
                    g.reusable = false;
                    g.HasRange = false;
                    g.RawPath = StringDecoder.GetString3();
                    g.Method = StringDecoder.GetString3();
                    g.RequestPath = StringDecoder.GetString3();
                    g.Timestamp = 0L;
                    pool[index] = g;
                    freeSlots.Enqueue(index);
                }
            }
        }

        public void ResetHash()
        {
            this.hashKey = 0;
        }

        public int ComputeKey()
        {
            // Zero means not yet computed, so a formatted string whose hash happens to be 0 is
            // recomputed on every call.
            if (this.hashKey != 0)
            {
                return this.hashKey;
            }
            // Only these five fields feed the key, so requests differing in KeepAlive, range or
            // compression flags share it. RequestExecutor registers with this key, and
            // RequestRegistry later uses it as the ResponseCache key.
            this.hashKey = string.Format(StringDecoder.CachedText477(), new object[] { this.Method, this.RawPath, this.Host, this.Port, this.QueryString }).GetHashCode();
            return this.hashKey;
        }

        ~PooledContext()
        {
        }

        public void Release()
        {
            ReturnToPool(this);
        }
    }
}
