/*
 * Implements PollerBase on BSD kqueue. Watch stores a callback for a descriptor and adds a
 * one-shot read or write filter. A background thread waits on kevent in 300 ms slices and hands
 * each fired entry to NativeThreadPool. Entries live in the pending dictionary keyed by
 * descriptor, and whichever of the poll loop or the expiry sweep removes an entry through Take
 * delivers its result, so each entry's callback runs at most once. The sweep runs as a Clock tick
 * callback and times out entries older than 30 s, and Close ends the loop by zeroing the queue
 * descriptor.
 */
namespace App.Native
{
    using App.Configuration;
    using FileServer;
    using Mono.Unix.Native;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;

    internal sealed partial class KqueuePoller : PollerBase
    {
        /// <summary>
        /// Holds the kqueue descriptor; 0 also marks the poller as closed for PollLoop and Close.
        /// </summary>
        private int queueDescriptor;

        private readonly Dictionary<int, PendingEntry> pending = new Dictionary<int, PendingEntry>();

        /// <summary>
        /// Limits SweepExpired to one pass every 2 s even though ticks arrive about every 200 ms.
        /// </summary>
        private long lastSweep = Clock.Milliseconds;

        private ArrayList watchers;

        [DllImport("libc", SetLastError = true)]
        private static extern int kqueue();

        [DllImport("libc", SetLastError = true)]
        private unsafe static extern int kevent(int RkQueue, KEvent* RChangeList, int RNumberOfChanges, KEvent* REventList, int RNumberOfEvents, TimeoutSpec* RTimeOut);

        public KqueuePoller()
        {
            queueDescriptor = kqueue();

            new Thread(new ThreadStart(PollLoop))
            {
                IsBackground = true
            }.Start();

            Clock.AddTickCallback(new WaitCallback(SweepExpired));
        }

        private void SweepExpired(object state)
        {
            // Count is read without the lock as a cheap early exit.
            if (pending.Count < 1)
            {
                return;
            }
            if ((Clock.Milliseconds - lastSweep) < 2000L)
            {
                return;
            }
            lastSweep = Clock.Milliseconds;
            var expired = new List<int>();
            lock (pending)
            {
                foreach (int descriptor in pending.Keys)
                {
                    PendingEntry entry = pending[descriptor];
                    // Example: an entry created at 100000 ms expires on the first sweep at or
                    // after 130000 ms.
                    if ((lastSweep - entry.Created) >= 30000L)
                    {
                        expired.Add(descriptor);
                    }
                }
            }
            if (expired.Count < 1)
            {
                return;
            }
            // Expired keys are collected before any are removed because the dictionary can't
            // change while its keys are being enumerated. Take returns null when the poll loop
            // delivered the event in between.
            foreach (int descriptor in expired)
            {
                PendingEntry entry = Take(descriptor);
                if (entry != null)
                {
                    // The entry does not record which filter was added, so both are deleted and
                    // the kevent results are ignored.
                    RemoveFilters(descriptor);
                    entry.Result = IoResult.Timeout;
                    NativeThreadPool.QueueWorkItem(new WaitCallback(Dispatch), entry);
                }
            }
        }

        internal override void AddWatch(int descriptor, bool secure)
        {
            if (watchers == null)
            {
                watchers = new ArrayList();
            }
            DescriptorWatcher watcher = new DescriptorWatcher(descriptor, secure);
            // Clock refuses AddWatch until SetHandler has supplied this handler.
            watcher.Start(handler);
            watchers.Add(watcher);
        }

        internal override bool Watch(int descriptor, IoResult kind, IoCallback callback)
        {
            var entry = new PendingEntry { Callback = callback };

            lock (pending)
            {
                // A descriptor that already has a pending entry makes Dictionary.Add throw, so
                // callers must not watch the same descriptor twice at once.
                pending.Add(descriptor, entry);

                // The filter is added while the lock is held, so the poll loop's Take can't run
                // for this descriptor until the entry is fully in place. If adding fails, the
                // entry is removed and false is returned.
                if (AddFilter(descriptor, kind))
                {
                    return true;
                }

                pending.Remove(descriptor);
                return false;
            }
        }

        internal override void Close()
        {
            if (queueDescriptor == 0)
            {
                return;
            }
            // Zeroing after the close makes later Close calls return early, and it ends PollLoop
            // at its next check, within about 300 ms.
            Syscall.close(queueDescriptor);
            queueDescriptor = 0;

            DisposeWatchers();
        }

        internal override void DisposeWatchers()
        {
            if (watchers == null) return;

            foreach (DescriptorWatcher watcher in watchers)
            {
                watcher.Stop();
                watcher.Dispose();
            }

            watchers = null;
        }

