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
        private static readonly PooledContext[] pool = new PooledContext[PoolSize];
        private static readonly Queue<int> freeSlots = new Queue<int>(PoolSize);
        public int Port;
        public bool Secure;
        public bool Flushed;
        public bool Closed;
        public long Timestamp;
        public string Id = StringDecoder.GetString3();
        public string Method = StringDecoder.GetString3();
        public string Query = StringDecoder.GetString3();
        public string Path = StringDecoder.GetString3();
        public string Url = StringDecoder.GetString3();
        public string Referer = StringDecoder.GetString3();
        public string Protocol = StringDecoder.GetString3();
        public string Cookie = StringDecoder.GetString3();
        public string Version = StringDecoder.GetString3();
        public string Body = StringDecoder.GetString3();

        public static PooledContext Rent()
        {
            lock (freeSlots)
            {
                if (freeSlots.Count < 1)
                {
                    return new PooledContext();
                }
                int index = freeSlots.Dequeue();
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
            int index = hashCode % PoolSize;
            lock (freeSlots)
            {
                if (pool[index] == null)
                {
                    g.hashKey = 0;
                    g.Version = StringDecoder.GetString3();
                    g.Protocol = StringDecoder.GetString3();
                    g.Port = 0;
                    g.Body = StringDecoder.GetString3();
                    g.Url = StringDecoder.GetString3();
                    g.Referer = StringDecoder.GetString3();
                    g.Payload = null;
                    g.Path = StringDecoder.GetString3();
                    g.Closed = false;
                    g.Cookie = StringDecoder.GetString3();
                    g.Secure = false;
                    g.reusable = false;
                    g.Flushed = false;
                    g.Method = StringDecoder.GetString3();
                    g.Id = StringDecoder.GetString3();
                    g.Query = StringDecoder.GetString3();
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
            if (this.hashKey != 0)
            {
                return this.hashKey;
            }
            this.hashKey = string.Format(StringDecoder.CachedText477(), new object[] { this.Id, this.Method, this.Protocol, this.Port, this.Url }).GetHashCode();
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
