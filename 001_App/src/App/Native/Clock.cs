/*
 * Keeps a process-wide cached clock and owns the single poller that other code uses to wait on
 * descriptors. The static constructor reads the time, picks a poller implementation, allocates an
 * unmanaged 8-byte counter and starts a background thread. Every 200 ms that thread refreshes the
 * time and, unless an earlier check is still running, queues RunChecks on NativeThreadPool.
 * RunChecks signals the process when the pool or the poller reports a stall, then runs each
 * registered tick callback while holding the callback list's lock. SetHandler must be called
 * before AddWatch, and WatchRead and WatchWrite return false once Stop has cleared the poller.
 */
namespace App.Native
{
    using App.Configuration;
    using App.Resources;
    using FileServer;
    using Mono.Unix;
    using Mono.Unix.Native;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;

    public static partial class Clock
    {
        /// <summary>
        /// Callbacks run on each check pass; KqueuePoller adds its expiry sweep here. The list is
        /// guarded by locking the list object itself.
        /// </summary>
        private static readonly IList<WaitCallback> tickCallbacks = new List<WaitCallback>();
        private static PollerBase poller;
        private static bool handlerSet = false;
        /// <summary>
        /// SyscallHandles.CloseDescriptor returns without closing any descriptor in this list.
        /// </summary>
        public static List<int> ReservedDescriptors;

        /// <summary>
        /// Unmanaged 8-byte cell that UpdateTime writes the millisecond value into, so code holding
        /// the pointer from Counter can read the time.
        /// </summary>
        private static readonly unsafe long* counter;
        private static bool stopped;
        /// <summary>
        /// Holds 0 or 1. Tick sets it with CompareExchange and RunChecks clears it in its finally
        /// block, so only one check pass is queued or running at a time.
        /// </summary>
        private static int checkRunning;
        private static long milliseconds;
        private static DateTime now;

        public static void AddWatch(int descriptor, bool secure)
        {
            // The poller passes its handler to each DescriptorWatcher it creates, so SetHandler
            // has to run first.
            if (!handlerSet)
            {
                throw new Exception(StringDecoder.CachedText446());
            }

            poller.AddWatch(descriptor, secure); // Call the wrapper function
        }

        public static void SetHandler(ReadHandler handler)
        {
            poller.SetHandler(handler);
            handlerSet = true;
        }

        public static int ActiveHandles { get { return HandleTable.Count; } }
        public static unsafe long* Counter { get { return counter; } }

        public static void Stop()
        {
            // RunTimer exits after its current sleep. With poller null, WatchRead and WatchWrite
            // return false.
            stopped = true;
            poller?.Close();
            poller = null;
        }


        static unsafe Clock()
        {
            ReservedDescriptors = new List<int>(32);
            milliseconds = PlatformNative.GetMillisSinceYearOne();

            if (poller != null) return;

            // On Mono, PosixApi.PollerKind 1 selects PollerLoop and any other value selects the
            // poll-based PollPoller. Elsewhere kqueue is tried, and PollPoller is used if the
            // KqueuePoller constructor throws.
            if (PlatformNative.IsMono())
            {
                if (PosixApi.PollerKind == 1)
                {
                    poller = new PollerLoop();
                }
                else
                {
                    poller = new PollPoller();
                }
            }
            else
            {
                try
                {
                    poller = new KqueuePoller();
                }
                catch
                {
                    poller = new PollPoller();
                }
            }

            // One long needs 8 bytes. The counter has to exist before UpdateTime writes through
            // it.
            counter = (long*)(void*)Marshal.AllocHGlobal(8);

            UpdateTime();

            new Thread(RunTimer)
            {
                IsBackground = true
            }.Start();
        }

        private static void RunTimer()
        {
            while (!stopped)
            {
                // Milliseconds, Seconds and Now can therefore trail the real clock by up to about
                // 200 ms.
                Thread.Sleep(200);
                Tick();
            }
        }

        private static unsafe void UpdateTime()
        {
            milliseconds = PlatformNative.GetMillisSinceYearOne();
            now = DateTime.Now;
            *counter = milliseconds;
        }

        private static void Tick()
        {
            UpdateTime();

            // If the previous pass is still running, this tick only updates the time. For example,
            // a callback that blocks for 1 s causes about four ticks to skip their checks.
            if (Interlocked.CompareExchange(ref checkRunning, 1, 0) != 0) return;
            NativeThreadPool.QueueWorkItem(RunChecks, null);
        }

        private static void RunChecks(object state)
        {
            try
            {
                lock (tickCallbacks)
                {
                    PollerBase current = poller;
                    bool poolStalled = NativeThreadPool.IsStalled(), pollerStalled = (current != null) && current.IsStalled;

                    // On a stall the process signals itself with SIGUSR1, then SIGINT 5 ms later,
                    // then SIGTERM 1 ms after that.
                    if (poolStalled | pollerStalled)
                    {
                        int pid = Syscall.getpid();
                        Syscall.kill(pid, Signum.SIGUSR1);
                        Thread.Sleep(5);
                        Syscall.kill(pid, Signum.SIGINT);
                        Thread.Sleep(1);
                        Syscall.kill(pid, Signum.SIGTERM);
                    }

                    if (tickCallbacks.Count < 1) return;

                    // Each callback is isolated: its exceptions are swallowed and a thread abort
                    // is reset, so one failure does not stop the rest. AddTickCallback blocks
                    // until the pass finishes.
                    foreach (var callback in tickCallbacks)
                    {
                        try
                        {
                            callback.Invoke(null);
                        }
                        catch (ThreadAbortException)
                        {
                            Thread.ResetAbort();
                        }
                        catch { }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            finally
            {
                // Reopens the gate for the next Tick even when the pass returned early or threw.
                Interlocked.Exchange(ref checkRunning, 0);
            }
        }

        public static void AddTickCallback(WaitCallback callback)
        {
            lock (tickCallbacks)
            {
                tickCallbacks.Add(callback);
            }
        }

        public static long Milliseconds
        {
            get { return milliseconds; }
            private set { milliseconds = value; }
        }

        public static long Seconds
        {
            // Integer division truncates, so 1999 ms gives 1 s.
            get { return Milliseconds / 1000L; }
        }

        public static DateTime Now
        {
            get { return now; }
            private set { now = value; }
        }

        public static void DisposeWatchers()
        {
            poller.DisposeWatchers();
        }

        public static bool WatchRead(int descriptor, IoCallback callback)
        {
            if (poller == null) return false;
            // Both pollers treat IoResult.Low as a read-readiness request and High as a
            // write-readiness request.
            return poller.Watch(descriptor, IoResult.Low, callback);
        }

        public static bool WatchWrite(int descriptor, IoCallback callback)
        {
            if (poller == null) return false;
            return poller.Watch(descriptor, IoResult.High, callback);
        }
    }
}