        private unsafe void PollLoop()
        {
            // At most 25 events per kevent call. The 300 ms timeout lets the loop notice Close.
            var events = new KEvent[25];
            var timeout = new TimeoutSpec
            {
                Seconds = (IntPtr)0,
                Nanoseconds = (IntPtr)300000000,
            };

            while (queueDescriptor != 0)
            {
                int ready;
                fixed (KEvent* eventPtr = events)
                {
                    // lastPollReturn is 0 while blocked in kevent, and IsStalled treats 0 as not
                    // stalled. A stall therefore means more than 8 s spent outside kevent.
                    lastPollReturn = 0L;
                    ready = kevent(queueDescriptor, null, 0, eventPtr, 25, &timeout);
                }
                lastPollReturn = Clock.Seconds;
                // A negative result is an error and 0 is a timeout; both skip event handling.
                if ((ready != 0) && (ready >= 0))
                {
                    for (int i = 0; i < ready; i++)
                    {
                        KEvent ev = events[i];
                        // Ident carries the descriptor. An event whose entry the sweep already
                        // took is ignored.
                        PendingEntry entry = Take((int)((uint)ev.Ident));
                        if (entry != null)
                        {
                            // EOF takes precedence over the filter type and is reported as
                            // Reverse, as is any unexpected filter. Read readiness maps to Low and
                            // write readiness to High.
                            if ((ev.Flags & (ushort)EventFlags.Eof) == (ushort)EventFlags.Eof)
                            {
                                entry.Result = IoResult.Reverse;
                            }
                            else if (ev.Filter == (short)FilterType.Read)
                            {
                                entry.Result = IoResult.Low;
                            }
                            else if (ev.Filter == (short)FilterType.Write)
                            {
                                entry.Result = IoResult.High;
                            }
                            else
                            {
                                entry.Result = IoResult.Reverse;
                            }
                            NativeThreadPool.QueueWorkItem(new WaitCallback(Dispatch), entry);
                        }
                    }
                }
            }
        }

        private unsafe bool AddFilter(int descriptor, IoResult kind)
        {
            var change = new KEvent
            {
                Ident = (UIntPtr)(uint)descriptor,
                Filter = (short)(kind == IoResult.High ? FilterType.Write : FilterType.Read),
                Flags = (ushort)(EventFlags.Add | EventFlags.OneShot)
            };
            return kevent(queueDescriptor, &change, 1, null, 0, null) >= 0;
        }

        private unsafe void RemoveFilters(int descriptor)
        {
            var change = new KEvent { Ident = (UIntPtr)(uint)descriptor, Filter = (short)FilterType.Read, Flags = (ushort)EventFlags.Delete };
            kevent(queueDescriptor, &change, 1, null, 0, null);
            change.Filter = (short)FilterType.Write;
            kevent(queueDescriptor, &change, 1, null, 0, null);
        }

        private PendingEntry Take(int descriptor)
        {
            lock (pending)
            {
                PendingEntry entry;
                if (!pending.TryGetValue(descriptor, out entry))
                {
                    return null;
                }
                if (entry != null)
                {
                    pending.Remove(descriptor);
                }
                return entry;
            }
        }

        private static void Dispatch(object state)
        {
            PendingEntry entry = (PendingEntry)state;
            if (entry.Callback == null)
            {
                return;
            }
            // Callback exceptions are swallowed so the pool thread keeps running.
            try
            {
                entry.Callback(entry.Result);
            }
            catch
            {
            }
        }

        private class PendingEntry
        {
            /// <summary>
            /// Set when Watch constructs the entry; the sweep measures age from this value.
            /// </summary>
            public readonly long Created = Clock.Milliseconds;
            public IoCallback Callback;
            /// <summary>
            /// Reported if nothing else is assigned.
            /// </summary>
            public IoResult Result = IoResult.Reverse;
        }

        private enum FilterType : short
        {
            /// <summary>
            /// Negative filter ids as kevent expects for read, write, aio and vnode filters.
            /// </summary>
            Read = -1,
            Write = -2,
            Aio = -3,
            Vnode = -4
        }

        private struct TimeoutSpec
        {
            public IntPtr Seconds;
            public IntPtr Nanoseconds;
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order of the native kevent structure passed by
        /// pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct KEvent
        {
            public UIntPtr Ident;
            public short Filter;
            public ushort Flags;
            public uint FilterFlags;
            public IntPtr Data;
            public unsafe void* UserData;
        }

        [Flags]
        private enum EventFlags : ushort
        {
            Add = 1,
            Delete = 2,
            Enable = 4,
            Disable = 8,
            OneShot = 0x10,
            Clear = 0x20,
            Eof = 0x8000,
            Error = 0x4000
        }
    }
}
