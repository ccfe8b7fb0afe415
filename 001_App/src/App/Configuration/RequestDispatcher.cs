/*
 * Hands incoming requests to background worker threads, each of which runs ProxySession.Initialize
 * for one queued item after another. Dispatch queues the item and signals waiting workers, and
 * starts a new thread, which takes its own item from the queue, only while under the thread
 * limits. When more than 1024 items are already waiting, it sends a fixed busy response and
 * releases the request's resources instead. A worker ends after three seconds with no work.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using App.Native;
using App.Resources;
using FileServer;

namespace App.Configuration {

    internal static class RequestDispatcher {
        /// <summary>
        /// Hard thread cap: 32 per processor, or 48 on a single-processor machine.
        /// </summary>
        private static readonly int maxWorkers = (Environment.ProcessorCount > 1 ? Environment.ProcessorCount*32 : 48);
        private static int workerCount;
        /// <summary>
        /// Seconds value of the last thread start; within 600 seconds of it, new threads are
        /// started only while fewer than the processor count are running.
        /// </summary>
        private static long lastSpawn;
        private struct WorkItem {
            public ProxySession Handler;
            public IoChannel connection;
            public NativeBuffer context;
            public PooledContext stream;
            public string scriptPath;
        }

        private static readonly ConcurrentQueue<WorkItem> queue = new ConcurrentQueue<WorkItem>();
        private static readonly AutoResetEvent signal = new AutoResetEvent(false);
        private static readonly byte[] busyResponse = Encoding.ASCII.GetBytes(StringDecoder.GetBusyResponse());

        public static void Dispatch(IoChannel connection, NativeBuffer context, PooledContext stream, string scriptPath, ProxySession handler) {
            WorkItem item = new WorkItem {
                connection = connection,
                context = context,
                stream = stream,
                scriptPath = scriptPath,
                Handler = handler
            };
            // Overload path: stream, native buffer and channel are released in the send callback,
            // or right away if the send could not start.
            if (queue.Count > 1024) {
                var sent = SendExtensions.SendAsync(item.connection, busyResponse, item,
                    (channel, state, completed) => {
                        var rejected = (WorkItem) state;
                        rejected.stream.Release();
                        rejected.context.Free();
                        channel.Release();
                    }
                    );
                if (!sent) {
                    item.stream.Release();
                    item.context.Free();
                    item.connection.Release();
                }
                return;
            }
            queue.Enqueue(item);
            signal.Set();
            // Example with 8 processors: the cap is 256. If a thread started 100 seconds ago and 8
            // are running, no thread is added; 600 seconds or more after the last start, threads
            // are added up to 256.
            long now = Clock.Seconds;
            if (workerCount >= maxWorkers || (now - lastSpawn < 600 && workerCount >= PlatformNative.GetProcessorCount())) {
                return;
            }
            lastSpawn = now;
            // The new thread receives whatever item is at the head of the queue, not necessarily
            // the one just queued; if other workers already emptied the queue, no thread starts.
            if (!queue.TryDequeue(out item)) {
                return;
            }
            Thread thread = new Thread(Work) {
                    IsBackground = true
                };
            // count stays -1 when Start throws, so the counter is only decremented if the
            // increment happened.
            int count = -1;
            try {
                thread.Start(item);
                count = Interlocked.Increment(ref workerCount);
            } catch (Exception ex) {
                if (count != -1) {
                    Interlocked.Decrement(ref workerCount);
                }
                if (workerCount < 0) {
                    workerCount = 0;
                }
                if (item.Handler != null) {
                    item.Handler.Release();
                }
                ServerHost.Log(StringDecoder.GetThreadStartFailedMessage() + ex);
                if (ex is ThreadAbortException) {
                    Thread.ResetAbort();
                }
            }
        }

        /// <summary>
        /// Runs each handler. On an exception it logs and sends an error response, and a
        /// ThreadAbortException is reset and ends the worker. It then takes the next item, waiting
        /// up to 3 seconds on the signal when the queue is empty, and exits if nothing arrives.
        /// </summary>
        private static void Work(object state) {
            WorkItem item = (WorkItem) state;
            while (item.Handler != null) {
                try {
                    item.Handler.Initialize(item.connection, item.context, item.stream, item.scriptPath);
                } catch (Exception ex) {
                    ServerHost.Log(StringDecoder.GetRequestFailedMessage() + ex.Message);
                    SendError(item, StringDecoder.GetString3());
                    if (ex is ThreadAbortException) {
                        Thread.ResetAbort();
                        break;
                    }
                }
                item.Handler = null;
                if (!queue.TryDequeue(out item)) {
                    try {
                        // AutoResetEvent wakes one waiter per Set; if another worker took that
                        // item first, the second TryDequeue fails and this worker exits.
                        if (!signal.WaitOne(1000*3)) {
                            break;
                        }
                    } catch {
                        break;
                    }
                    if (!queue.TryDequeue(out item)) {
                        break;
                    }
                }
            }
            // Clamped at zero so that an unmatched decrement cannot leave the counter negative.
            if (Interlocked.Decrement(ref workerCount) < 0) {
                workerCount = 0;
            }
        }

        /// <summary>
        /// The error response is sent only when the channel has a positive descriptor and is open.
        /// The handler is released in the send callback, or directly when the send did not start,
        /// threw, or the channel was unusable.
        /// </summary>
        private static void SendError(WorkItem item, string message) {
            IoChannel connection = item.connection;
            if (connection != null && connection.Descriptor() > 0 && connection.IsOpen()) {
                byte[] response = ResponseFactory.CreateErrorResponse(message);
                try {
                    var sent = SendExtensions.SendAsync(item.connection, response, item.Handler,
                        (channel, state, completed) => {
                            var session = state as ProxySession;
                            try {
                                session.Release();
                            } catch {
                            }
                        }
                        );
                    if (!sent) {
                        item.Handler.Release();
                    }
                } catch {
                    try {
                        item.Handler.Release();
                    } catch {
                    }
                }
            } else {
                try {
                    item.Handler.Release();
                } catch {
                }
            }
        }
    }
}
