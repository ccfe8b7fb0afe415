namespace App.Native
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using App.Configuration;
    using Mono.Unix;
    using Mono.Unix.Native;

    /// <summary>
    /// Clocks, process facts, signals, IPv4 text, gzip, file facts and the HTTP-head scanners
    /// the worker shares. Addresses are IPv4 in host order (a.b.c.d is a << 24 | ... | d), as
    /// the accept path hands them over; heads are lines ended by CR LF, ended by a blank line.
    /// </summary>
    internal static class PlatformNative
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Header bytes are read and written one byte to one char, so a head goes through unchanged
        private static readonly Encoding HeadEncoding = Encoding.GetEncoding(28591);

        private static readonly byte[] CrLf = { 13, 10 };

        private static string platformName;

        /// <summary> Page extensions (lower case, no dot) the ASP.NET engine is handed by default </summary>
        public static readonly ICollection<string> PageExtensions = Array.AsReadOnly(new[]
        {
            "aspx", "asmx", "ashx", "axd", "svc", "soap", "rem",
            "asax", "ascx", "master", "config", "cs", "vb", "resx", "resources", "sitemap", "skin", "browser"
        });

        public static long GetUnixTimeSeconds()
        {
            return DateTimeToUnixSeconds(DateTime.UtcNow);
        }

        public static long GetUnixTimeMillis()
        {
            return (DateTime.UtcNow - UnixEpoch).Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary> Local time in milliseconds since 1/1/0001, the scale of Clock.Milliseconds </summary>
        public static long GetMillisSinceYearOne()
        {
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        public static DateTime UnixSecondsToDateTime(long seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }

        public static long DateTimeToUnixSeconds(DateTime time)
        {
            return (time.ToUniversalTime() - UnixEpoch).Ticks / TimeSpan.TicksPerSecond;
        }

        /// <summary> Directory of the worker's own assembly </summary>
        public static string GetExecutableDirectory()
        {
            return Path.GetDirectoryName(typeof(PlatformNative).Assembly.Location);
        }

        public static int GetProcessorCount()
        {
            return Environment.ProcessorCount;
        }

        /// <summary> The process's open-descriptor limit (RLIMIT_NOFILE through sysconf) </summary>
        public static long GetMaxOpenFiles()
        {
            long limit = Syscall.sysconf(SysconfName._SC_OPEN_MAX);
            return limit > 0 ? limit : 1024;
        }

        public static bool IsMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        /// <summary> Kernel name (uname), e.g. Linux </summary>
        public static string GetPlatformName()
        {
            if (platformName == null)
            {
                Utsname name;
                platformName = Syscall.uname(out name) == 0 ? name.sysname : Environment.OSVersion.Platform.ToString();
            }
            return platformName;
        }

        /// <summary>
        /// Calls handler with the signal number on a background thread each time the signal arrives
        /// </summary>
        public static void SetSignalHandler(int signal, Action<int> handler)
        {
            var unixSignal = new UnixSignal((Signum)signal);
            new Thread(() =>
            {
                while (true)
                {
                    unixSignal.WaitOne(-1, false);
                    unixSignal.Reset();
                    try
                    {
                        handler(signal);
                    }
                    catch
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public static string UintToIPv4String(uint address)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
                address >> 24, (address >> 16) & 255, (address >> 8) & 255, address & 255);
        }

        /// <summary> True for dotted-quad IPv4 text </summary>
        public static bool IsIpAddress(string text)
        {
            long address;
            return TryParseIPv4(text, out address);
        }

        /// <summary> Dotted-quad IPv4 text as a host-order number; 0 when it is none </summary>
        public static long ParseIPv4ToLong(string text)
        {
            long address;
            return TryParseIPv4(text, out address) ? address : 0L;
        }

        /// <summary>
        /// Reads an address range: one address, a.b.c.d/bits, first-last, or with * octets
        /// (10.1.*, * for all)
        /// </summary>
        public static bool TryParseIpRange(string text, out long start, out long end)
        {
            start = 0L;
            end = 0L;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            text = text.Trim();
            long last;
            int dash = text.IndexOf('-');
            if (dash > 0)
            {
                return TryParseIPv4Pattern(text.Substring(0, dash), out start, out last)
                    && TryParseIPv4Pattern(text.Substring(dash + 1), out last, out end) && start <= end;
            }
            int slash = text.IndexOf('/');
            if (slash > 0)
            {
                int bits;
                if (!TryParseIPv4(text.Substring(0, slash), out start) ||
                    !int.TryParse(text.Substring(slash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out bits) || bits > 32)
                {
                    return false;
                }
                long hostMask = (1L << (32 - bits)) - 1;
                start &= ~hostMask;
                end = start | hostMask;
                return true;
            }
            return TryParseIPv4Pattern(text, out start, out end);
        }

        private static bool TryParseIPv4(string text, out long address)
        {
            long last;
            return TryParseIPv4Pattern(text, out address, out last) && address == last;
        }

        /// <summary> Four octets, where a * octet (and the missing ones after it) spans 0-255 </summary>
        private static bool TryParseIPv4Pattern(string text, out long low, out long high)
        {
            low = 0L;
            high = 0L;
            string[] parts = (text ?? string.Empty).Trim().Split('.');
            bool wild = false;
            if (parts.Length > 4 || (parts.Length < 4 && parts[parts.Length - 1] != "*"))
            {
                return false;
            }
            for (int i = 0; i < 4; i++)
            {
                string part = i < parts.Length ? parts[i] : "*";
                int octet = 0;
                if (part == "*")
                {
                    wild = true;
                }
                else if (wild || part.Length > 3 ||
                    !int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out octet) || octet > 255)
                {
                    return false;
                }
                low = (low << 8) | (long)octet;
                high = (high << 8) | (wild ? 255L : octet);
            }
            return true;
        }

        /// <summary> a followed by b; a null part counts as empty </summary>
        public static byte[] ConcatBytes(byte[] first, byte[] second)
        {
            first = first ?? new byte[0];
            second = second ?? new byte[0];
            var result = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, result, 0, first.Length);
            Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
            return result;
        }

        public static byte[] GzipCompress(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] GzipDecompress(byte[] data)
        {
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary> stat(2): modification time in Unix seconds and size in bytes; false when it fails </summary>
        public static bool TryGetFileTimeAndSize(string path, ref long mtime, ref long size)
        {
            Stat stat;
            if (Syscall.stat(path, out stat) != 0)
            {
                return false;
            }
            mtime = stat.st_mtime;
            size = stat.st_size;
            return true;
        }

        /// <summary> The extension without its dot, or an empty string </summary>
        public static string GetFileExtension(string path)
        {
            string extension = Path.GetExtension(path);
            return string.IsNullOrEmpty(extension) ? string.Empty : extension.Substring(1);
        }

        /// <summary>
        /// Index just past the blank line that ends the head in data[0..limit), or 0 when the
        /// head is not complete yet; allowBareLf also takes LF LF as the end
        /// </summary>
        public static unsafe int FindHeaderEndFrom(byte[] data, int limit, bool allowBareLf)
        {
            fixed (byte* p = data)
            {
                return FindHeaderEndPtr(p, Math.Min(limit, data.Length), allowBareLf);
            }
        }

        public static int FindHeaderEnd(byte[] data, bool allowBareLf)
        {
            return FindHeaderEndFrom(data, data.Length, allowBareLf);
        }

        public static unsafe int FindHeaderEndPtr(byte* p, int length, bool allowBareLf)
        {
            for (int i = 1; i < length; i++)
            {
                if (p[i] != 10)
                {
                    continue;
                }
                if (i >= 3 && p[i - 1] == 13 && p[i - 2] == 10 && p[i - 3] == 13)
                {
                    return i + 1;
                }
                if (allowBareLf && (p[i - 1] == 10 || (i >= 2 && p[i - 1] == 13 && p[i - 2] == 10)))
                {
                    return i + 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// The value (trimmed) of the first header line in p[0..length) named name, compared
        /// without case; null when there is none
        /// </summary>
        public static unsafe byte[] FindHeaderValueBytes(byte* p, byte[] name, int length)
        {
            int line = FindHeaderLine(p, 0, length, name);
            if (line < 0)
            {
                return null;
            }
            int start = line + name.Length + 1;
            int end = start;
            while (end < length && p[end] != 13 && p[end] != 10)
            {
                end++;
            }
            while (start < end && (p[start] == 32 || p[start] == 9))
            {
                start++;
            }
            while (end > start && (p[end - 1] == 32 || p[end - 1] == 9))
            {
                end--;
            }
            var value = new byte[end - start];
            Marshal.Copy((IntPtr)(p + start), value, 0, value.Length);
            return value;
        }

        /// <summary> The value of header name in data[start..end), or null </summary>
        public static unsafe string ExtractHeader(byte[] data, string name, int start, int end)
        {
            fixed (byte* p = data)
            {
                byte[] value = FindHeaderValueBytes(p + start, HeadEncoding.GetBytes(name), Math.Min(end, data.Length) - start);
                return value == null ? null : HeadEncoding.GetString(value);
            }
        }

        /// <summary>
        /// Finds the header line named name in data[start..end): lineStart and lineLength
        /// (with its CR LF)
        /// </summary>
        public static unsafe bool TryFindLine(byte[] data, string name, int start, int end, ref int lineStart, ref int lineLength)
        {
            end = Math.Min(end, data.Length);
            fixed (byte* p = data)
            {
                int line = FindHeaderLine(p, start, end, HeadEncoding.GetBytes(name));
                if (line < 0)
                {
                    return false;
                }
                int next = line;
                while (next < end && p[next++] != 10)
                {
                }
                lineStart = line;
                lineLength = next - line;
                return true;
            }
        }

        // Start of the first line in p[start..end) that begins with name and a colon, or -1
        private static unsafe int FindHeaderLine(byte* p, int start, int end, byte[] name)
        {
            for (int line = start; line + name.Length < end; line++)
            {
                if (line > start && p[line - 1] != 10)
                {
                    continue;
                }
                int i = 0;
                while (i < name.Length && ToLower(p[line + i]) == ToLower(name[i]))
                {
                    i++;
                }
                if (i == name.Length && p[line + i] == ':')
                {
                    return line;
                }
            }
            return -1;
        }

        private static byte ToLower(byte c)
        {
            return c >= 65 && c <= 90 ? (byte)(c + 32) : c;
        }

        /// <summary>
        /// The first line of p[0..length) without its CR LF, next set past it; null when no
        /// line ends there
        /// </summary>
        public static unsafe byte[] ReadLineBytes(byte* p, int length, ref int next)
        {
            return ReadLine(p, 0, length, ref next);
        }

        /// <summary> The line starting at start within data[start..end); next is set past it </summary>
        public static unsafe byte[] ReadLineBytesAt(byte[] data, int start, int end, ref int next)
        {
            fixed (byte* p = data)
            {
                return ReadLine(p, start, Math.Min(end, data.Length), ref next);
            }
        }

        private static unsafe byte[] ReadLine(byte* p, int start, int end, ref int next)
        {
            for (int i = start + 1; i < end; i++)
            {
                if (p[i] == 10 && p[i - 1] == 13)
                {
                    var line = new byte[i - 1 - start];
                    Marshal.Copy((IntPtr)(p + start), line, 0, line.Length);
                    next = i + 1;
                    return line;
                }
            }
            return null;
        }

        /// <summary>
        /// Length of the request line's method when it is one the server serves and a space
        /// follows it (any case), else 0
        /// </summary>
        public static int GetHttpMethodLength(ref byte[] line)
        {
            string[] methods =
            {
                HttpRequestParser.MethodGet, HttpRequestParser.MethodHead, HttpRequestParser.MethodPost,
                HttpRequestParser.MethodPut, HttpRequestParser.MethodDelete, HttpRequestParser.MethodOptions,
                HttpRequestParser.MethodPatch
            };
            foreach (string method in methods)
            {
                if (line.Length <= method.Length || line[method.Length] != 32)
                {
                    continue;
                }
                int i = 0;
                while (i < method.Length && (line[i] & 0xDF) == method[i])
                {
                    i++;
                }
                if (i == method.Length)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary> The "Name: value" lines up to the blank line; lines without a colon are skipped </summary>
        public static unsafe NameValueCollection ParseHeaderBytes(byte[] data)
        {
            fixed (byte* p = data)
            {
                return ParseHeadersFromPointer(p, data.Length, HeadEncoding);
            }
        }

        public static unsafe NameValueCollection ParseHeadersFromPointer(byte* p, int length, Encoding encoding)
        {
            var headers = new NameValueCollection();
            int start = 0;
            while (start < length)
            {
                int end = start;
                while (end < length && p[end] != 10)
                {
                    end++;
                }
                int next = end + 1;
                if (end > start && p[end - 1] == 13)
                {
                    end--;
                }
                if (end == start)
                {
                    break;
                }
                string line = encoding.GetString(p + start, end - start);
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
                start = next;
            }
            return headers;
        }

        /// <summary>
        /// firstLine (given a CR LF when it lacks one), a line per header value, then the blank line
        /// </summary>
        public static byte[] SerializeHeaders(NameValueCollection headers, byte[] firstLine)
        {
            bool ended = firstLine.Length > 0 && firstLine[firstLine.Length - 1] == 10;
            byte[] head = ConcatBytes(firstLine, ended || firstLine.Length == 0 ? null : CrLf);
            return ConcatBytes(head, HeadEncoding.GetBytes(SerializeHeadersToString(headers, string.Empty)));
        }

        public static string SerializeHeadersToString(NameValueCollection headers, string firstLine)
        {
            var text = new StringBuilder(firstLine);
            if (firstLine.Length > 0 && !firstLine.EndsWith("\n"))
            {
                text.Append("\r\n");
            }
            foreach (string name in headers.AllKeys)
            {
                foreach (string value in headers.GetValues(name) ?? new string[0])
                {
                    text.Append(name).Append(": ").Append(value).Append("\r\n");
                }
            }
            return text.Append("\r\n").ToString();
        }
    }
}
