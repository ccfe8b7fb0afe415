/*
 * Accepts incoming sockets, decides for each one whether to refuse, reject or serve it, and hands
 * served sockets to RequestProcessor wrapped in an IoChannel and a NativeBuffer. Start installs
 * OnAccept with Clock, adds a watch for each slot and hooks two tick callbacks, so accepting and
 * timer work only begin after Start. Stop sets both shutdown flags, so later accepts from
 * addresses HitTracker does not flag are closed at once. Read completions come back through the
 * delegate from CreateCallback, and ServeConnection then either parses a request already in the
 * buffer or starts a fresh read. A cached clock, refreshed on each tick, stamps the time of the
 * last activity.
 */
namespace FileServer
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Web;

    using App.Native;

    using App.Configuration;

    using App.Resources;

    #endregion

    internal static class ConnectionManager
    {
        /// <summary>
        /// Set by Stop and cleared by Start; it is volatile so that a write is seen by other
        /// threads that read it in OnAccept.
        /// </summary>
        private static volatile bool shuttingDown;
        /// <summary>
        /// Also read by RequestProcessor.ParseRequest, where a set flag turns keep-alive off for
        /// every request parsed afterwards.
        /// </summary>
        public static bool Stopped;
        private static readonly byte[] reserved;
        /// <summary>
        /// Ceiling on Clock.ActiveHandles; once the count goes above it, new connections are closed
        /// as soon as they are accepted.
        /// </summary>
        public static readonly long MaxConnections;
        /// <summary>
        /// Seconds value taken from the cached clock at the most recent accept or read completion.
        /// </summary>
        private static long lastActivity;
        /// <summary>
        /// Cached seconds, set from PlatformNative at type initialisation and from Clock.Seconds on
        /// each tick, so readers need no native call.
        /// </summary>
        private static long clockSeconds;

        static ConnectionManager()
        {
            reserved = new byte[8];
            // Leaves 128 descriptors of headroom below the process open-file limit, then caps the
            // result; e.g. a limit of 1024 gives 896, and a limit of 65536 gives 65408, which is
            // capped to 9800.
            MaxConnections = PlatformNative.GetMaxOpenFiles() - 128;
            if (MaxConnections > 9800)
            {
                MaxConnections = 9800;
            }

            // Both timestamps start at the current time, so GetLastActivity reports the start time
            // rather than zero before any connection arrives.
            SetClockSeconds(PlatformNative.GetUnixTimeSeconds());
            SetLastActivity(PlatformNative.GetUnixTimeSeconds());
        }

        public static void Start(List<ServerDefaults.RequestSlot> slots)
        {
            // The handler is installed before any watch is added, so no watch exists without a
            // handler in place.
            Clock.SetHandler(OnAccept);

            foreach (ServerDefaults.RequestSlot slot in slots)
            {
                Clock.AddWatch(slot.Id, slot.Secure);
            }

            // The flags are reset here, so a manager stopped earlier can be started again.
            shuttingDown = false;
            Stopped = false;
            // OnTimer refreshes the cached clock, and HitTracker.Decay is run on the same ticks.
            Clock.AddTickCallback(OnTimer);
            Clock.AddTickCallback(HitTracker.Decay);
        }

        public static void Stop()
        {
            Stopped = true;
            shuttingDown = true;
            Clock.Stop();
        }

        /// <summary>
        /// Continues a connection after a read completes: it checks the channel, bumps the counter
        /// that ParseRequest uses to limit keep-alive, and then either parses headers already in
        /// the buffer or starts a new receive.
        /// </summary>
        public static unsafe void ServeConnection(NativeBuffer c)
        {
            if (c == null)
            {
                throw new ArgumentNullException();
            }

            IoChannel d = c.GetTransport();
            if (d == null)
            {
                throw new Exception(StringDecoder.LookupString821());
            }

            // A closed channel or a missing native buffer ends the connection; descriptors 0 to 2,
            // the standard streams, are not released.
            if (!d.IsOpen() || ((IntPtr)c.GetHandle() == IntPtr.Zero))
            {
                c.Free();
                if (d.Descriptor() > 2)
                {
                    d.Release();
                }

                return;
            }

            // Only a buffer marked released is reused; otherwise the buffer and the channel are
            // both dropped.
            if (!c.released)
            {
                c.Free();
                d.Release();
                return;
            }

            // Counts the requests served on this connection; ParseRequest turns keep-alive off
            // once the count passes 128.
            c.ReservedBytes++;
            // TrimConsumed yields the bytes left after the previous request. 18 is the same
            // minimum that OnDataReceived needs before it searches for the end of headers. When
            // the end is found, the next request is parsed straight from the buffer with no
            // further read.
            var e = RecordBuffer.TrimConsumed(c.GetHandle());
            if (e >= 18)
            {
                e = PlatformNative.FindHeaderEndPtr(c.GetHandle() + RecordBuffer.DataOffset, e, false);
                if (e > 0)
                {
                    RequestProcessor.ProcessRequest(c, e);
                    return;
                }
            }

            bool g = false;
            PosixApi.GetNonBlocking(d.Descriptor(), ref g);
            if (g)
            {
                PosixApi.SetBlocking(d.Descriptor(), false);
            }

            // No complete request is buffered, so Process starts a new receive through
            // BeginReceive.
            RequestProcessor.Process(c);
        }

        /// <summary>
        /// Runs for each accepted descriptor c, with its TLS flag and the peer's address and port.
        /// </summary>
        private static void OnAccept(int c, bool isTls, uint address, ushort port, bool l)
        {
            SetLastActivity(GetClockSeconds());

            // An address flagged by HitTracker gets a logged, one-off forbidden reply: up to 8000
            // bytes of its request are read once into a scratch buffer, then the reply is sent and
            // the socket is shut down and closed.
            if (HitTracker.IsHot(address))
            {
                ServerHost.Log(string.Format(StringDecoder.LookupString822(), PlatformNative.UintToIPv4String(address)));
                PosixApi.SetNoDelay(c, true);
                if (PosixApi.SetBlocking(c, false) < 0)
                {
                    PosixApi.Shutdown(c, 2);
                    PosixApi.Close(c);
                    return;
                }

                var s = new byte[8000];
                var t = 0;
                PosixApi.Read(c, s, 0, s.Length, ref t);
                var u = ResponseFactory.CreateForbidden();
                PosixApi.Send(c, u, 0, u.Length);
                PosixApi.Shutdown(c, 0);
                PosixApi.Close(c);
                return;
            }

            // Connections are refused while stopping or when over the limit; going over
            // MaxConnections also switches the host into debug mode.
            if (shuttingDown || Stopped || (Clock.ActiveHandles > MaxConnections))
            {
                PosixApi.Shutdown(c, 2);
                PosixApi.Close(c);
                if (Clock.ActiveHandles > MaxConnections)
                {
                    ServerHost.SetDebug(true);
                }

                return;
            }

            IoChannel clientSocket = null;
            NativeBuffer clientContext = null;

            try
            {
                PosixApi.SetNoDelay(c, true);
                // TLS connections go to PendingRequest. Its callback builds the channel and buffer
                // only when a TLS handle was produced, and returns at once otherwise.
                if (isTls)
                {
                    var pending = new PendingRequest(delegate(PendingRequest p)
                    {
                        if (p.SslHandle == IntPtr.Zero)
                        {
                            return;
                        }

                        clientSocket = new IoChannel(p.Descriptor, p.SslHandle, p.RemoteAddress, p.RemotePort);
                        clientContext = new NativeBuffer(clientSocket);
                        RequestProcessor.Process(clientContext);
                    });

                    pending.Descriptor = c;
                    pending.RemoteAddress = address;
                    pending.RemotePort = port;
                    pending.Accept();
                    return;
                }

                PosixApi.SetBlocking(c, false);
                PosixApi.SetSendTimeout(c, 9000);
                PosixApi.SetReceiveTimeout(c, 12000);
                // From here on the channel owns c, so the catch block releases the channel instead
                // of closing c directly.
                clientSocket = new IoChannel(c, IntPtr.Zero, address, port);
                clientContext = new NativeBuffer(clientSocket);
                RequestProcessor.Process(clientContext);
            }
            catch (Exception aa)
            {
                // Cleanup depends on how far setup got: a channel that was created owns the
                // descriptor and is released; before that point, the raw descriptor is shut down
                // and closed here. The failure is logged in both cases.
                if (clientContext != null)
                {
                    clientContext.Free();
                }

                if (clientSocket != null)
                {
                    clientSocket.Release();
                    ServerHost.Log(StringDecoder.LookupString823() + aa);
                }
                else
                {
                    PosixApi.Shutdown(c, 2);
                    PosixApi.Close(c);
                    ServerHost.Log(StringDecoder.LookupString823() + aa);
                }
            }
        }

        /// <summary>
        /// Exposes OnReadCompleted as a CompletionCallback for code that starts reads on a
        /// connection.
        /// </summary>
        public static CompletionCallback CreateCallback()
        {
            return OnReadCompleted;
        }

        /// <summary>
        /// Completion for a read: d carries the connection's NativeBuffer and e signals failure. A
        /// missing buffer or channel, or a failure, releases whatever exists; otherwise a released
        /// buffer carries on in ServeConnection.
        /// </summary>
        private static void OnReadCompleted(IoChannel c, object d, bool e)
        {
            SetLastActivity(GetClockSeconds());
            NativeBuffer g = d as NativeBuffer;
            if ((g == null) || e || (c == null))
            {
                if (c != null)
                {
                    c.Release();
                }

                if (g != null)
                {
                    g.Free();
                }

                return;
            }

            if (g.released)
            {
                ServeConnection(g);
            }
            else
            {
                c.Release();
                g.Free();
            }
        }

        public static void SendErrorMessage(IoChannel c, string d)
        {
            var e = new Exception(d);
            SendErrorReport(c, e);
        }

        /// <summary>
        /// Builds a text report from fixed lookup strings, the current UTC time, a line naming the
        /// platform and the exception text, then encodes it as UTF-8 and sends it with SendAsync.
        /// </summary>
        public static void SendErrorReport(IoChannel c, Exception d)
        {
            var e = new StringBuilder();

            var g = DateTime.Now;
            g = g.ToUniversalTime();
            var l = g.ToString(StringDecoder.CachedText531());
            var m = string.Format(StringDecoder.LookupString824(), StringDecoder.CachedText508(), StringDecoder.CachedText509(), PlatformNative.GetPlatformName());

            e.Append(StringDecoder.LookupString825());
            e.AppendFormat(StringDecoder.LookupString826(), l);
            e.Append(StringDecoder.LookupString827());
            e.Append(StringDecoder.LookupString828());
            e.AppendFormat(StringDecoder.LookupString829(), m);
            e.Append(StringDecoder.LookupString830());
            e.AppendFormat(StringDecoder.LookupString831(), d);

            byte[] s = Encoding.UTF8.GetBytes(e.ToString());
            SendExtensions.SendAsync(c, s);
        }

        public static long GetLastActivity()
        {
            return lastActivity;
        }

        private static void SetLastActivity(long c)
        {
            lastActivity = c;
        }

        public static long GetClockSeconds()
        {
            return clockSeconds;
        }

        private static void SetClockSeconds(long c)
        {
            clockSeconds = c;
        }

        internal static void OnStatus(string c)
        {
        }

        /// <summary>
        /// Tick callback: refreshes the cached seconds, then ticks the host.
        /// </summary>
        private static void OnTimer(object c)
        {
            SetClockSeconds(Clock.Seconds);
            ServerHost.Tick();
        }
    }
}
