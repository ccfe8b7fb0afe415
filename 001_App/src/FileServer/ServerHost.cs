/*
 * Runs the worker side of the server. Initialize reads the main settings file. Start then watches
 * the control socket, registers one RequestFilter per site configuration file and starts
 * ConnectionManager, and Shutdown undoes this under stopLock. The parent drives the worker through
 * framed commands that OnControlMessage reads, which unload or reload a site, report statistics or
 * request a stop. Site engines are built by CreateEngine and dropped either by RemoveSite or by
 * the broker's unload callback RebindEngine, all serialised by engineLock. Error lines pass a
 * global rate limit into a per-site 32 KB PageBuffer, which a pool thread sends over
 * ControlSocketClient once it is full or stale.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Mono.Unix.Native;
using System.Reflection;
using App.Native;
using App.Configuration;
using App.Resources;

namespace FileServer
{
    internal static class ServerHost
    {
        /// <summary>
        /// Wires the shared services before any member is used. Resource-cache changes and PosixApi
        /// log output go to the control client as text. The broker gets RebindEngine as its unload
        /// callback, Log for system log lines and the shared RequestRegistry. helper is already set
        /// here because static field initializers run before this body. Debug mode starts off.
        /// </summary>
        static ServerHost()
        {
            controlClient = new ControlSocketClient();
            ResourceCache.Changed = new ResourceCache.ChangedHandler(controlClient.SendText);

            broker = new jxHost.AspxRequestBroker(
                new jxHost.HostUnloadCallback(RebindEngine),
                new jxHost.WriteSysLogCallback(Log),
                helper);

            PosixApi.LogHandler = new Action<string>(Log);

            SetDebug(false);
        }
        /// <summary>
        /// Error log buffer for one site. UsedBytes counts the filled prefix of Data, and
        /// LastFlushTicks holds the Unix time in milliseconds of the last flush, which AppendLog
        /// uses for its 30-second age check.
        /// </summary>
        private class PageBuffer
        {
            public int UsedBytes;
            public byte[] Data = new byte[32768];
            public long LastFlushTicks = PlatformNative.GetUnixTimeMillis();
        }


        /// <summary>
        /// Unix seconds at which Start finished. It is 0 before that and after Shutdown, which
        /// keeps CheckParent from acting.
        /// </summary>
        private static long startTime = 0;
        private static ControlSocketClient controlClient;
        /// <summary>
        /// Parent process id passed to Initialize. CheckParent stops the worker once getppid no
        /// longer returns it.
        /// </summary>
        private static int parentPid = 0;
        private static bool stopping = false;
        private static bool running = false;
        /// <summary>
        /// Slot list handed to ConnectionManager.Start. Initialize casts it from object, so an
        /// argument of another type throws there.
        /// </summary>
        internal static List<ServerDefaults.RequestSlot> modules = null;
        /// <summary>
        /// Descriptor of the control socket to the parent. 0 means it is closed or was never set.
        /// </summary>
        private static int controlFd = 0;
        /// <summary>
        /// Initialize replaces this with an absolute path ending in a directory separator.
        /// </summary>
        private static string configDirectory = StringDecoder.GetString3();
        internal static RequestRegistry helper = new RequestRegistry();
        private static readonly jxHost.IAspxRequestBroker broker;

        private static int maxRequests = 0;
        private static bool debug = false;
        /// <summary>
        /// stopLock serialises Shutdown. siteLock covers loading and removing sites together with
        /// their logBuffers entries. engineLock covers creating, unloading and detaching engines.
        /// </summary>
        private static readonly object stopLock = new object();
        private static readonly object siteLock = new object();
        private static readonly object engineLock = new object();
        /// <summary>
        /// Keyed by site name. LoadSite adds an entry only for sites whose config.Enabled is
        /// false, so AppendLog drops lines for every other site.
        /// </summary>
        private static Dictionary<string, PageBuffer> logBuffers = new Dictionary<string, PageBuffer>();
        /// <summary>
        /// Start of the current rate window in Unix milliseconds, and the number of lines LogError
        /// accepted inside that window.
        /// </summary>
        private static long rateWindowStart = PlatformNative.GetUnixTimeMillis();
        private static int rateCount = 0;
        /// <summary>
        /// Reference values for the spacing checks in Tick and CheckParent, compared against
        /// ConnectionManager.GetClockSeconds.
        /// </summary>
        private static long lastTick = PlatformNative.GetUnixTimeSeconds();
        private static long lastCleanup = PlatformNative.GetUnixTimeSeconds();


        public static bool IsStopping() => stopping;
        private static void SetStopping(bool value) => stopping = value;


        public static bool IsRunning() => running;
        private static void SetRunning(bool value) => running = value;

        internal static int MaxRequests() => maxRequests;
        private static void SetMaxRequests(int value) => maxRequests = value;

        internal static bool IsDebug() => debug;
        internal static void SetDebug(bool value) => debug = value;



        /// <summary>
        /// Must run before Start. It stores parentId as the parent pid, controlDescriptor as the
        /// control descriptor and slots as the slot list. It makes the control socket non-blocking,
        /// so reads there return EAGAIN instead of waiting. It then parses the settings file that
        /// lies in the executable's directory.
        /// </summary>
        public static void Initialize(int parentId, int controlDescriptor, object slots)
        {
            parentPid = parentId;
            modules = (List<ServerDefaults.RequestSlot>)slots;
            controlFd = controlDescriptor;

            PosixApi.SetBlocking(controlFd, false);
            SetStopping(false);


            using (FileStream stream = File.Open(System.IO.Path.Combine(PlatformNative.GetExecutableDirectory(), StringDecoder.CachedText484()), FileMode.Open, FileAccess.Read))
            {
                Dictionary<string, List<string>> settings = ConfigParser.ParseStream(stream);



                // The configuration directory is required, and a missing value aborts Initialize.
                // A value that does not start with the prefix from StringDecoder.GetString16 is
                // taken relative to the executable's directory. GetFullPath then normalises it,
                // and a trailing separator is added so Path.Combine in LoadSite can append bare
                // file names.
                string directory = ConfigParser.GetValue(settings, StringDecoder.CachedText485());
                if (string.IsNullOrEmpty(directory)) { throw new Exception(StringDecoder.CachedText486()); }
                if (!directory.StartsWith(StringDecoder.GetString16())) { directory = System.IO.Path.Combine(PlatformNative.GetExecutableDirectory(), directory); }
                directory = System.IO.Path.GetFullPath(directory);

                if (!directory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) { directory += System.IO.Path.DirectorySeparatorChar.ToString(); }
                configDirectory = directory;

                string certificateFile = ConfigParser.GetValue(settings, StringDecoder.CachedText487());
                string keyFile = ConfigParser.GetValue(settings, StringDecoder.CachedText488());
                string chainFile = ConfigParser.GetValue(settings, StringDecoder.CachedText489());
                string cipherList = ConfigParser.GetValue(settings, StringDecoder.CachedText490());
                try
                {
                    // A TLS server context is created only when both a certificate and a key are
                    // given. A failure is logged and startup continues.
                    if (!String.IsNullOrEmpty(certificateFile) && !string.IsNullOrEmpty(keyFile)) { OpenSslNative.CreateServerContext(certificateFile, keyFile, chainFile, new string[] { StringDecoder.GetString347() }, cipherList); }
                }
                catch (Exception aj) { Log(StringDecoder.CachedText491() + aj.Message); }



                // The limit comes from the first key, or from the second key when the first is
                // empty, and is clamped to 0..2000. For example, 5000 becomes 2000 and -3 becomes
                // 0. Text that does not parse leaves maxRequests at its current value, which is 0
                // by default.
                string limitText = ConfigParser.GetValue(settings, StringDecoder.CachedText492());
                if (string.IsNullOrEmpty(limitText)) { limitText = ConfigParser.GetValue(settings, StringDecoder.CachedText493()); }
                int limit = 0;
                if ((!string.IsNullOrEmpty(limitText)) && int.TryParse(limitText, out limit))
                {
                    SetMaxRequests(limit);
                    if (MaxRequests() < 0) { SetMaxRequests(0); }
                    if (MaxRequests() > 2000) { SetMaxRequests(2000); }
                }





            }
        }
        /// <summary>
        /// Returns at once if the worker is already running. The control watcher is registered
        /// before the sites are read. With no site file at all, the control socket is closed and
        /// zeroed before the exception, so no later step uses it. Otherwise the registry is
        /// cleared, every site is loaded and connections are started. Only after that is the user
        /// switched, so all of the above runs under the starting account. OnControlMessage ignores
        /// callbacks until running is set at the end.
        /// </summary>
        public static bool Start(string userName) // web服务器启动运行
        {
            if (IsRunning()) { return true; }
            Clock.WatchRead(controlFd, new IoCallback(OnControlMessage));
            SiteConfigReader reader = new SiteConfigReader(configDirectory);
            if (reader.Count() < 1) { PosixApi.Shutdown(controlFd, 2); PosixApi.Close(controlFd); controlFd = 0; throw new Exception(StringDecoder.CachedText494()); }
            EngineRegistry.DisposeAll();
            for (int i = 0; i < reader.Count(); i++)
            {
                LoadSite(reader.FileNames()[i]);
                // Yields the thread between sites.
                Thread.Sleep(0);
            }
            ConnectionManager.Start(modules);

            if (!string.IsNullOrEmpty(userName)) { Daemonizer.TrySwitchUser(userName, true); }

            startTime = PlatformNative.GetUnixTimeSeconds();
            SetRunning(true);
            SetStopping(false);
            return IsRunning();
        }
        /// <summary>
        /// Stops without waiting for pending work.
        /// </summary>
        public static void Stop() // web服务器停止运行
        {
            Shutdown(false);
        }
        /// <summary>
        /// The unlocked checks skip the lock when there is nothing to do. They are repeated inside
        /// the lock because another thread may have begun or finished a stop in between.
        /// ConnectionManager.Stopped is set before taking the lock, so the connection layer sees
        /// the stop at once.
        /// </summary>
        public static void Shutdown(bool waitForWorkers)
        {
            if (!IsRunning()) { return; }
            if (IsStopping()) { return; }

            ConnectionManager.Stopped = true;
            lock (stopLock)
            {
                if (!IsRunning()) { return; }
                if (IsStopping()) { return; }
                SetStopping(true);

                Clock.DisposeWatchers();
                try
                {
                    if (waitForWorkers)
                    {
                        // Waits 1 s, then checks up to 120 times at 990 ms intervals. That allows
                        // roughly 120 s in all for Clock.ActiveHandles to drop below 1.
                        Thread.Sleep(1000);
                        for (int i = 0; i < 120; i++)
                        {
                            Thread.Sleep(990);
                            if (Clock.ActiveHandles < 1) { break; }
                        }
                    }

                    // The control socket is closed before connections and engines are torn down.
                    if (controlFd != 0)
                    {
                        PosixApi.Shutdown(controlFd, 2);
                        PosixApi.Close(controlFd);
                        controlFd = 0;
                    }



                    ConnectionManager.Stop();
                    UnloadAllEngines();
                    EngineRegistry.DisposeAll();
                    ProcessCleanup.Run();
                }
                catch (ThreadAbortException) { Thread.ResetAbort(); }
                catch (Exception) { }
                finally
                {
                    // Clears the start time and the running flag, signals the own process with
                    // SIGUSR1, and clears stopping last so a later Start or Shutdown can pass its
                    // checks again.
                    startTime = 0;
                    SetRunning(false);
                    Syscall.kill(Syscall.getpid(), Signum.SIGUSR1);
                    SetStopping(false);
                }
            }
        }
        /// <summary>
        /// Removes the site before loading it, because LoadSite returns early while the old entry
        /// is still registered; the configuration file is therefore read anew.
        /// </summary>
        static void ReloadSite(string siteName)
        {
            RemoveSite(siteName);
            LoadSite(siteName);
            Log(string.Format(StringDecoder.CachedText495(), siteName));
        }
        static void UnloadSite(string siteName)
        {
            RemoveSite(siteName);
            Log(string.Format(StringDecoder.CachedText496(), siteName));
        }
        /// <summary>
        /// A missing file is logged and skipped. Under siteLock, a name that is already registered
        /// (compared without case) is ignored. Only the RequestFilter is registered here; its
        /// engine is left to CreateEngine.
        /// </summary>
        static void LoadSite(string siteName)
        {
            string configFile = System.IO.Path.Combine(configDirectory, siteName);
            if (!File.Exists(configFile)) { Log(StringDecoder.CachedText497() + configFile); return; }

            lock (siteLock)
            {
                if (EngineRegistry.Contains(siteName)) { return; }
                SiteConfig config = new SiteConfig(configFile);
                EngineRegistry.Add(new RequestFilter(config));
                if (!config.Enabled)
                {
                    if (!logBuffers.ContainsKey(siteName))
                    {
                        PageBuffer buffer = new PageBuffer();
                        logBuffers.Add(siteName, buffer);
                    }
                }



            }
        }
        /// <summary>
        /// Asks the engine to unload, then polls up to 50 × 100 ms = 5 s for the engine to be
        /// cleared. RebindEngine clears it when the broker calls back, and it takes engineLock
        /// rather than siteLock, so it can run while this method waits. If the engine is still set
        /// afterwards, it is dropped here and the site's sessions are closed. The registry entry
        /// and the log buffer go last.
        /// </summary>
        static void RemoveSite(string siteName)
        {

            lock (siteLock)
            {
                if (string.IsNullOrEmpty(configDirectory)) { return; }

                RequestFilter host = EngineRegistry.FindHost(siteName);
                if (host == null) { return; }
                if (host.Engine != null)
                {
                    host.Engine.UnloadAspxHost();
                }
                for (int i = 0; (host.Engine != null) && (i < 50); i++) { Thread.Sleep(100); }
                if (host.Engine != null)
                {
                    host.Engine = null;
                    helper.CloseSessions(siteName);
                }
                EngineRegistry.Remove(siteName);
                if (logBuffers.ContainsKey(siteName))
                {
                    logBuffers.Remove(siteName);
                }

            }
        }
        /// <summary>
        /// Builds a site's engine at most once, under engineLock. The engine is created with the
        /// site's name, site root, physical root and the shared broker. It is given the clock's
        /// time address and the site banner, and is stored on the host only after these steps
        /// succeed. A failure is logged, leaves the host without an engine and is rethrown to the
        /// caller.
        /// </summary>
        internal static unsafe void CreateEngine(RequestFilter host)
        {
            lock (engineLock)
            {
                if (host.Engine != null) // host只建立1次，如果之前加载过，这里就不再加载
                {
                    return;
                }

                try
                {
                    jxHost.IAspxEngine engine = jxAspx.Aspx.CreateAspxEngine(host.AppNameValue, host.SiteRootValue, host.PhysicalRootValue, broker);

                    engine.SetTimeAddress((long)Clock.Counter);
                    engine.OwinInit(host.Config.Banner);
                    host.Engine = engine;

                    Log(string.Format(StringDecoder.CachedText498(), host.AppNameValue));
                }
                catch (Exception error)
                {
                    Log(string.Format(StringDecoder.CachedText499(), host.AppNameValue, System.Environment.NewLine, error.Message));
                    host.Engine = null;
                    throw error;
                }
            }
        }

        /// <summary>
        /// Called by Shutdown. For each host with an engine, it unloads the engine under engineLock
        /// and ignores failures. It then waits up to 50 × 20 ms = 1 s for the unload callback, and
        /// clears the engine whether or not that callback arrived.
        /// </summary>
        private static void UnloadAllEngines()
        {
            if (EngineRegistry.EngineCount() < 1) { return; }
            ArrayList hostList = EngineRegistry.Hosts();
            for (int i = 0; i < hostList.Count; i++)
            {
                RequestFilter host = (RequestFilter)hostList[i];
                if (host.Engine != null)
                {
                    try
                    {
                        lock (engineLock)
                        {
                            host.Engine.UnloadAspxHost();
                        }
                    }
                    catch { }
                    for (int j = 0; (j < 50) && (host.Engine != null); j++) { Thread.Sleep(20); }
                    host.Engine = null;
                }
            }
        }

        /// <summary>
        /// Unload callback from the broker. It does nothing while stopping or when not running. For
        /// an unknown site, or a host that has no engine, it only closes that site's sessions.
        /// Otherwise it detaches the engine and stores the handles on the host; because Engine() is
        /// then null, the next CreateEngine builds a new engine.
        /// </summary>
        internal static void RebindEngine(string siteName, int hostKey, List<System.IntPtr> handles)
        {
            lock (engineLock)
            {
                if (IsStopping())
                {
                    return;
                }
                if (!IsRunning())
                {
                    return;
                }
                RequestFilter host = EngineRegistry.FindHost(siteName);
                if (host == null || host.Engine == null) { helper.CloseSessions(siteName); return; }

                host.Engine = null;
                host.AddPendingHandles(handles);
                _ = host.HostKey;

                Log(string.Format(StringDecoder.CachedText500(), siteName));
            }

        }
        /// <summary>
        /// Clock calls this when the control socket is ready. Low means data is waiting. A frame
        /// has a 4-byte header: bit 0x80 of byte 0 marks a command, byte 2 must be 0, and byte 3
        /// selects the command. The body follows the header.
        /// </summary>
        private static void OnControlMessage(IoResult result)
        {
            if (IsStopping()) { return; } // remove myself from loop
            if (!IsRunning()) { return; } // remove invalid handler from loop
            if (result == IoResult.Low)
            {
                byte[] header = new byte[4];
                if (!ReadExact(header))
                {
                    WorkerHost.RequestStop(); return;
                }
                // The length is 15 bits taken from the low 7 bits of byte 0 and all of byte 1, and
                // it includes the header. For example, bytes 0x81 0x02 give (1 << 8) + 2 = 258, so
                // 254 body bytes follow.
                int length = ((header[0] & 0x7F) << 8) + header[1];

                // Lengths below 4 would give a negative body size, so frames shorter than 4 or
                // longer than 32000 bytes are rejected.
                if (((header[0] & 0x80) == 0x80) && (length >= 4) && (length <= 32000) && (header[2] == 0)) // 2020-03-11 命令长度最小为 4
                {
                    byte[] body = new byte[length - 4];
                    if (!ReadExact(body))
                    {
                        WorkerHost.RequestStop(); return;
                    }

                    // Site names are decoded with Encoding.Default. Reload errors are swallowed.
                    // The stop command returns without rewatching the socket. An unknown command
                    // is read and ignored.
                    switch ((ServerDefaults.ProcessFlags)header[3])
                    {
                        case ServerDefaults.ProcessFlags.BitTwo:
                            {
                                string siteName = Encoding.Default.GetString(body);
                                UnloadSite(siteName);
                                break;
                            }
                        case ServerDefaults.ProcessFlags.BitFour:
                            {
                                string siteName = Encoding.Default.GetString(body);
                                try { ReloadSite(siteName); }
                                catch { }
                                break;
                            }
                        case ServerDefaults.ProcessFlags.BitOneTwentyEight:
                            {
                                WorkerHost.RequestStop();
                                return;
                            }
                        case ServerDefaults.ProcessFlags.BitSixtyFour:
                            {
                                SendStats();
                                break;
                            }
                    }
                }
                else
                {
                    // On an invalid header, one non-blocking read of up to 16000 bytes drains the
                    // socket. End of stream, or any error other than EAGAIN or EINTR, stops the
                    // worker.
                    byte[] discard = new byte[16000];
                    unsafe
                    {
                        fixed (byte* discardPtr = discard)
                        {
                            long count = Syscall.read(controlFd, discardPtr, (ulong)(discard.Length));
                            if (count == 0) { WorkerHost.RequestStop(); return; }
                            if (count < 0) { Errno error = Stdlib.GetLastError(); switch (error) { case Errno.EAGAIN: case Errno.EINTR: { break; } default: { if (error != Errno.EAGAIN) { WorkerHost.RequestStop(); return; } break; } } }
                        }
                    }
                }
            }

            // The watch is registered again after every callback. If that fails, the worker stops.
            if (result == IoResult.Reverse) { WorkerHost.RequestStop(); return; }
            if (!Clock.WatchRead(controlFd, new IoCallback(OnControlMessage))) { WorkerHost.RequestStop(); }

        }
        /// <summary>
        /// Fills the whole buffer; null or empty counts as success. End of stream returns false.
        /// EINTR, EAGAIN, EWOULDBLOCK or a zero errno is retried after 1 ms, up to 300 retries
        /// across the whole read. Any other error returns false, and every caller then requests a
        /// stop.
        /// </summary>
        private static unsafe bool ReadExact(byte[] buffer)
        {
            if (buffer == null) { return true; }
            if (buffer.Length == 0) { return true; }
            fixed (byte* bufferPtr = buffer)
            {
                int retries = 0;
                for (int offset = 0, total = buffer.Length, done = 0; done < total;)
                {
                    long count = Syscall.read(controlFd, bufferPtr + offset, (ulong)(total - done));
                    if (count == 0) { return false; }
                    if (count < 0) { Errno error = Stdlib.GetLastError(); if (((error == 0) || (error == Errno.EINTR) || (error == Errno.EWOULDBLOCK) || (error == Errno.EAGAIN)) && (retries++ < 300)) { Thread.Sleep(1); continue; } return false; }
                    offset += (int)count;
                    done += (int)count;
                }
            }
            return true;
        }

        /// <summary>
        /// Replies with a 16-byte frame in the same header format: 128, length 16, 0 and command
        /// 64. It carries three ints: memory in MB, CPU seconds, and 1 or 0 for debug mode.
        /// </summary>
        private static unsafe void SendStats()
        {
            byte[] packet = new byte[16]; packet[0] = 128; packet[1] = (byte)packet.Length; packet[2] = 0; packet[3] = 64;
            // The ints at offsets 4, 8 and 12 are written in native byte order through the pinned
            // pointer.
            fixed (byte* packetPtr = packet)
            {
                *(int*)(packetPtr + 4) = ProcessStats.MemoryMb();
                *(int*)(packetPtr + 8) = ProcessStats.CpuSeconds();
                *(int*)(packetPtr + 12) = IsDebug() ? 1 : 0;

                long count;
                Errno error;
                do
                {
                    count = Syscall.write(controlFd, packetPtr, (ulong)(packet.Length));
                    if (count >= 0) { break; }
                    error = Stdlib.GetLastError();
                } while ((error == Errno.EAGAIN) || (error == Errno.EINTR));
                // EAGAIN and EINTR are retried above. Any other write that does not send all 16
                // bytes is logged with its count and stops the worker.
                if ((count == 0) || (count != packet.Length))
                {
                    Log(string.Format(StringDecoder.CachedText501(), count));
                    WorkerHost.RequestStop();
                    return;
                }
            }

        }

        /// <summary>
        /// A single rate limit is shared by all sites. The window resets after 3000 ms. Past its
        /// first 100 ms, a line is dropped when the accepted rate exceeds 1000 per second. For
        /// example, 1500 lines after 1200 ms gives 1500 × 1000 / 1200 = 1250, so the line is
        /// dropped. Dropped lines are not counted.
        /// </summary>
        internal static void LogError(string siteName, string method, string client, string status, string path, string rawPath, string message)
        {
            long now = PlatformNative.GetUnixTimeMillis();
            long windowStart = rateWindowStart;
            int elapsed = (int)(now - windowStart);
            if (elapsed >= 3000) { rateWindowStart = now; rateCount = 0; }
            else if (elapsed > 100) { if (((rateCount * 1000) / elapsed) > 1000) { return; } }
            rateCount++;


            // When the raw path differs in length from the path, the raw form is appended after a
            // separator text.
            string shownPath = path;
            if (rawPath.Length != path.Length) { shownPath += StringDecoder.CachedText502() + rawPath; }


            string line = string.Format(StringDecoder.CachedText503(), method, client, status, shownPath, message);
            // Prefixes a Clock.Now timestamp and ends the line with a newline.
            line = string.Format(StringDecoder.CachedText504(), Clock.Now.ToString(StringDecoder.CachedText505()), line, System.Environment.NewLine);
            AppendLog(siteName, line);
        }
        /// <summary>
        /// Ignores empty text, an empty site name and sites without a buffer. The buffer is flushed
        /// when the new bytes would reach 32768, or when the last flush is over 30 s old and more
        /// than 10 bytes are held. For example, 32000 used plus 800 new bytes gives 32800, so 32000
        /// bytes are sent and the 800 start a new buffer.
        /// </summary>
        private static void AppendLog(string siteName, string text)
        {
            if (string.IsNullOrEmpty(text)) { return; }
            if (string.IsNullOrEmpty(siteName)) { return; }
            PageBuffer buffer;
            lock (siteLock) { if (!logBuffers.TryGetValue(siteName, out buffer)) { return; } }
            // Locks the site's own PageBuffer, so different sites do not contend with each other.
            lock (buffer)
            {
                byte[] bytes = Encoding.Default.GetBytes(text);
                if ((bytes.Length + buffer.UsedBytes >= buffer.Data.Length) || (((PlatformNative.GetUnixTimeMillis() - buffer.LastFlushTicks) > 30000) && (buffer.UsedBytes > 10)))
                {
                    if (controlClient != null)
                    {
                        byte[] payload = new byte[buffer.UsedBytes];
                        Buffer.BlockCopy(buffer.Data, 0, payload, 0, payload.Length);
                        LogMessage message;
                        message.Module = siteName;
                        message.Payload = payload;
                        // The used bytes are copied first, so the pool thread can send them while
                        // this buffer is reset and reused.
                        ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(FlushLogWork), message);
                    }
                    Array.Clear(buffer.Data, 0, buffer.Data.Length);
                    buffer.UsedBytes = 0;
                    buffer.LastFlushTicks = PlatformNative.GetUnixTimeMillis();
                }
                Buffer.BlockCopy(bytes, 0, buffer.Data, buffer.UsedBytes, bytes.Length);
                buffer.UsedBytes += bytes.Length;
            }
        }
        /// <summary>
        /// Pool callback that sends one flushed block under the site name. The length is passed as
        /// a ushort.
        /// </summary>
        private static void FlushLogWork(object state)
        {
            if (state == null) { return; }
            if (controlClient == null) { return; }
            LogMessage message; message = (LogMessage)state;
            controlClient.SendMessage(message.Module, message.Payload, (ushort)message.Payload.Length);
        }

        /// <summary>
        /// Creates the control client if it is missing, then sends the message as text.
        /// </summary>
        public static void Log(string message)
        {
            if (controlClient == null)
            {
                controlClient = new ControlSocketClient();
            }
            if (controlClient != null)
            {
                controlClient.SendText(message);
            }
        }


        /// <summary>
        /// Calls to this method are removed unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")] internal static void LogDebug(string message) { Log(message); }

        
        /// <summary>
        /// Runs CheckParent only when ConnectionManager.GetClockSeconds has grown by 3 or more since
        /// the last run. Its exceptions are swallowed so the caller is not interrupted.
        /// </summary>
        internal static void Tick()
        {
            if ((ConnectionManager.GetClockSeconds() - lastTick) < 3) { return; }
            lastTick = ConnectionManager.GetClockSeconds();
            try { CheckParent(); }
            catch { }
        }
        /// <summary>
        /// Does nothing until Start has set startTime above 1000 and GetLastActivity reaches 1000.
        /// When the parent pid has changed, the worker stops. FileUtilities.Cleanup runs once
        /// GetClockSeconds has advanced by 300 since the last cleanup.
        /// </summary>
        private static void CheckParent()
        {
            if (startTime <= 1000) { return; }
            if (ConnectionManager.GetLastActivity() < 1000) { return; }
            if (Syscall.getppid() != parentPid) { WorkerHost.RequestStop(); return; }
            long stamp = ConnectionManager.GetClockSeconds();
            if ((stamp - lastCleanup) >= 300) { lastCleanup = stamp; FileUtilities.Cleanup(); }
        }
        /// <summary>
        /// Sends this process's id through the control client.
        /// </summary>
        public static void Flush()
        {
            if (controlClient != null) { controlClient.SendPid(); }
        }

        /// <summary>
        /// Caches the working set in MB and the processor time in seconds. The cache is refreshed
        /// only after GetClockSeconds has advanced by 60, and a failed read keeps the previous values.
        /// </summary>
        private static class ProcessStats
        {
            private static readonly Process process = Process.GetCurrentProcess();
            private static long lastRefresh = 0, memoryMb = 0, cpuSeconds = 0;

            private static void Refresh()
            {
                long stamp = ConnectionManager.GetClockSeconds();
                if ((stamp - lastRefresh) < 60) { return; }
                lastRefresh = stamp;
                try { memoryMb = (int)(process.WorkingSet64 / 1024 / 1024); cpuSeconds = (int)(process.TotalProcessorTime.TotalMilliseconds / 1000); }
                catch { }


            }

            public static int MemoryMb() { Refresh(); return (int)memoryMb; }
            public static int CpuSeconds() { Refresh(); return (int)cpuSeconds; }
        }
        /// <summary>
        /// Passed as the work-item state to FlushLogWork, boxed when queued.
        /// </summary>
        private struct LogMessage
        {
            public string Module;
            public byte[] Payload;
        }
    }
}
