/*
 * Keeps the list of site RequestFilter objects and chooses one for each request. ResolveHost
 * returns the only host directly when just one is registered. Otherwise it consults a cache keyed
 * by the caller's integer key and falls back to FindBestHost, which scores every host with
 * IsEngineMatch. The cache is guarded by cacheLock, an int flag taken with Interlocked. Add and
 * Remove clear the cache so no choice outlives a registry change, and PurgeCache drops entries
 * older than 300 seconds.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using jxHost;
using App.Native;
using App.Configuration;
using App.Resources;

namespace FileServer
{
    internal static class EngineRegistry
    {
        static readonly ArrayList hosts = new ArrayList();
        /// <summary>
        /// 0 means the cache is free, 1 means a thread holds it.
        /// </summary>
        static int cacheLock = 0;
        /// <summary>
        /// Changed by Add and Remove, so it counts registered hosts whether or not they have an
        /// engine.
        /// </summary>
        static int engineCount = 0;
        internal static IAspxEngine GetEngine(string siteName)
        {
            RequestFilter host = FindHost(siteName);
            if (host == null) { return null; }
            return host.Engine;
        }
        /// <summary>
        /// Matches names without regard to case and skips null entries.
        /// </summary>
        internal static RequestFilter FindHost(string siteName)
        {
            for (int i = 0; i < hosts.Count; i++)
            {
                if (hosts[i] == null) { continue; }
                RequestFilter host = (RequestFilter)hosts[i];
                if (host.AppNameValue.ToLower() == siteName.ToLower()) { return host; }
            }
            return null;

        }
        public static bool Contains(string siteName)
        {
            for (int i = 0; i < hosts.Count; i++)
            {
                RequestFilter host = (RequestFilter)hosts[i];
                if (host.AppNameValue.ToLower() == siteName.ToLower()) { return true; }
            }
            return false;

        }
        /// <summary>
        /// A name that is already registered is ignored, so the count stays in step with the list.
        /// </summary>
        public static void Add(RequestFilter host)
        {
            if (Contains(host.AppNameValue)) { return; }
            hosts.Add(host);
            ClearCache();
            SetEngineCount(EngineCount() + 1);
        }
        public static void Remove(string siteName)
        {

            RequestFilter host = FindHost(siteName);
            if (host == null) { return; }
            hosts.Remove(host);
            ClearCache();
            SetEngineCount(EngineCount() - 1);
        }
        /// <summary>
        /// Spins until it owns cacheLock, yielding with Sleep(0) between attempts, and always
        /// releases it.
        /// </summary>
        private static void ClearCache()
        {
            for (int i = 0; i < int.MaxValue; i++)
            {
                if (Interlocked.CompareExchange(ref cacheLock, 1, 0) == 0) { break; }
                Thread.Sleep(0);
            }
            try { cache.Clear(); }
            catch { }
            finally { Interlocked.Exchange(ref cacheLock, 0); }
        }
        public static ArrayList Hosts() => hosts;
        public static int EngineCount() => engineCount;
        private static void SetEngineCount(int count) => engineCount = count;

        public static void DisposeAll()
        {
            for (int i = 0; i < hosts.Count; i++)
            {
                RequestFilter host = (RequestFilter)hosts[i];
                if (host == null) { continue; }
                if (host.Engine != null) { host.Engine.UnloadAspxHost(); }
            }
            hosts.Clear();
            ClearCache();
            SetEngineCount(0);

        }


        private static readonly Dictionary<int, CacheEntry> cache = new Dictionary<int, CacheEntry>();
        private static long lastPurge = Clock.Milliseconds / 1000;
        /// <summary>
        /// Host names longer than 92 characters, or matching the rejection pattern, return null.
        /// The highest score wins and must be at least 1. Ties go to the later host because of
        /// &gt;=. For example, scores 0, 2, 2 select the third host, and all zeros give null.
        /// </summary>
        private static RequestFilter FindBestHost(string hostName, string path, int port, long address)
        {
            if (hosts == null) { return null; }
            if (hosts.Count < 1) { return null; }

            if (!string.IsNullOrEmpty(hostName))
            {
                if (hostName.Length > 92) { return null; }
                if (Regex.IsMatch(hostName, StringDecoder.CachedText506())) { return null; }
            }

            RequestFilter best = null;
            int bestScore = 1;
            for (int i = 0; i < hosts.Count; i++)
            {
                RequestFilter candidate = (RequestFilter)hosts[i];
                int score = candidate.IsEngineMatch(hostName, path, port, address);
                if (score >= bestScore) { best = candidate; bestScore = score; }
            }
            return best;
        }
        /// <summary>
        /// With a single host, that host is returned without matching. When another thread holds
        /// cacheLock, the cache is bypassed.
        /// </summary>
        public static RequestFilter ResolveHost(int key, string hostName, string path, int port, long address)
        {
            if (EngineCount() == 0) { return null; }
            if (EngineCount() == 1) { return hosts[0] as RequestFilter; }

            if (Interlocked.CompareExchange(ref cacheLock, 1, 0) == 1) { return FindBestHost(hostName, path, port, address); }


            bool found = cache.TryGetValue(key, out CacheEntry cached);
            Interlocked.Exchange(ref cacheLock, 0);
            if (found)
            {
                return cached.Host;
            }

            RequestFilter best = FindBestHost(hostName, path, port, address);




            CacheEntry entry = new CacheEntry();
            entry.Key = key; entry.Host = best; entry.Timestamp = Clock.Milliseconds / 1000;

            // Tries 200 times, 1 ms apart, to store the entry. If the lock is never obtained, the
            // result is still returned, just uncached.
            for (int i = 0; i < 200; i++)
            {
                if (Interlocked.CompareExchange(ref cacheLock, 1, 0) == 0) { cache[key] = entry; Interlocked.Exchange(ref cacheLock, 0); break; }
                Thread.Sleep(1);
            }
            // Purges when more than 300 s have passed since the last purge, or when the cache
            // holds over 10000 entries.
            if ((entry.Timestamp - lastPurge > 300) || (cache.Count > 10000)) { try { PurgeCache((object)null); } catch { } }

            return best;
        }
        /// <summary>
        /// Skips when the cache is empty or the lock is held. The keys are copied first so entries
        /// can be removed while looping.
        /// </summary>
        private static void PurgeCache(object state)
        {
            if (cache == null) { return; }
            if (cache.Keys.Count < 1) { return; }
            if (Interlocked.CompareExchange(ref cacheLock, 1, 0) == 1) { return; }

            long now = Clock.Milliseconds / 1000;
            lastPurge = now;
            int maxAge = 300;
            int[] keys = new int[cache.Keys.Count];
            cache.Keys.CopyTo(keys, 0);
            try
            {
                for (int count = keys.Length, i = 0; i < count; i++) { int key = keys[i]; if (now - cache[key].Timestamp > maxAge) { cache.Remove(key); } }
            }
            catch { }
            finally { Interlocked.Exchange(ref cacheLock, 0); }
        }
        /// <summary>
        /// The timestamp is in seconds, from Clock.Milliseconds / 1000.
        /// </summary>
        private struct CacheEntry
        {
            public int Key;
            public RequestFilter Host;
            public long Timestamp;
        }
    }
}
