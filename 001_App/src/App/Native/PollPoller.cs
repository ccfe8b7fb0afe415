/*
 * Implements PollerBase with poll(2). A dense Pollfd array of up to 10240 slots holds one entry
 * per watch, and the pending dictionary maps each descriptor to the callback waiting on it. A
 * background thread polls the first count slots with a 35 ms timeout, removes every slot that
 * fires and queues its callback on NativeThreadPool, so each Watch yields a single event. About
 * once a second it also sweeps quiet slots: entries pending 30 s are timed out, and descriptors
 * with no pending callback are closed. The array is guarded by locking the array, the dictionary
 * by locking itself.
 */
namespace App.Native
{
    using App.Configuration;
    using FileServer;
    using Mono.Unix;
    using Mono.Unix.Native;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    internal sealed class PollPoller : PollerBase
    {
        private const int MaxDescriptors = 0x2800;
        private bool stopped;
        /// <summary>
        /// Live slots occupy indexes 0 through count - 1. The value changes only under the
        /// descriptors lock.
        /// </summary>
        private volatile uint count = 0;
        private ArrayList watchers;
        private readonly Dictionary<int, PendingEntry> pending = new Dictionary<int, PendingEntry>();
        private Pollfd[] descriptors = new Pollfd[MaxDescriptors];

        private const PollEvents ReadEvents = PollEvents.POLLIN | PollEvents.POLLRDNORM;
        private const PollEvents WriteEvents = PollEvents.POLLOUT;
        /// <summary>
        /// 30000 ms: an entry pending this long without an event gets IoResult.Timeout.
        /// </summary>
        private const int IdleTimeout = 0x7530;

        public PollPoller()
        {
            this.stopped = false;
            new Thread(new ThreadStart(this.PollLoop)) { IsBackground = true }.Start();
        }

        private void PollLoop()
        {
            long lastIdleCheck = Clock.Milliseconds;
            while (!this.stopped)
            {
                uint active;


                lock (this.descriptors)
                {
                    active = count;
                }
                if (active < 1)
                {
                    // lastPollReturn is 0 while sleeping or inside poll, so IsStalled fires only
                    // when the loop is stuck elsewhere for more than 8 s.
                    lastPollReturn = 0L;
                    Thread.Sleep(25);
                }
                else
                {
                    lastPollReturn = 0L;

                    // Only the first active slots are polled. Entries Watch appends meanwhile sit
                    // beyond active and are included on the next pass.
                    int ready = Syscall.poll(descriptors, active, 35);
                    lastPollReturn = Clock.Seconds;
                    // The idle sweep runs once at least 1 s has passed, even after a poll error or
                    // timeout.
                    bool idleCheck = (Clock.Milliseconds - lastIdleCheck) >= 1000L;
                    if (idleCheck)
                    {
                        lastIdleCheck = Clock.Milliseconds;
                    }
                    // On EINTR the loop backs off for 15 ms; any other error is retried
                    // immediately.
                    if (ready < 0 && !idleCheck)
                    {
                        if (Mono.Unix.Native.Stdlib.GetLastError() == Mono.Unix.Native.Errno.EINTR)
                        {
                            Thread.Sleep(15);
                        }
                    }
                    else if ((ready != 0) || idleCheck)
                    {
                        // Walks backwards because RemoveAt moves the last live slot into the freed
                        // index, and that slot has then already been visited.
                        for (int k = (int)active - 1; k >= 0; k--)
                        {
                            var elem = this.descriptors[k];
                            ushort key = (ushort)elem.fd;
                            PendingEntry local;
                            if ((elem.revents == 0) && idleCheck)
                            {
                                lock (this.pending)
                                {
                                    this.pending.TryGetValue(key, out local);
                                }
                                // A quiet descriptor with no pending callback is removed from the
                                // array, shut down and closed.
                                if (local == null)
                                {
                                    this.RemoveAt(k);
                                    PosixApi.Shutdown(key, 2);
                                    PosixApi.Close(key);

                                }
                                else
                                {
                                    // Example: an entry created at 10000 ms times out on the first
                                    // sweep at or after 40000 ms.
                                    if ((lastIdleCheck - local.Created) >= IdleTimeout)
                                    {
                                        this.RemoveAt(k);
                                        local = this.Take(key);
                                        local.Result = IoResult.Timeout;
                                        NativeThreadPool.QueueWorkItem(new WaitCallback(Dispatch), local);
                                    }
                                }
                            }
                            else if (elem.revents != 0)
                            {
                                // A slot with events is always removed. If nothing is waiting on
                                // it, the socket is shut down and closed.
                                local = this.Take(key);
                                this.RemoveAt(k);
                                if (local == null)
                                {
                                    PosixApi.Shutdown(key, 2);
                                    PosixApi.Close(key);
                                }
                                else
                                {
                                    // Read readiness takes precedence over write. Events with
                                    // neither flag, such as a hangup or error alone, give Reverse.
                                    if (((elem.revents & PollEvents.POLLIN) == PollEvents.POLLIN) || ((elem.revents & PollEvents.POLLRDNORM) == PollEvents.POLLRDNORM))
                                    {
                                        local.Result = IoResult.Low;
                                    }
                                    else if ((elem.revents & PollEvents.POLLOUT) == PollEvents.POLLOUT)
                                    {
                                        local.Result = IoResult.High;
                                    }
                                    else
                                    {
                                        local.Result = IoResult.Reverse;
                                    }
                                    NativeThreadPool.QueueWorkItem(new WaitCallback(Dispatch), local);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void Dispatch(object state)
        {
            PendingEntry local = (PendingEntry)state;
            if (local.Callback == null)
            {
                return;
            }
            try
            {
                local.Callback(local.Result);
            }
            catch
            {
            }
        }

        private void RemoveAt(int index)
        {
            lock (descriptors)
            {
                // Out-of-range indexes are ignored. Removal copies the last live slot into the
                // hole and clears the old last slot, so slot order is not kept.
                if ((count < 1) || (index >= count))
                {
                    return;
                }
                count--;
                if (index < (long)count)
                {
                    descriptors[index] = descriptors[count];
                }
                descriptors[count] = new Pollfd();
            }
        }


        internal override void AddWatch(int descriptor, bool secure)
        {
            if (watchers == null)
            {
                watchers = new ArrayList();
            }
            DescriptorWatcher watcher = new DescriptorWatcher(descriptor, secure);
            watcher.Start(handler);
            watchers.Add(watcher);
        }

        internal override bool Watch(int descriptor, IoResult kind, IoCallback callback)
        {
            // The standard stream descriptors 0, 1 and 2 are refused, as is a full table. This
            // check runs without the lock and is repeated under it below.
            if ((count >= MaxDescriptors) || (descriptor < 3))
            {
                return false;
            }
            lock (this.pending)
            {
                var entry = new PendingEntry
                {
                    Callback = callback
                };

                // An existing pending entry for the descriptor is kept; the new callback is stored
                // only when none exists.
                if (!pending.Keys.Contains(descriptor)) pending.Add(descriptor, entry);
            }
            PollEvents events = ReadEvents;
            if (kind == IoResult.High)
            {
                events = WriteEvents;
            }
            else if ((kind == IoResult.Neutral) || (kind == IoResult.Reverse))
            {
                return false;
            }
            Pollfd elem = new Pollfd
            {
                events = events,
                revents = 0,
                fd = descriptor
            };

            lock (descriptors)
            {
                // Repeats the capacity check under the lock. The pending entry is removed because
                // no slot was added for it.
                if (count >= MaxDescriptors)
                {
                    lock (this.pending)
                    {
                        this.pending.Remove(descriptor);
                    }
                    return false;
                }
                descriptors[count] = elem;
                count++;
            }

            return true;
        }

        internal override void Close()
        {
            // Setting stopped ends PollLoop after its current pass; DisposeWatchers does the same.
            this.stopped = true;
            if (watchers == null)
            {
                return;
            }
            foreach (DescriptorWatcher watcher in watchers)
            {
                watcher.Stop();
                watcher.Dispose();
            }
            watchers = null;
        }

        internal override void DisposeWatchers()
        {
            this.stopped = true;
            if (watchers == null)
            {
                return;
            }
            foreach (DescriptorWatcher watcher in this.watchers)
            {
                watcher.Stop();
                watcher.Dispose();
            }
            this.watchers = null;
        }

        private PendingEntry Take(int descriptor)
        {
            lock (this.pending)
            {
                if (!pending.TryGetValue(descriptor, out PendingEntry local))
                {
                    return null;
                }
                this.pending.Remove(descriptor);
                return local;
            }
        }

        private class PendingEntry
        {
            /// <summary>
            /// Taken when Watch creates the entry; the 30 s idle timeout is measured from it.
            /// </summary>
            public readonly long Created = Clock.Milliseconds;
            public IoCallback Callback;
            public IoResult Result = IoResult.Reverse;
        }
    }
}
