/*
 * Sends one file over an IoChannel as an HTTP response. Serve copies the request state into fields
 * and calls Respond, which stats the file and picks a path: a fixed reply for empty files,
 * ServeStream for the two stream extensions, 304 on an ETag match, forbidden for dot-prefixed
 * names, the shared in-memory cache plus ServeBytes for small files, and otherwise ServeFile. Each
 * send path sets buffer.released and calls SendExtensions.SendAsync; if that returns false, it
 * releases the channel and frees the buffer itself. The static cache is shared by all instances
 * and guarded by locking the array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Native;
using Mono.Unix.Native;
using App.Resources;

namespace FileServer
{
    internal sealed class FileResponder
    {
        /// <summary>
        /// Largest file size, in bytes, that Respond routes through the cache; Respond also
        /// requires the file to be larger than 8 bytes.
        /// </summary>
        private const int MaxCachedSize = 98304;
        private const int CacheSlots = 8;
        /// <summary>
        /// Fixed slots shared by every responder; only indexes below cacheCount hold live entries,
        /// and later slots are null.
        /// </summary>
        private static readonly CacheEntry[] cache = new CacheEntry[CacheSlots];
        /// <summary>
        /// Number of live cache entries; read and changed only while holding the lock on cache.
        /// </summary>
        private static int cacheCount = 0;
        /// <summary>
        /// Set only for the duration of one Serve call and cleared when it returns.
        /// </summary>
        private NativeBuffer buffer;
        private string filePath = StringDecoder.DefaultText();
        private bool allowCompression;
        private bool keepAlive;
        private string etagToMatch = StringDecoder.DefaultText();
        private string queryString = StringDecoder.DefaultText();
        private int siteId;
        private bool hasRange;
        private string rangeHeader = StringDecoder.DefaultText();
        private IoChannel channel;
        private List<string> extraHeaders;
        /// <summary>
        /// Set by SendBytes and SendFileRange so that only the first of them sends a response
        /// within one Serve call.
        /// </summary>
        private bool responded;
        private const string ResponseHeaderFormat = "HTTP/1.1 200 OK\r\n{0}\r\nAccept-Ranges: bytes\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: {3}\r\n\r\n";

        /// <summary>
        /// Looks up the (key, path) pair and evicts stale entries during the same scan; on a miss
        /// it reads the whole file and stores it if a slot is free. Returns null when all slots are
        /// live or the read throws, and Respond then falls back to ServeFile.
        /// </summary>
        private static byte[] GetCachedFile(int key, string path)
        {
            lock (cache)
            {
                long now = PlatformNative.GetUnixTimeMillis();

                for (int i = 0; i < cacheCount; i++)
                {
                    if (cache != null)
                    {
                        // Entries expire 5000 ms after they were loaded; a hit does not refresh
                        // Timestamp. Eviction moves the last live entry into slot i and steps i
                        // back so the moved entry is checked too. Example: with 3 entries and slot
                        // 0 stale, entry 2 moves to slot 0, the count drops to 2, and slot 0 is
                        // scanned again.
                        if (now - cache[i].Timestamp > 5000L)
                        {
                            cache[i] = cache[cacheCount - 1];
                            cache[cacheCount - 1] = null;
                            cacheCount--;
                            i--;
                        }
                        else if (cache[i].Key == key && cache[i].Path == path)
                        {
                            return cache[i].Data;
                        }
                    }

                }

                // Age is the only eviction rule, so once all 8 slots hold fresh entries, new files
                // bypass the cache until one expires.
                if (cacheCount >= cache.Length)
                {
                    return null;
                }

                try
                {
                    byte[] data = File.ReadAllBytes(path);
                    cache[cacheCount] = new CacheEntry {
                        Data = data,
                        Timestamp = now,
                        Key = key,
                        Path = path
                    };
                    cacheCount++;
                    return data;
                }
                catch
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// Respond and every helper read the request through these fields, so all of them must be
        /// set before Respond runs. An ifRangeTime of 0 means no If-Range date was sent. Resetting
        /// responded lets one instance serve several requests in turn.
        /// </summary>
        public void Serve(IoChannel channel, NativeBuffer buffer, string path, string requestPath, string query, string etag, string range, int siteId, bool hasRange, bool allowCompression, bool keepAlive, long ifRangeTime, List<string> headers)
        {
            this.buffer = buffer;
            this.siteId = siteId;
            filePath = path;
            this.allowCompression = allowCompression;
            etagToMatch = etag;
            this.keepAlive = keepAlive;
            queryString = query;
            this.hasRange = hasRange;
            rangeHeader = range;
            responded = false;
            this.channel = channel;
            extraHeaders = headers;
            Respond(requestPath, ifRangeTime);
            this.buffer = null;
        }

        private void Respond(string requestPath, long ifRangeTime)
        {
            long size = 0L;
            long mtime = 0L;
            channel.Session();

            // Fills mtime and size from the native stat; a failure aborts the request with an
            // IOException to the caller of Serve.
            if (!PlatformNative.TryGetFileTimeAndSize(filePath, ref mtime, ref size))
            {
                throw new IOException(string.Format(StringDecoder.StatFailedFormat(), filePath));
            }

            // Acts on If-Range: when a date was given and differs from the file's mtime, the range
            // is dropped and the full body is sent.
            if (ifRangeTime != 0L && mtime != ifRangeTime)
            {
                hasRange = false;
                rangeHeader = null;
            }

            // Files with no bytes get a fixed response. The empty, forbidden and 416 paths set
            // released to false, while the 304 and body paths use keepAlive.
            if (size < 1L)
            {
                byte[] emptyResponse = Encoding.Default.GetBytes(StringDecoder.EmptyFileResponse());
                buffer.released = false;

                if (!SendExtensions.SendAsync(channel, emptyResponse, buffer, ConnectionManager.CreateCallback()))
                {
                    channel.Release();
                    buffer.Free();
                }

                return;
            }

            DateTime lastModified = PlatformNative.UnixSecondsToDateTime(mtime);
            string extension = PlatformNative.GetFileExtension(filePath);
            string lowerExtension = extension.ToLower();

            // Stream files skip the ETag, dot-name and cache checks.
            if (lowerExtension == StringDecoder.StreamExtension() || lowerExtension == StringDecoder.AltStreamExtension())
            {
                ServeStream(lowerExtension);
            }
            else
            {
                string etag = FileUtilities.ComputeETag(filePath, size, mtime);

                // An If-None-Match value that differs from the current ETag also drops the range,
                // just like a stale If-Range date.
                if (! string.IsNullOrEmpty(etagToMatch) && etagToMatch != etag)
                {
                    hasRange = false;
                    rangeHeader = null;
                }

                // A 304 is sent only when no range is left and the ETags are equal. 128 minus
                // ReservedBytes is passed to the header builder.
                if (!hasRange && etag == etagToMatch)
                {
                    byte[] notModified = ResponseFactory.CreateNotModified(etag, lastModified, keepAlive, 128 - buffer.ReservedBytes);
                    buffer.released = keepAlive;

                    if (!SendExtensions.SendAsync(channel, notModified, buffer, ConnectionManager.CreateCallback()))
                    {
                        channel.Release();
                        buffer.Free();
                    }
                }
                else if (Path.GetFileName(filePath)[0] == '.')
                {
                    byte[] forbidden = ResponseFactory.CreateForbidden();
                    buffer.released = false;

                    if (!SendExtensions.SendAsync(channel, forbidden, buffer, ConnectionManager.CreateCallback()))
                    {
                        channel.Release();
                        buffer.Free();
                    }
                }
                else if (size > 8L && size <= MaxCachedSize)
                {
                    byte[] cached = GetCachedFile(siteId, filePath);
                    
                    if (cached == null)
                    {
                        ServeFile(filePath, size, extension, etag, lastModified);
                    }
                    else
                    {
                        ServeBytes(cached, extension, etag, lastModified);
                    }

                    FileUtilities.RegisterHit(siteId, filePath, null, requestPath);
                }
                else
                {
                    ServeFile(filePath, size, extension, etag, lastModified);
                }
            }
        }

        /// <summary>
        /// Serves a stream file from a start offset given in the query string. It sends a header
        /// and a first chunk of up to 8192 bytes from memory, then hands the descriptor and the
        /// rest of the range to SendAsync.
        /// </summary>
        private unsafe void ServeStream(string extension)
        {
            long start = 0;
            long end = 0;

            if (string.IsNullOrEmpty(queryString) == false)
            {
                foreach (string pair in queryString.Split(new char[]{'&'}))
                {
                    // Takes the text after the first six characters of the pair as the number; a
                    // value that does not parse resets the bound to 0. When a parameter repeats,
                    // the later pair wins.
                    if (pair.StartsWith(StringDecoder.StartParam(), StringComparison.OrdinalIgnoreCase) && !long.TryParse(pair.Substring(6), out start))
                    {
                        start = 0;
                    }

                    if (pair.StartsWith(StringDecoder.EndParam(), StringComparison.OrdinalIgnoreCase) && !long.TryParse(pair.Substring(6), out end))
                    {
                        end = 0;
                    }
                }

            }

            long mtime = 0L;
            long size = 0L;

            if (!PlatformNative.TryGetFileTimeAndSize(filePath, ref mtime, ref size))
            {
                throw new Exception(StringDecoder.FileInfoError());
            }

            // A start past the last byte, or of 13 or less, becomes 0. An end within 24 bytes of
            // start, or past the last byte, becomes size - 1. Example: size 1000, start 500, end
            // 510 gives end 999 and length 500.
            if (start > size - 1L || start <= 13)
            {
                start = 0;
            }

            if (end <= start + 24 || end > size - 1L)
            {
                end = size - 1;
            }

            long length = end - start + 1;
            int fd = Syscall.open(filePath, OpenFlags.O_RDONLY);

            if (fd <= 0)
            {
                throw new Exception(StringDecoder.OpenFailedPrefix() + filePath + StringDecoder.OpenFailedSeparator() + Stdlib.GetLastError());
            }

            byte[] body = null;
            byte[] header = null;

            // For a nonzero start, a 13-byte prefix goes before the data. Its first 9 bytes are
            // read from the file's beginning and the other 4 stay zero. The Content-Length grows
            // by 13 to match.
            if (start > 0)
            {
                body = new byte[13];

                fixed(byte* ptr = body)
                {
                    if (Syscall.read(fd, (void*)ptr, 9UL) != 9L)
                    {
                        Syscall.close(fd);
                        throw new Exception(StringDecoder.HeaderReadFailed());
                    }
                }

                length += 13;
                header = BuildStreamHeader(extension, length, keepAlive);
                int chunk = 8192;

                if (end - start + 1 < chunk)
                {
                    chunk = (int)(end - start + 1);
                }

                // Grows the prefix buffer so the chunk read below lands right after the 13 prefix
                // bytes; Array.Resize keeps the prefix.
                Array.Resize<byte>(ref body, chunk + 13);

                int read;
                fixed(byte* ptr = body)
                {
                    Syscall.lseek(fd, start, SeekFlags.SEEK_SET);
                    read = (int)Syscall.read(fd, (void*)(ptr + 13), (ulong)chunk);
                }

                if (read < 0)
                {
                    Syscall.close(fd);
                    throw new Exception(StringDecoder.ReadFailed());
                }

                // After a short read, the buffer is trimmed so that only the bytes actually read
                // are sent.
                if (read < chunk)
                {
                    Array.Resize<byte>(ref body, body.Length - (chunk - read));
                }

                start += read;

                // When the first chunk covered the whole range, the descriptor is closed and fd,
                // start and end are zeroed, so the send below carries a descriptor count of 0.
                if (start > end)
                {
                    Syscall.close(fd);
                    fd = 0;
                    start = 0;
                    end = 0;
                }
            }
            else
            {
                header = BuildStreamHeader(extension, length, keepAlive);
                int chunk = 8192;

                if (end - start + 1 < chunk)
                {
                    chunk = (int)(end - start + 1);
                }

                body = new byte[chunk];

                int read;
                fixed(byte* ptr = body)
                {
                    Syscall.lseek(fd, start, SeekFlags.SEEK_SET);
                    read = (int)Syscall.read(fd, (void*)ptr, (ulong)chunk);
                }

                if (read < 0)
                {
                    Syscall.close(fd);
                    throw new Exception(StringDecoder.ReadFailed());
                }

                if (read < chunk)
                {
                    Array.Resize<byte>(ref body, body.Length - (chunk - read));
                }

                start += read;

                if (start > end)
                {
                    Syscall.close(fd);
                    fd = 0;
                    start = 0;
                    end = 0;
                }
            }

            // After the first read, start is the next unsent offset, so the descriptor part is end
            // - start + 1 bytes. Example: start 0, end 9999, 8192 bytes read leaves 1808 bytes
            // from offset 8192.
            header = PlatformNative.ConcatBytes(header, body);
            buffer.released = keepAlive;

            if (!SendExtensions.SendAsync(channel, header, 0, header.Length, fd, start, (end == 0 && start == 0) ? 0 : (end - start + 1), buffer, ConnectionManager.CreateCallback()))
            {
                buffer.Free();
                channel.Release();
            }
        }

        /// <summary>
        /// Sends the file from disk. Parse throws on any unusable Range header, and this method
        /// answers that with a 416-style reply and closes the connection. Only the first parsed
        /// range is served. Example: length 1000 and bytes=100-199 gives offset 100, count 100.
        /// </summary>
        private void ServeFile(string path, long length, string extension, string etag, DateTime lastModified)
        {
            if (hasRange)
            {
                long rangeStart = 0L;
                long rangeEnd = 0L;
                long secondStart = 0L;
                long secondEnd = 0L;

                try
                {
                    RangeParser.Parse(length, rangeHeader, ref rangeStart, ref rangeEnd, ref secondStart, ref secondEnd);
                }
                catch
                {
                    byte[] notSatisfiable = ResponseFactory.RangeNotSatisfiable();
                    keepAlive = false;
                    buffer.released = false;

                    if (!SendExtensions.SendAsync(channel, notSatisfiable, buffer, ConnectionManager.CreateCallback()))
                    {
                        buffer.Free();
                        channel.Release();
                    }

                    return;
                }

                string partialHeader = ResponseFactory.PartialContentHeader(ResponseFactory.GetMimeType(extension), rangeStart, rangeEnd, length, etag, lastModified, keepAlive, 128 - buffer.ReservedBytes, extraHeaders);
                byte[] headerBytes = Encoding.ASCII.GetBytes(partialHeader);
                SendFileRange(path, rangeStart, rangeEnd - rangeStart + 1L, headerBytes);
                return;
            }

            // Gzip applies only when compression is allowed, the extension counts as compressible
            // and the size is at least 512 and below 4182016 bytes. The whole file is read into
            // memory. If compression throws, the uncompressed full send below runs instead.
            if (allowCompression && length >= 512L && length < 4182016L && FileUtilities.IsCompressible(extension))
            {
                byte[] content = File.ReadAllBytes(path);
                bool compressed = true;

                try
                {
                    content = PlatformNative.GzipCompress(content);
                }
                catch
                {
                    compressed = false;
                }

                if (compressed)
                {
                    byte[] gzipHeader = ResponseFactory.CreateHeaders(ResponseFactory.GetMimeType(extension), content.Length, etag, lastModified, keepAlive, true, extraHeaders);
                    SendBytes(content, 0, content.Length, gzipHeader);
                    return;
                }
            }

            byte[] okHeader = ResponseFactory.CreateHeaders(ResponseFactory.GetMimeType(extension), length, etag, lastModified, keepAlive, false, extraHeaders);
            SendFileRange(path, 0L, length, okHeader);
        }

        /// <summary>
        /// If the channel has a nonzero session, the whole file is read into memory and the slice
        /// is passed as int offset and count. Otherwise the file is opened through MonoIO and a
        /// duplicate descriptor is handed to SendAsync.
        /// </summary>
        private unsafe void SendFileRange(string path, long offset, long count, byte[] header)
        {
            if (responded)
            {
                return;
            }

            responded = true;

            if (channel.Session() != IntPtr.Zero)
            {
                byte[] content = File.ReadAllBytes(path);
                buffer.released = keepAlive;

                if (!SendExtensions.SendAsync(channel, header, 0, header.Length, content, (int)offset, (int)count, buffer, ConnectionManager.CreateCallback()))
                {
                    buffer.Free();
                    channel.Release();
                }

                return;
            }

            MonoIOError ioError;
            IntPtr handle;
            fixed (char* name = path)
            {
                handle = MonoIO.Open(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, FileOptions.SequentialScan, out ioError);
            }

            if (ioError != MonoIOError.ERROR_SUCCESS)
            {
                int rawHandle = handle.ToInt32();

                // Handle values above 3 are closed, with Syscall.close used when MonoIO.Close
                // reports failure, before the open error is thrown.
                if (rawHandle > 3 && (MonoIO.Close(handle, out ioError) == false || ioError != MonoIOError.ERROR_SUCCESS))
                {
                    Syscall.close(rawHandle);
                }

                throw new Exception(StringDecoder.OpenFilePrefix() + path + StringDecoder.OpenFileSuffix());
            }

            // The duplicate is what SendAsync receives, so the MonoIO handle can be closed right
            // away.
            int fd = Syscall.dup(handle.ToInt32());

            if (MonoIO.Close(handle, out ioError) == false || ioError != MonoIOError.ERROR_SUCCESS)
            {
                Syscall.close(handle.ToInt32());
            }

            buffer.released = keepAlive;

            if (!SendExtensions.SendAsync(channel, header, 0, header.Length, fd, offset, count, buffer, ConnectionManager.CreateCallback()))
            {
                channel.Release();
                buffer.Free();
            }
        }

        /// <summary>
        /// Serves a cached byte array with the same Range and 416 handling as ServeFile, but slices
        /// the array in memory.
        /// </summary>
        private void ServeBytes(byte[] content, string extension, string etag, DateTime lastModified)
        {
            if (hasRange)
            {
                long rangeStart = 0L;
                long rangeEnd = 0L;
                long secondStart = 0L;
                long secondEnd = 0L;

                try
                {
                    RangeParser.Parse(content.LongLength, rangeHeader, ref rangeStart, ref rangeEnd, ref secondStart, ref secondEnd);
                }
                catch
                {
                    byte[] notSatisfiable = ResponseFactory.RangeNotSatisfiable();
                    keepAlive = false;
                    buffer.released = false;
                    
                    if (!SendExtensions.SendAsync(channel, notSatisfiable, buffer, ConnectionManager.CreateCallback()))
                    {
                        buffer.Free();
                        channel.Release();
                    }

                    return;
                }

                string partialHeader = ResponseFactory.PartialContentHeader(ResponseFactory.GetMimeType(extension), rangeStart, rangeEnd, content.LongLength, etag, lastModified, keepAlive, 128 - buffer.ReservedBytes, extraHeaders);
                byte[] headerBytes = Encoding.ASCII.GetBytes(partialHeader);
                SendBytes(content, (int)rangeStart, (int)(rangeEnd - rangeStart + 1L), headerBytes);
                return;
            }

            // No upper size limit is checked here, because cached content is at most 98304 bytes.
            // If gzip throws, compress is reset so the header does not announce gzip.
            // Content-Length comes from payload, so it is the compressed size when gzip succeeds.
            bool compress = allowCompression && FileUtilities.IsCompressible(extension);
            compress &= content.Length >= 512;
            byte[] payload = content;

            if (compress)
            {
                try
                {
                    payload = PlatformNative.GzipCompress(content);
                }
                catch
                {
                    compress = false;
                    payload = content;
                }
            }

            byte[] okHeader = ResponseFactory.CreateHeaders(ResponseFactory.GetMimeType(extension), payload.Length, etag, lastModified, keepAlive, compress, extraHeaders);
            SendBytes(payload, 0, payload.Length, okHeader);
        }

        /// <summary>
        /// Shares the responded guard with SendFileRange, so a second send within one Serve call is
        /// ignored.
        /// </summary>
        private void SendBytes(byte[] content, int offset, int count, byte[] header)
        {
            if (responded)
            {
                return;
            }

            responded = true;
            buffer.released = keepAlive;

            if (!SendExtensions.SendAsync(channel, header, 0, header.Length, content, offset, count, buffer, ConnectionManager.CreateCallback()))
            {
                channel.Release();
                buffer.Free();
            }
        }

        /// <summary>
        /// The content type depends on the extension: the alternate stream extension gets its own
        /// type, the main stream extension keeps the default, and any other extension goes through
        /// GetMimeType. The length it receives already includes the 13-byte prefix when ServeStream
        /// adds one.
        /// </summary>
        private byte[] BuildStreamHeader(string extension, long length, bool keepAlive)
        {
            string contentType = StringDecoder.StreamContentType();
            extension = extension.ToLower();

            if (extension == StringDecoder.AltStreamExtension())
            {
                contentType = StringDecoder.AltStreamContentType();
            }
            else if (extension != StringDecoder.StreamExtension())
            {
                contentType = ResponseFactory.GetMimeType(extension);
            }

            string header = string.Format(StringDecoder.StreamHeaderFormat(), new object[]{
                ResponseFactory.ServerHeader,
                contentType,
                length,
                keepAlive ? StringDecoder.KeepAliveValue() : StringDecoder.CloseValue()
            });
            return Encoding.ASCII.GetBytes(header);
        }

        /// <summary>
        /// Timestamp is in milliseconds from GetUnixTimeMillis, and Key holds the siteId passed by
        /// Respond.
        /// </summary>
        private sealed class CacheEntry
        {
            public byte[] Data;
            public long Timestamp;
            public int Key;
            public string Path;
        }
    }
}
