using System;
using System.Collections.Generic;
using System.IO;
using App.Native;

namespace FileServer
{
    /// <summary>
    /// The hot-file cache that StaticFileHandler answers from before it resolves a path. It uses
    /// the rules of its neighbours: like FileResponder's own cache it holds files of up to 96 KB
    /// for 5 s, keyed by the request's key; like HitTracker it counts a file hot at ten hits (here
    /// within 5 s); like ResponseCache it stops adding at 128 MB.
    /// </summary>
    internal static class FileUtilities
    {
        private const int MaxCachedSize = 98304;
        private const long ExpiryMillis = 5000L;
        private const int HotThreshold = 10;
        private const int MaxCacheBytes = 0x8000000;
        private static readonly Dictionary<int, CachedResource> entries = new Dictionary<int, CachedResource>();
        private static readonly Dictionary<int, HitCount> hits = new Dictionary<int, HitCount>();
        private static int totalBytes;

        public static CachedResource FindCached(int key)
        {
            lock (entries)
            {
                CachedResource cached;

                if (!entries.TryGetValue(key, out cached))
                {
                    return null;
                }

                if (PlatformNative.GetUnixTimeMillis() - cached.StoredAt > ExpiryMillis)
                {
                    Remove(key, cached);
                    return null;
                }

                return cached;
            }
        }

        /// <summary>
        /// Counts a hit on the file served for key; the tenth within 5 s caches it (content, or
        /// the file read from path when content is null). requestPath is not needed: the key
        /// already stands for the request.
        /// </summary>
        public static void RegisterHit(int key, string path, byte[] content, string requestPath)
        {
            long now = PlatformNative.GetUnixTimeMillis();

            lock (entries)
            {
                HitCount count;

                if (entries.ContainsKey(key) || totalBytes >= MaxCacheBytes)
                {
                    return;
                }

                if (!hits.TryGetValue(key, out count) || now - count.Since > ExpiryMillis)
                {
                    count = new HitCount { Since = now };
                    hits[key] = count;
                }

                if (++count.Hits < HotThreshold)
                {
                    return;
                }

                hits.Remove(key);
            }

            long mtime = 0L;
            long size = 0L;

            if (!PlatformNative.TryGetFileTimeAndSize(path, ref mtime, ref size) || size > MaxCachedSize)
            {
                return;
            }

            try
            {
                content = content ?? File.ReadAllBytes(path);
            }
            catch
            {
                return;
            }

            string extension = PlatformNative.GetFileExtension(path);
            CachedResource cached = new CachedResource {
                ETag = ComputeETag(path, size, mtime),
                ContentType = ResponseFactory.GetMimeType(extension),
                Timestamp = mtime,
                LastModified = PlatformNative.UnixSecondsToDateTime(mtime),
                Content = content,
                StoredAt = now
            };
            cached.Header = ResponseFactory.OkHead(cached.ContentType, content.Length, cached.ETag, cached.LastModified, false);

            if (content.Length >= 512 && IsCompressible(extension))
            {
                try
                {
                    cached.CompressedContent = PlatformNative.GzipCompress(content);
                }
                catch
                {
                    cached.CompressedContent = null;
                }
            }

            lock (entries)
            {
                if (!entries.ContainsKey(key))
                {
                    entries.Add(key, cached);
                    totalBytes += cached.Size;
                }
            }
        }

        /// <summary>
        /// The file's validator, unquoted: its path's hash, modification time and size in hex.
        /// </summary>
        public static string ComputeETag(string path, long size, long mtime)
        {
            return string.Format("{0:x}-{1:x}-{2:x}", path.GetHashCode(), mtime, size);
        }

        /// <summary>
        /// Text, script, JSON and XML types are worth compressing; images, archives and media are
        /// compressed already.
        /// </summary>
        public static bool IsCompressible(string extension)
        {
            string mime = ResponseFactory.GetMimeType(extension);
            return mime.StartsWith("text/") || mime.EndsWith("javascript") || mime.EndsWith("json") || mime.EndsWith("xml");
        }

        /// <summary>
        /// Drops the expired files and the hit counts that are too old to make a file hot.
        /// </summary>
        public static void Cleanup()
        {
            long now = PlatformNative.GetUnixTimeMillis();

            lock (entries)
            {
                foreach (KeyValuePair<int, CachedResource> entry in new List<KeyValuePair<int, CachedResource>>(entries))
                {
                    if (now - entry.Value.StoredAt > ExpiryMillis)
                    {
                        Remove(entry.Key, entry.Value);
                    }
                }

                foreach (KeyValuePair<int, HitCount> entry in new List<KeyValuePair<int, HitCount>>(hits))
                {
                    if (now - entry.Value.Since > ExpiryMillis)
                    {
                        hits.Remove(entry.Key);
                    }
                }
            }
        }

        private static void Remove(int key, CachedResource cached)
        {
            entries.Remove(key);
            totalBytes -= cached.Size;
        }

        internal sealed class CachedResource
        {
            public string ETag;
            public string ContentType;
            public long Timestamp;
            public DateTime LastModified;
            public byte[] Content;
            public byte[] CompressedContent;
            public string Header;
            internal long StoredAt;

            internal int Size
            {
                get { return Content.Length + (CompressedContent == null ? 0 : CompressedContent.Length); }
            }
        }

        private sealed class HitCount
        {
            public int Hits;
            public long Since;
        }
    }
}
