/*
 * Makes gzip-compressed copies of files in a cache directory and remembers each by a hash of path,
 * last write time and length. A file changed on disk therefore gets a new key and a fresh
 * compressed copy. The static constructor deletes and recreates the directory on first use,
 * removing copies left by an earlier run; any failure there surfaces as an IOException.
 * GetCachedPath is the single entry point and returns the copy's path, or the GetString3 value
 * when any step fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Native;
using App.Resources;

namespace FileServer
{
    internal static class GzipFileCache
    {
        /// <summary>
        /// Maps the key hash to a compressed copy's path; every read and write happens under
        /// syncRoot.
        /// </summary>
        private static Dictionary<int, string> entries = new Dictionary<int, string>(500);
        private static object syncRoot = new object();

        static GzipFileCache()
        {
            try
            {
                if (Directory.Exists(StringDecoder.CachedText478()))
                {
                    Directory.Delete(StringDecoder.CachedText478(), true);
                }
                Directory.CreateDirectory(StringDecoder.CachedText478());
            }
            catch
            {
                throw new IOException(StringDecoder.CachedText479());
            }
        }

        internal static string GetCachedPath(string c)
        {
            FileInfo info = null;
            string str = StringDecoder.GetString3();
            try
            {
                info = new FileInfo(c);
                // Touching or resizing the file changes this string and thus the hash, so a stale
                // copy is never looked up again.
                str = c + info.LastWriteTime.ToFileTime().ToString() + info.Length.ToString();
            }
            catch
            {
                return StringDecoder.GetString3();
            }
            int hashCode = str.GetHashCode();
            string path = StringDecoder.GetString3();
            lock (syncRoot)
            {
                // A hit needs both a map entry and the file still on disk. If the entry exists but
                // the file is gone, path keeps the old name and the file is rewritten below. With
                // no entry, TryGetValue leaves path null, so a new Guid-based name is chosen.
                if (entries.TryGetValue(hashCode, out path) && File.Exists(path))
                {
                    return path;
                }
            }
            if (string.IsNullOrEmpty(path))
            {
                path = StringDecoder.CachedText480() + Guid.NewGuid().ToString(StringDecoder.CachedText481());
            }
            try
            {
                // Compression and the write run outside the lock, so two threads missing the same
                // key can both compress; the later map update wins.
                byte[] bytes = PlatformNative.GzipCompress(File.ReadAllBytes(c));
                File.WriteAllBytes(path, bytes);
                lock (syncRoot)
                {
                    if (entries.ContainsKey(hashCode))
                    {
                        entries[hashCode] = path;
                    }
                    else
                    {
                        entries.Add(hashCode, path);
                    }
                }
                return path;
            }
            catch
            {
                // A read, compress or write failure returns the same value as a failed stat and
                // leaves the map unchanged.
                return StringDecoder.GetString3();
            }
        }
    }
}
