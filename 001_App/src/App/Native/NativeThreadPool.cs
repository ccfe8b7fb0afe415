/*
 * Runs queued callbacks on a small set of background threads, coordinated by a native pthread
 * mutex and condition variable. QueueWorkItem enqueues under the mutex and may start a new thread.
 * Worker threads take items under the same mutex, wait on the condition when the queue is empty,
 * and run callbacks after releasing it. Threads are created on demand up to a ceiling, and a
 * worker that wakes to an empty queue exits while the pool is above its floor. Clock polls
 * IsStalled to detect a stuck mutex or stuck workers, and shutdown wakes all waiters before
 * destroying the native objects.
 */
using App.Resources;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace App.Native
{
    internal static class NativeThreadPool
    {
        private static int threadCount;
        private static int idleCount;
        private static readonly Queue<WorkItem> queue;
        private static int queuedCount;

        private static readonly int minThreads = 2;
        private static readonly int maxThreads = 16;
        private static long lastThreadStart;
        /// <summary>
        /// Unmanaged memory holding the pthread mutex and condition objects, sized by MutexSize and
        /// ConditionSize.
        /// </summary>
        private static readonly nint mutex;
        private static readonly nint condition;

        private static volatile bool shuttingDown = false;

        [DllImport(libc, SetLastError = true)]
        private static extern int pthread_mutex_init(nint mutex, nint attr);
        [DllImport(libc, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int pthread_mutex_lock(nint mutex);
        [DllImport(libc, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int pthread_mutex_unlock(nint mutex);
        [DllImport(libc, SetLastError = true)]
        private static extern int pthread_mutex_destroy(nint mutex);
        [DllImport(libc, SetLastError = true)]
        private static extern int pthread_cond_init(nint cond, nint attr);
        [DllImport(libc, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int pthread_cond_wait(nint cond, nint mutex);
        [DllImport(libc, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int pthread_cond_signal(nint cond);
        [DllImport(libc, SetLastError = true)]
        private static extern int pthread_cond_broadcast(nint cond);
        [DllImport(libc, SetLastError = true)]
        private static extern int pthread_cond_destroy(nint cond);

        private const int ConditionSize = 48;

        private const string libc = "libc";

        static NativeThreadPool()
        {
            // Initial capacity only; the queue grows as needed.
            queue = new Queue<WorkItem>(3000);
            lastThreadStart = CurrentTime;
            mutex = IntPtr.Zero;
            condition = IntPtr.Zero;

            // The floor is the processor count plus 1, clamped to 2..6. For example, 4 processors
            // give 5 and 8 processors give 6.
            int minimum = Environment.ProcessorCount + 1;
            minThreads = (minimum > 2) ? minimum : 2;
            if (minThreads > 6)
            {
                minThreads = 6;
            }

            // The ceiling is twice the processor count plus 2, clamped to 4..32. For example, 4
            // processors give 10.
            int maximum = (Environment.ProcessorCount * 2) + 2;
            if (maximum < 4)
            {
                maximum = 4;
            }
            if (maximum > 32)
            {
                maximum = 32;
            }
            maxThreads = maximum;
            mutex = Marshal.AllocHGlobal(MutexSize);
            condition = Marshal.AllocHGlobal(ConditionSize);

            int mutexResult = pthread_mutex_init(mutex, IntPtr.Zero);
            int condResult = pthread_cond_init(condition, IntPtr.Zero);

            // Throwing here fails the type initializer, so every later use of the pool throws
            // TypeInitializationException.
            if ((mutexResult != 0) || (condResult != 0))
            {
                throw new Exception(StringDecoder.CachedText447());
            }

            AppDomain.CurrentDomain.DomainUnload += OnDomainUnload;
        }

        private static void OnDomainUnload(object sender, EventArgs e)
        {
            if (shuttingDown)
            {
                return;
            }
            shuttingDown = true;

            // Broadcasting under the mutex wakes every worker blocked in pthread_cond_wait so it
            // sees shuttingDown.
            pthread_mutex_lock(mutex);
            if (condition != IntPtr.Zero)
            {
                pthread_cond_broadcast(condition);
            }
            pthread_mutex_unlock(mutex);
            // CompareExchange with comparand -1 only swaps when the count equals -1, so it works
            // as an atomic read. This loop waits up to 500 × 10 ms = 5 s for workers to leave; if
            // any remain, the native objects are not destroyed.
            for (int i = 0; (i < 500) && (Interlocked.CompareExchange(ref threadCount, 0, -1) > 0); i++)
            {
                Thread.Sleep(10);
            }
            if (Interlocked.CompareExchange(ref threadCount, 0, -1) > 0)
            {
                return;
            }
            pthread_cond_destroy(condition);
            pthread_mutex_destroy(mutex);
        }
        public static void Shutdown()
        {
            OnDomainUnload(null, null);
        }

        internal static bool IsStalled()
        {
            // A QueueWorkItem caller blocked on the mutex for more than 50 s is reported as a
            // stall on its own.
            long waitStart = Interlocked.Read(ref lockWaitStart);
            if ((waitStart > 0L) && ((Clock.Milliseconds - waitStart) > 50000L))
            {
                return true;
            }
            // Otherwise every condition must hold: work is queued, no thread is idle, the pool is
            // at its ceiling, and no callback has finished for 15 s.
            if (Interlocked.CompareExchange(ref queuedCount, 0, -1) < 1)
            {
                return false;
            }
            if (Interlocked.CompareExchange(ref idleCount, 0, -1) > 0)
            {
                return false;
            }
            if (Interlocked.CompareExchange(ref threadCount, 0, -1) < maxThreads)
            {
                return false;
            }
            if ((Clock.Milliseconds - lastCompleted) < 15000L)
            {
                return false;
            }
            return true;
        }

        public static void QueueWorkItem(WaitCallback callback, object state)
        {
            int threads;
            if ((callback == null) || shuttingDown)
            {
                return;
            }
            // Records when this caller began waiting for the mutex, unless another caller's start
            // is already recorded, so IsStalled can see a long wait.
            Interlocked.CompareExchange(ref lockWaitStart, Clock.Milliseconds, 0L);
            int lockResult = pthread_mutex_lock(mutex);
            Interlocked.Exchange(ref lockWaitStart, 0L);
            if (lockResult != 0)
            {
                return;
            }
            try
            {
                Enqueue(new WorkItem
                {
                    Callback = callback,
                    State = state
                });
                // An idle worker will take the item, woken by SignalIdle in the finally block, so
                // no thread is started.
                if (Interlocked.CompareExchange(ref idleCount, 0, -1) > 0)
                {
                    return;
                }
                if ((threads = Interlocked.CompareExchange(ref threadCount, 0, -1)) >= maxThreads)
                {
                    return;
                }
                long tickCount = CurrentTime;
                // With more than two threads, a new one starts at most once every 400 ms; with two
                // or fewer, any call may start one.
                if (((tickCount - lastThreadStart) < 400L) && (threads > 2))
                {
                    return;
                }
                new Thread(WorkerLoop)
                {
                    IsBackground = true
                }.Start();
                lastThreadStart = tickCount;
                Interlocked.Increment(ref threadCount);
            }
            finally
            {
                pthread_mutex_unlock(mutex);
                // Runs after the unlock: wakes one waiting worker if items are queued and some
                // thread is idle.
                SignalIdle();
            }
        }

        private static void Enqueue(WorkItem item)
        {
            queue.Enqueue(item);
            // queuedCount mirrors queue.Count so IsStalled and SignalIdle can check it without the
            // mutex. Both counts change only under the mutex.
            Interlocked.Increment(ref queuedCount);
        }

        private static WorkItem Dequeue()
        {
            if (Interlocked.CompareExchange(ref queuedCount, 0, -1) < 1)
            {
                return null;
            }
            Interlocked.Decrement(ref queuedCount);
            return queue.Dequeue();
        }

        private static void WorkerLoop()
        {
            while (!shuttingDown)
            {
                if (pthread_mutex_lock(mutex) != 0)
                {
                    break; // Lock failed
                }

                // idleCount is raised around the wait so QueueWorkItem and SignalIdle know a
                // waiter exists.
                if (Interlocked.CompareExchange(ref queuedCount, 0, -1) < 1)
                {
                    Interlocked.Increment(ref idleCount);
                    if (!shuttingDown)
                    {
                        // pthread_cond_wait releases the mutex while blocked and reacquires it
                        // before returning. It can return with nothing queued, and Dequeue then
                        // returns null.
                        pthread_cond_wait(condition, mutex);
                    }
                    Interlocked.Decrement(ref idleCount);

                    if (shuttingDown)
                    {
                        pthread_mutex_unlock(mutex);
                        break; // Exit cleanly if shutting down
                    }
                }

                WorkItem task = Dequeue();
                pthread_mutex_unlock(mutex);

                if (task == null)
                {
                    // An empty wake ends the thread only while the pool is above its floor.
                    // Resetting lastThreadStart pushes back the 400 ms start throttle.
                    if (Interlocked.CompareExchange(ref threadCount, 0, -1) > minThreads)
                    {
                        lastThreadStart = CurrentTime;
                        break;
                    }
                    else
                    {
                        continue; // No job, but keep thread alive
                    }
                }

                if (shuttingDown)
                {
                    break; // Exit before executing task
                }

                // Before running its own item, a worker wakes another idle worker if more items
                // remain.
                SignalIdle();
                try
                {
                    task.Callback(task.State);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                    break; // Exit thread cleanly
                }
                catch
                {
                }
                finally
                {
                    // Updated whether the callback succeeded or threw, so IsStalled can tell a
                    // busy pool from a stuck one.
                    lastCompleted = Clock.Milliseconds;
                }
            }

            Interlocked.Decrement(ref threadCount);
        }


        private static void SignalIdle()
        {
            if (Interlocked.CompareExchange(ref queuedCount, 0, -1) < 1)
            {
                return;
            }
            if (Interlocked.CompareExchange(ref idleCount, 0, -1) < 1)
            {
                return;
            }
            pthread_cond_signal(condition);
        }

        private static long lastCompleted = Clock.Milliseconds;
        private static long lockWaitStart = 0L;

        private static long CurrentTime
        {
            get { return Clock.Milliseconds; }
        }

        private static int MutexSize
        {
            // Bytes reserved for the pthread mutex: 40 in 64-bit processes and 24 in 32-bit ones.
            get { return ((IntPtr.Size > 4) ? 0x28 : 0x18); }
        }

        private sealed class WorkItem
        {
            public object State;
            public WaitCallback Callback;
        }
    }
}
