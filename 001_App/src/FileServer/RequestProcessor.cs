/*
 * Reads the head of an HTTP request into a connection's native buffer, parses the request line and
 * selected headers into a pooled context, and passes that context to StaticFileHandler.
 * BeginReceive and OnDataReceived loop, appending each read after the bytes already held. The loop
 * ends when the end of headers is found, when the head grows past 5120 bytes, or when the peer
 * stops; RecordBuffer.WriteHeader keeps the running total. ProcessRequest rents a PooledContext,
 * runs ParseRequest, may send a continue reply, and on any failure answers with a bad request and
 * frees the connection. The helpers below split the target, normalise the path and read host,
 * entity tag and encoding values.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using App.Native;
using App.Configuration;
using App.Resources;

namespace FileServer
{
    internal static class RequestProcessor
    {
        /// <summary>
        /// Request bytes start this far into the native handle; the space before this offset is not
        /// used for request data.
        /// </summary>
        private const int DataOffset = 2048;
        /// <summary>
        /// Room for request data after DataOffset; BeginReceive never asks for more than this minus
        /// the bytes already held.
        /// </summary>
        private const int BufferCapacity = 6144;
        private static byte[] continueBytes;
        private const string ContinueText = "HTTP/1.1 100 Continue\r\nServer: Quarino\r\nContent-Length: 0\r\n\r\n";

        /// <summary>
        /// Starts a connection with no parsed head, which ProcessRequest turns into a receive.
        /// </summary>
        public static void Process(NativeBuffer c)
        {
            ProcessRequest(c, 0);
        }

        /// <summary>
        /// d is the length of the head up to its end marker, as found by the end-of-headers search;
        /// zero means nothing complete is buffered yet.
        /// </summary>
        public static unsafe void ProcessRequest(NativeBuffer c, int d)
        {
            if (c == null)
            {
                Console.WriteLine(StringDecoder.LookupString795());
            }

            if ((c != null) && (c.GetTransport() == null))
            {
                Console.WriteLine(StringDecoder.LookupString796());
            }

            // A zero length only starts a read; parsing waits until OnDataReceived finds the end
            // of headers and calls back with a non-zero length.
            if (d == 0)
            {
                BeginReceive(c);
                return;
            }

            // On success the rented context passes to StaticFileHandler; it is released here only
            // when parsing or handling throws.
            PooledContext e = PooledContext.Rent();

            try
            {
                bool expectsContinue = false;
                ParseRequest(e, c.GetHandle(), d, c.ReservedBytes, ref expectsContinue);
                if (expectsContinue)
                {
                    // The continue reply goes out before the handler runs, and a named value is
                    // then removed from the record buffer.
                    SendContinue(c.GetTransport());
                    RecordBuffer.RemoveNamedValue(c.GetHandle(), StringDecoder.LookupString797());
                }

                StaticFileHandler.HandleRequest(c, e);
            }
            catch
            {
                // Any exception, a failed continue send included, ends the connection. If the
                // channel is still open, a bad-request reply is sent and its completion releases
                // the channel; a send that is refused releases the channel at once. The buffer is
                // freed either way.
                e.Release();

                if (c.GetTransport().IsOpen())
                {
                    if (!SendExtensions.SendAsync(c.GetTransport(), ResponseFactory.CreateBadRequest(StringDecoder.GetString3()), null, delegate(IoChannel n, object s, bool b) { n.Release(); }))
                    {
                        c.GetTransport().Release();
                    }
                }
                else
                {
                    c.GetTransport().Release();
                }

                c.Free();
            }
        }

        /// <summary>
        /// Async read handler to get the headers and know when we should start processing the request
        /// </summary>
        /// <param name="c">
        /// channel the data was read from
        /// </param>
        /// <param name="d">
        /// number of bytes read
        /// </param>
        private static unsafe void OnDataReceived(IoChannel c, int d, object e)
        {
            NativeBuffer g = e as NativeBuffer;

            // A read of zero or fewer bytes means the peer closed or the read failed, so the
            // connection is torn down.
            if (d <= 0)
            {
                g.GetTransport().Release();
                g.Free();
                return;
            }

            // l is the number of bytes held before this read.
            var l = RecordBuffer.ReadTotalLength(g.GetHandle());

            // Only the first read is screened, by its first byte, so a stream that is not HTTP
            // gets a bad request before anything more is buffered.
            if ((l == 0) && !StartsWithKnownMethod(g))
            {
                byte[] s = ResponseFactory.CreateBadRequest(StringDecoder.GetString3());

                try
                {
                    // The completion of the bad-request send releases the channel; if the send is
                    // refused or throws, the channel is released here, and the buffer is freed in
                    // every case.
                    if (!SendExtensions.SendAsync(g.GetTransport(), s, null, delegate(IoChannel n, object z, bool x) { n.Release(); }))
                    {
                        g.GetTransport().Release();
                    }
                }
                catch
                {
                    g.GetTransport().Release();
                }
                g.Free();

                return;
            }

            // The new running total is stored before any further read, because BeginReceive reads
            // it to decide where the next bytes land.
            RecordBuffer.WriteHeader(g.GetHandle(), (short)(l + d), 0, 0);

            // Too short yet, read more
            if ((l + d) < 18)
            {
                BeginReceive(g);
                return;
            }

            // Back up so that an end of headers split across two reads is found
            if (l > 0)
            {
                // Backing up by at most 3 bytes leaves l + d unchanged. E.g. l = 100 and d = 50
                // searches 53 bytes from offset 97, so a terminator whose first bytes came in the
                // previous read is still seen.
                int t = Math.Min(l, 3);
                l -= t;
                d += t;
            }

            // m is the head length measured from the search start, or 0 when no end was found.
            var m = PlatformNative.FindHeaderEndPtr(g.GetHandle() + DataOffset + l, d, false);
            if (m == 0)
            {
                // End of headers not found yet, need to receive more data
                if ((l + d) > 5120)
                {
                    // A head still unterminated past 5120 bytes is dropped without a reply;
                    // otherwise the loop reads again.
                    g.GetTransport().Release();
                    g.Free();
                    return;
                }
 
                BeginReceive(g);
                return;
            }

            // We have read enough to start processing, including the http/1.1 end of headers
            m += l;
            // The line above adds l back, so m counts from DataOffset, the form ParseRequest
            // expects; in the example above, a match at 20 becomes 117.
            ProcessRequest(g, m);
        }

        /// <summary>
        /// Starts an asynchronous read into the free part of the buffer
        /// </summary>
        /// <param name="c"> buffer of the connection </param>
        private static unsafe void BeginReceive(NativeBuffer c)
        {
            var d = RecordBuffer.ReadTotalLength(c.GetHandle());
            var e = BufferCapacity - d;
            // The read lands just past the bytes already held, and its length is what remains of
            // BufferCapacity; e.g. 1000 bytes held gives a read of up to 5144 bytes at offset 3048
            // into the handle.
            nint g = (IntPtr)(c.GetHandle() + DataOffset + d);
            // OnDataReceived gets the buffer back as its state object; if the read cannot be
            // started, the connection is released at once.
            if (BufferSendExtensions.ReadPointerWithCallback(c.GetTransport(), g, 0, e, c, OnDataReceived))
            {
                return;
            }

            c.GetTransport().Release();
            c.Free();
        }

        /// <summary>
        /// Parses the request line and the headers
        /// </summary>
        /// <param name="c"> context to fill </param>
        private static unsafe void ParseRequest(PooledContext c, byte* d, int e, int g, ref bool expectsContinue)
        {
            // m is set by ReadLineBytes and is used below as the offset of the header lines within
            // the head.
            var m = 0;
            var s = 0;
            byte[] t = PlatformNative.ReadLineBytes(d + DataOffset, e, ref m);
            // An unreadable request line is a parse failure, which ProcessRequest answers with a
            // bad request.
            if (t == null)
            {
                throw new Exception(StringDecoder.LookupString798());
            }

            // s is the method's length in bytes; the target and the version are cut out of t by
            // position further down.
            s = PlatformNative.GetHttpMethodLength(ref t);

            // No known method
            if (s == 0)
            {
                string v = System.Text.Encoding.Default.GetString(t);
                throw new Exception(StringDecoder.LookupString799() + Environment.NewLine + v);
            }

            // Length of what follows the request line
            var u = e - m;
            // When ReadLineBytes leaves m at 0, the line is taken to end with a two-byte
            // terminator and only 2 bytes are taken to follow, so no header lines are read.
            if (m == 0)
            {
                m = t.Length + 2;
                u = 2;
            }

            int aa = RecordBuffer.ReadTotalLength(d);

            // The running total is kept, and the offset and length of the header section are
            // recorded beside it.
            RecordBuffer.WriteHeader(d, (short)aa, (short)m, (short)u);

            var ab = StringDecoder.GetString3();

            // GET / HTTP/1.1
            // header lines are only read when more than 8 bytes follow
            if (u > 8)
            {
                // aj walks the header lines and ak counts the bytes left; al is a line's length
                // without its terminator, and am is the offset of the colon within the line.
                var aj = d + DataOffset + m;
                var ak = u;
                var al = 0;
                var am = 0;

                // While we have at least 4 characters for header lines, plus
                // we leave another 2 at the end, for potential \r\n\r\n,
                // or \n\n.
                while (ak > 3)
                {
                    // The loop relies on al rather than on the return value: al = 0 means no line
                    // end remains, which ends the scan.
                    FindHeaderLine(aj, ak, out am, out al);

                    // no match
                    if (al == 0)
                    {
                        break;
                    }

                    var an = aj;
                    // Each step skips the line and its two-byte terminator.
                    aj += al + 2;
                    ak -= al + 2;

                    // Actually do some work on the header!
                    if ((al >= 9) && (am != 0) && (am <= (al - 3)))
                    {
                        // Only lines of at least 9 bytes whose colon leaves room for a value are
                        // examined; e.g. a 10-byte line with its colon at 4 passes, since 4 <= 7.
                        // The name's length, am, selects a case. Each case compares the leading
                        // bytes, read as 16-, 32- or 64-bit words, with fixed values, and some
                        // cases accept either of two values for the first word. A mismatch or an
                        // empty value moves on to the next line.
                        var ao = (ushort*)an;
                        var ap = (uint*)an;
                        var aq = (ulong*)an;

                        switch (am)
                        {
                            case 4:
                                if ((*ap != 1953722184) && (*ap != 1953722216))
                                {
                                    continue;
                                }

                                string ar = Marshal.PtrToStringAnsi((IntPtr)(an + am + 1), al - am - 1).Trim();
                                if (string.IsNullOrEmpty(ar))
                                {
                                    continue;
                                }

                                // The value is parsed into the context's host and port, which the
                                // absolute-target check further down compares against.
                                ParseHost(ar, ref c.Host, ref c.Port);

                                continue;
                            case 5:
                                if (((*ap != 1735287122) && (*ap != 1735287154)) || ((ao[2] != 14949) || string.IsNullOrEmpty(Marshal.PtrToStringAnsi((IntPtr)(an + 6), al - 6).Trim())))
                                {
                                    continue;
                                }
                                // Only the presence of a non-empty value is recorded, not the
                                // value itself.
                                c.HasRange = true;
                                continue;
                            case 6:
                                if (((*ap != 1701869637) || (ao[2] != 29795)) || !string.Equals(Marshal.PtrToStringAnsi((IntPtr)(an + 7), al - 7).Trim(), StringDecoder.LookupString800(), StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }

                                // The value matched a looked-up string, ignoring case;
                                // ProcessRequest sends the continue reply once parsing finishes.
                                expectsContinue = true;

                                continue;
                            case 8:
                                if (*aq != 7306930284701509193)
                                {
                                    continue;
                                }

                                string @as = Marshal.PtrToStringAnsi((IntPtr)(an + 9), al - 9).Trim();
                                if (string.IsNullOrEmpty(@as))
                                {
                                    continue;
                                }

                                // Two header cases set ETag, so whichever matching line comes
                                // later in the head wins.
                                c.ETag = ExtractEntityTag(@as);

                                continue;
                            case 10:
                                if ((*aq != 7598807758576447299) || (ao[4] != 28271))
                                {
                                    continue;
                                }

                                ab = Marshal.PtrToStringAnsi((IntPtr)(an + 11), al - 11).Trim();
                                if (string.IsNullOrEmpty(ab))
                                {
                                    continue;
                                }

                                // Kept lower-cased in ab, which the keep-alive decision below
                                // compares with fixed strings.
                                ab = ab.ToLower();
                                continue;
                            case 13:
                                if (((*aq != 3271142128686556745) || (ap[2] != 1668571469)) || (ao[6] != 14952))
                                {
                                    continue;
                                }

                                string at = Marshal.PtrToStringAnsi((IntPtr)(an + 14), al - 14).Trim();
                                if (string.IsNullOrEmpty(at))
                                {
                                    continue;
                                }

                                c.ETag = ExtractEntityTag(at);
                                continue;
                            case 15:
                                if (((*aq != 4984768388655178561) || (aq[1] != 4208453775736660846)) || string.IsNullOrEmpty(Marshal.PtrToStringAnsi((IntPtr)(an + 16), al - 16).Trim()))
                                {
                                    continue;
                                }

                                string au = Marshal.PtrToStringAnsi((IntPtr)(an + 16), al - 16).Trim();
                                if (string.IsNullOrEmpty(au))
                                {
                                    continue;
                                }

                                // AcceptsEncoding decides the flag from the value.
                                c.AcceptsCompression = AcceptsEncoding(au);
                                continue;
                            case 17:
                                if ((*aq != 7379539893622236745) || (aq[1] != 7164779863157794153) || (ao[8] != 14949))
                                {
                                    continue;
                                }

                                string av = Marshal.PtrToStringAnsi((IntPtr)(an + 18), al - 18).Trim();
                                DateTime aw;
                                // An unparseable value leaves Timestamp untouched; a parsed one is
                                // converted to UTC and stored as Unix seconds.
                                if (!string.IsNullOrEmpty(av) && DateTime.TryParse(av, out aw))
                                {
                                    c.Timestamp = PlatformNative.DateTimeToUnixSeconds(aw.ToUniversalTime());
                                }

                                continue;
                        }
                    }
                }
            }

            var ac = StringDecoder.GetString3();
            var ad = StringDecoder.GetString3();
            var ae = StringDecoder.GetString3();

            // Get HttpMethod
            ac = System.Text.Encoding.ASCII.GetString(t, 0, s);

            // Request target: skip the method and one space,
            // drop the trailing space and protocol (9 bytes)
            var af = new byte[(t.Length - (s + 1 + 9))];
            // E.g. for "GET /a?b=1 HTTP/1.1" (19 bytes, s = 3), af holds 19 - 13 = 6 bytes:
            // "/a?b=1".
            Buffer.BlockCopy(t, s + 1, af, 0, af.Length);

            // Split
            var ag = IndexOfQuery(af);
            // Only the first '?' splits the target; everything after it, e.g. "b=1", becomes both
            // the Payload bytes and QueryString.
            if (ag < 0)
            {
                ad = System.Text.Encoding.ASCII.GetString(af);
            }
            else
            {
                ad = System.Text.Encoding.ASCII.GetString(af, 0, ag);
                c.Payload = new byte[af.Length - ag - 1];
                Buffer.BlockCopy(af, ag + 1, c.Payload, 0, c.Payload.Length);
                c.QueryString = System.Text.Encoding.ASCII.GetString(c.Payload);
            }

            // The version is the last 8 bytes of the line, e.g. "HTTP/1.1".
            ae = System.Text.Encoding.ASCII.GetString(t, t.Length - 8, 8);

            if (string.IsNullOrEmpty(ad))
            {
                ad = StringDecoder.GetString16();
            }

            c.Method = ac.ToUpper();
            c.HttpVersion = ae.ToUpper();
            // reusable is set only for three method names from the lookup table.
            c.reusable = ((c.Method == StringDecoder.LookupString801()) || (c.Method == StringDecoder.LookupString802()) || (c.Method == StringDecoder.LookupString803()));

            // Keep-alive starts on unless the manager is stopped or ab equals one string; for one
            // particular version, ab must also equal another string for keep-alive to stay on.
            var ah = !ConnectionManager.Stopped && (ab != StringDecoder.LookupString782());
            if (ah && (c.HttpVersion == StringDecoder.LookupString804()) && (ab != StringDecoder.LookupString805()))
            {
                ah = false;
            }

            if (ah)
            {
                // g is the connection's request count from ServeConnection, and keep-alive ends
                // after 128: g = 128 passes (127 < 128) and g = 129 does not.
                ah = 128 > (g - 1);
            }

            c.KeepAlive = ah;

            if (!string.IsNullOrEmpty(c.QueryString))
            {
                c.QueryString = c.QueryString.Replace(StringDecoder.LookupString806(), StringDecoder.LookupString807());
            }

            // Trimmed before the absolute-target check, which reads characters at fixed indexes.
            c.RawPath = ad.Trim();

            // check if we were passing Host in the path.
            if (c.RawPath.Length >= 12)
            {
                // A target of 12 or more characters with a colon at index 4 or 5, where the
                // separator of a four- or five-letter scheme falls, is treated as absolute. The
                // prefix built from the parsed host is stripped, ignoring case; the port is
                // appended to that prefix unless it is 0 or 80. An empty remainder becomes the
                // fallback path string.
                if ((c.RawPath[4] == ':') || (c.RawPath[5] == ':'))
                {
                    string ax = c.RawPath;
                    if (ax.StartsWith(StringDecoder.GetString16()))
                    {
                        ax = ax.Substring(1);
                    }

                    string ay = StringDecoder.LookupString808() + c.Host + ((c.Port == 0) || (c.Port == 80)
                                            ? StringDecoder.GetString3()
                                            : StringDecoder.LookupString809() + c.Port);
                    if (ax.StartsWith(ay, StringComparison.OrdinalIgnoreCase))
                    {
                        c.RawPath = ax.Substring(ay.Length);
                        if (string.IsNullOrEmpty(c.RawPath))
                        {
                            c.RawPath = StringDecoder.GetString16();
                        }
                    }
                }
            }

            // RequestPath and Path both get the normalised form, while RawPath keeps the target as
            // received after trimming.
            c.RequestPath = ResolvePath(c.RawPath);
            c.Path = c.RequestPath;
        }

        private static void SendContinue(IoChannel c)
        {
            // The reply bytes are built on first use and reused for later connections.
            if (continueBytes == null)
            {
                continueBytes = System.Text.Encoding.ASCII.GetBytes(StringDecoder.LookupString810());
            }

            // A refused send throws, so the failure path in ProcessRequest closes the connection.
            if (!SendExtensions.SendAsync(c, continueBytes))
            {
                throw new Exception(StringDecoder.LookupString811());
            }
        }

        private static unsafe bool StartsWithKnownMethod(NativeBuffer c)
        {
            byte d = c.GetHandle()[DataOffset];

            // Values above 99 are shifted down by 32, which maps lowercase 'd', 'g', 'h', 'o' and
            // 'p' onto the capitals tested below, so a lowercase method also passes.
            if (d > 99)
            {
                d -= 32;
            }

            if ((d == 71) || // G (GET)
                (d == 80) || // P (POST, PATCH, PUT)
                (d == 72) || // H (HEAD)
                (d == 79) || // O (OPTIONS)
                (d == 68))   // (DELETE)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the colon and the length of the next header line
        /// </summary>
        private static unsafe bool FindHeaderLine(byte* c, int d, out int e, out int g)
        {
            // No pos
            e = 0;

            // No length
            g = 0;

            // Empty buffer
            if (((IntPtr)c == IntPtr.Zero) || (d <= 2))
            {
                return false;
            }

            // Skip 2 bytes at start
            for (var l = 2; l < (d - 1); l++)
            {
                // Find :
                if ((e == 0) && (c[l] == ':'))
                {
                    // The first colon at index 2 or later is kept; later colons on the same line
                    // are ignored.
                    e = l;
                }

                // Find \r\n
                if ((c[l] == '\r') && (c[l + 1] == '\n'))
                {
                    g = l;
                    break;
                }

                // Find \r\n ending at this byte
                if ((c[l] == '\n') && (c[l - 1] == '\r'))
                {
                    g = l - 1;
                    break;
                }

                // After the colon, step two bytes at a time
                if (e > 0)
                {
                    // Stepping two bytes at a time can land on the '\n' of a pair whose '\r' was
                    // skipped; the check just above catches that case, so the line end is found at
                    // either parity.
                    l++;
                }
            }

            // Returns true only when both a colon and a line end were found. A line with no colon
            // still reports its length in g, which ParseRequest uses to skip the line.
            return (e > 0) && (g > 0);
        }

        /// <summary>
        /// Finds the start of the query string
        /// </summary>
        /// <param name="c"> request target </param>
        private static int IndexOfQuery(System.Collections.Generic.IList<byte> c)
        {
            // Returns the index of the first '?', or -1 when there is none.
            for (int d = 0; d < c.Count; d++)
            {
                if (c[d] == '?')
                {
                    return d;
                }
            }

            return -1;
        }

        /// <summary>
        /// Determines what is the requested file
        /// </summary>
        /// <param name="c"> path of request </param>
        private static string NormalizePath(string c)
        {
            if (string.IsNullOrEmpty(c))
            {
                return StringDecoder.GetString16();
            }

            // Whether the input ended with the separator is noted before any rewriting, so the
            // result can keep a trailing separator.
            bool d = c.EndsWith(StringDecoder.GetString16());
            c = c.Replace(StringDecoder.LookupString812(), StringDecoder.GetString16());
            // Backslashes become '/' so that they split like forward slashes below.
            while (c.IndexOf('\\') != -1)
            {
                c = c.Replace('\\', '/');
            }

            string[] e = c.Split('/');
            var g = new string[e.Length];
            var l = 0;

            // Segments work as a stack. Empty segments and one fixed segment are skipped, and two
            // fixed segments pop the last kept segment but never below zero. Any segment
            // containing a rejected substring makes the whole result the fallback string used for
            // empty input.
            foreach (string m in e)
            {
                if ((!string.IsNullOrEmpty(m)) && (m != StringDecoder.GetString350()))
                {
                    if ((m == StringDecoder.LookupString813()) ||
                        (m == StringDecoder.LookupString814()))
                    {
                        if (l > 0)
                        {
                            l--;
                        }
                    }
                    else
                    {
                        if (m.IndexOf(StringDecoder.LookupString815()) != -1)
                        {
                            return StringDecoder.GetString16();
                        }

                        g[l] = m;
                        l++;
                    }
                }
            }

            if (l == 0)
            {
                return StringDecoder.GetString16();
            }

            string[] s;
            if (d)
            {
                s = new string[l + 2];
            }
            else
            {
                s = new string[l + 1];
            }

            // Slot 0, and the extra last slot when a trailing separator was seen, stay null, which
            // string.Join treats as empty. The result therefore starts with the separator and may
            // end with one; e.g. kept segments a and b with a trailing separator give separator,
            // a, separator, b, separator.
            Array.Copy(g, 0, s, 1, l);

            return string.Join(StringDecoder.GetString16(), s);
        }

        /// <summary>
        /// Splits a Host header value into name and port
        /// </summary>
        /// <param name="c"> header host </param>
        /// <param name="d"> name like localhost, 127.0.0.1, domain name </param>
        /// <param name="e"> port 80, others </param>
        private static void ParseHost(string c, ref string d, ref int e)
        {
            if (!string.IsNullOrEmpty(c))
            {
                c = c.Trim();
            }

            if (string.IsNullOrEmpty(c))
            {
                return;
            }

            // Without a colon, the whole value is the name and the port becomes 0. E.g.
            // "example:8080" gives the name "example" and port 8080, while a port that is not a
            // number leaves e unchanged.
            if (c.IndexOf(':') == -1)
            {
                d = c;
                e = 0;
                return;
            }

            string[] g = c.Split(':');
            d = g[0].Trim();
            try
            {
                int l = 0;
                if ((g[1].Trim() != StringDecoder.GetString3()) && (int.TryParse(g[1].Trim(), out l)))
                {
                    e = l;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Normalises the request path
        /// </summary>
        /// <param name="c"> request path </param>
        /// <returns> The normalised path </returns>
        private static string ResolvePath(string c)
        {
            return NormalizePath(c);
        }

        /// <summary>
        /// Collects the forwarded client addresses from the headers
        /// </summary>
        /// <param name="c"> Dictionary with headers </param>
        /// <returns> The distinct addresses, joined </returns>
        private static string CollectForwardedAddresses(System.Collections.Generic.Dictionary<string, string> c)
        {
            // Both keys are read through the indexer, so the dictionary must contain them.
            string d = c[StringDecoder.LookupString816()];
            string e = c[StringDecoder.LookupString817()];

            string g = StringDecoder.GetString3();
            if (!string.IsNullOrEmpty(d))
            {
                g = d;
            }

            if (!string.IsNullOrEmpty(e))
            {
                if (g != StringDecoder.GetString3())
                {
                    g += StringDecoder.CachedText401();
                }

                g += e;
            }

            if (g == StringDecoder.GetString3())
            {
                return StringDecoder.GetString3();
            }

            // After two fixed substitutions, the combined text is split on commas. An entry is
            // kept only when it is non-empty, does not equal one excluded string after
            // lower-casing, is recognised by PlatformNative.IsIpAddress and is not already kept,
            // so the order of first appearance is preserved.
            g = g.Replace(StringDecoder.GetString12(), StringDecoder.CachedText401());
            g = g.Replace(StringDecoder.GetString11(), StringDecoder.GetString3());

            string[] l = g.Split(',');
            var m = new System.Collections.Generic.List<string>();
            foreach (string s in l)
            {
                if (((s.ToLower() != StringDecoder.LookupString818())) && (!string.IsNullOrEmpty(s)) && PlatformNative.IsIpAddress(s))
                {
                    if ((m.Count <= 0) || (!m.Contains(s)))
                    {
                        m.Add(s);
                    }
                }
            }

            // When no entry qualifies, the result is the same as when both headers are empty.
            if (m.Count < 1)
            {
                return StringDecoder.GetString3();
            }

            l = new string[m.Count];
            m.CopyTo(l);
            return string.Join(StringDecoder.CachedText401(), l);
        }

        /// <summary>
        /// Returns the entity tag without its prefix up to the first slash and without quotes
        /// </summary>
        /// <param name="c"> header value </param>
        /// <returns> The bare tag </returns>
        private static string ExtractEntityTag(string c)
        {
            if (string.IsNullOrEmpty(c))
            {
                return StringDecoder.GetString3();
            }

            c = c.Trim();
            string d = c;
            // Everything up to and including the first '/' is dropped before the quotes are
            // trimmed; e.g. W/"abc" yields abc.
            int e = d.IndexOf('/');
            if (e != -1)
            {
                d = d.Substring(e + 1);
            }

            d = d.Trim();
            d = d.Trim('"');
            return d;
        }

        /// <summary>
        /// Checks whether the client accepts the supported content coding
        /// </summary>
        /// <param name="c"> "Accept-Encoding" header value </param>
        /// <returns> true if the coding is listed and not refused </returns>
        private static bool AcceptsEncoding(string c)
        {
            if (string.IsNullOrEmpty(c))
            {
                return false;
            }

            c = c.Trim();

            // several codings may be listed
            string[] d = c.Split(',');
            // The first listed coding that matches the looked-up name decides the result: with no
            // parameter it is accepted, and with one it is accepted unless that parameter equals a
            // refusal string. Only the first parameter is checked, and later entries are not
            // looked at.
            foreach (string e in d)
            {
                string[] g = e.Trim().Split(';');
                bool l = (g[0].ToLower().Trim() == StringDecoder.LookupString819());
                bool m = ((g.Length < 2) || (g[1].Trim() != StringDecoder.LookupString820()));

                if (l)
                {
                    return m;
                }
            }

            return false;
        }
    }
}
