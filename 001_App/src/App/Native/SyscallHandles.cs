/*
 * Closes socket descriptors, usually in batches on background threads. CloseDescriptor skips
 * reserved descriptors, sets a 5 s linger and shuts the socket down. It then closes the socket at
 * once if more than maxWorkers CloseLoop threads are counted, or adds it to a shared pending list
 * otherwise. CloseLoop threads swap that list for an empty one, close each descriptor and requeue
 * any close interrupted by a signal. Idle workers exit while at least two others are counted.
 */
using App.Configuration;
using Mono.Unix;
using Mono.Unix.Native;
using System;
using System.Collections.Generic;
using System.Threading;

namespace App.Native
{
    internal static class SyscallHandles
    {
        private static IList<int> pending = new List<int>(500);
        private static readonly object pendingLock = new object();
        private static int workerCount = 0;


        private static readonly int maxWorkers;


        static SyscallHandles()
        {
            maxWorkers = 2;
            // The worker limit is the processor count clamped to 2..10.
            maxWorkers = Environment.ProcessorCount;
            if (maxWorkers < 2)
            {
                maxWorkers = 2;
            }
            if (maxWorkers > 10)
            {
                maxWorkers = 10;
            }

            // One close worker starts with the type, and more start once the pending list reaches
            // 100.
            new Thread(CloseLoop)
            {
                IsBackground = true
            }.Start();
        }

        public static void CloseDescriptor(int descriptor)
        {
            if (Clock.ReservedDescriptors != null && Clock.ReservedDescriptors.Contains(descriptor)) return;

            PosixApi.SetLinger(descriptor, true, 5);

            var pollFd = new Mono.Unix.Native.Pollfd
            {
                fd = descriptor, // File descriptor to monitor
                events = Mono.Unix.Native.PollEvents.POLLIN // We are interested in read availability
            };


            var fds = new[] { pollFd };
            // A zero-timeout poll checks, without blocking, whether data is waiting to be read. If
            // nothing is readable or poll fails, both directions are shut down (mode 2); otherwise
            // only the write side is (mode 1).
            int result = Mono.Unix.Native.Syscall.poll(fds, timeout: 0);

            PosixApi.Shutdown(descriptor, result < 1 ? 2 : 1);


            if ((Interlocked.CompareExchange(ref workerCount, 0, -1)) > maxWorkers)
            {
                if (PosixApi.Close(descriptor) == -1 && Mono.Unix.Native.Stdlib.GetLastError() == Mono.Unix.Native.Errno.EINTR)
                {
                    lock (pendingLock)
                    {
                        pending.Add(descriptor);
                    }
                }

                return;
            }

            lock (pendingLock)
            {
                pending.Add(descriptor);
                // From the hundredth entry on, each add starts another worker until a worker swaps
                // the list out.
                if (pending.Count < 100)
                {
                    return;
                }

                try
                {
                    new Thread(CloseLoop)
                    {
                        IsBackground = true
                    }.Start();
                }
                catch { }
            }
        }

        /// <summary>
        /// Installs replacement as the pending list and returns the filled one. When nothing is
        /// pending, replacement is returned unchanged, so the caller sees an empty batch.
        /// </summary>
        private static IList<int> SwapPending(IList<int> replacement)
        {
            IList<int> taken;
            lock (pendingLock)
            {
                if (pending.Count < 1)
                {
                    return replacement;
                }
                taken = pending;
                pending = replacement;
            }
            return taken;
        }

        private static void CloseLoop()
        {
            Interlocked.Increment(ref workerCount);
            IList<int> batch = new List<int>(300);
            while (true)
            {
                // Cleared before being handed in so the list installed as pending starts empty.
                batch.Clear();
                batch = SwapPending(batch);
                if (batch.Count < 1)
                {
                    // An idle worker exits when at least two other workers are still counted;
                    // otherwise it stays and checks again every 100 ms.
                    if (Interlocked.Decrement(ref workerCount) > 1)
                    {
                        break;
                    }
                    Interlocked.Increment(ref workerCount);
                    Thread.Sleep(100);
                }
                else
                {
                    foreach (int descriptor in batch)
                    {
                        // A close interrupted by a signal (EINTR) is queued for the next batch;
                        // other failures are not retried.
                        if (PosixApi.Close(descriptor) == -1 && Mono.Unix.Native.Stdlib.GetLastError() == Mono.Unix.Native.Errno.EINTR)
                        {
                            lock (pendingLock)
                            {
                                pending.Add(descriptor);
                            }
                        }
                    }
                }
            }
        }
    }
}
