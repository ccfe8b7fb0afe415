using System;
using System.IO;
using System.Reflection;
using System.Text;
using App.Native;
using FileServer;
using Xunit;

namespace Tests
{
    // The hot-file cache as FileResponder fills it (RegisterHit with no content) and
    // StaticFileHandler reads it (FindCached), and as ServerHost's timer empties it (Cleanup);
    // and FileResponder's own 5 s cache of small files (GetCachedFile).
    public class FileCacheTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "filecache-" + Guid.NewGuid().ToString("N"));

        public FileCacheTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(string name, int size)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, new string('a', size), Encoding.ASCII);
            return path;
        }

        private static void Hits(int key, string path, int count)
        {
            for (int i = 0; i < count; i++)
            {
                FileUtilities.RegisterHit(key, path, null, "/x");
            }
        }

        [Fact]
        public void TenthHitCachesASmallFileWithItsValidatorsAndGzip()
        {
            string css = Write("site.css", 2000);
            Hits(101, css, 9);
            Assert.Null(FileUtilities.FindCached(101));

            Hits(101, css, 1);
            FileUtilities.CachedResource cached = FileUtilities.FindCached(101);
            long mtime = 0L, size = 0L;
            Assert.True(PlatformNative.TryGetFileTimeAndSize(css, ref mtime, ref size));
            Assert.Equal(File.ReadAllBytes(css), cached.Content);
            Assert.Equal(FileUtilities.ComputeETag(css, size, mtime), cached.ETag);
            Assert.Equal(mtime, cached.Timestamp);
            Assert.Equal("text/css", cached.ContentType);
            Assert.Equal(File.ReadAllBytes(css), PlatformNative.GzipDecompress(cached.CompressedContent));
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", cached.Header);
            Assert.Contains("Content-Length: 2000\r\n", cached.Header);

            // an image is not compressed again; a file over 96 KB is never cached
            string png = Write("logo.png", 2000);
            Hits(102, png, 10);
            Assert.Null(FileUtilities.FindCached(102).CompressedContent);
            string big = Write("big.css", 98305);
            Hits(103, big, 10);
            Assert.Null(FileUtilities.FindCached(103));
        }

        [Fact]
        public void EntriesExpireAfterFiveSecondsAndCleanupDropsThem()
        {
            string a = Write("a.txt", 100);
            string b = Write("b.txt", 100);
            Hits(201, a, 10);
            Hits(202, b, 10);
            Hits(203, b, 10);

            // FindCached drops an entry older than 5 s itself; another ten hits cache it again
            FileUtilities.FindCached(201).StoredAt -= 5001;
            Assert.Null(FileUtilities.FindCached(201));
            Hits(201, a, 9);
            Assert.Null(FileUtilities.FindCached(201));
            Hits(201, a, 1);
            Assert.NotNull(FileUtilities.FindCached(201));

            // Cleanup removes the old entry (gone even once it would be fresh) and keeps the new
            FileUtilities.CachedResource old = FileUtilities.FindCached(202);
            old.StoredAt -= 5001;
            FileUtilities.Cleanup();
            old.StoredAt += 5001;
            Assert.Null(FileUtilities.FindCached(202));
            Assert.NotNull(FileUtilities.FindCached(203));
        }

        [Fact]
        public void SmallFileCacheGivesEachFileUnderOneKeyItsOwnContent()
        {
            MethodInfo get = typeof(FileResponder).GetMethod("GetCachedFile", BindingFlags.NonPublic | BindingFlags.Static);
            string one = Write("one.txt", 100);
            string two = Write("two.txt", 200);
            Assert.Equal(File.ReadAllBytes(one), (byte[])get.Invoke(null, new object[] { 301, one }));
            Assert.Equal(File.ReadAllBytes(two), (byte[])get.Invoke(null, new object[] { 301, two }));
        }
    }
}
