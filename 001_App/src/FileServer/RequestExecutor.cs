/*
 * Runs one parsed request through its RequestFilter. It first makes sure the filter has an engine,
 * then registers the connection with ServerHost.helper to get a token. It writes a request line
 * and connection metadata into the native buffer and passes the buffer address to ProcessRequest.
 * Handles returned by TakePendingHandles are processed after the main request. Failures send an
 * error to the client; before registration they release the item's transport, buffer and context
 * directly, and after it they close the token so the registry releases them.
 */
namespace FileServer {
    using App.Configuration;
    using App.Native;
    using App.Resources;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;

    internal sealed class RequestExecutor {

        /// <summary>
        /// Bundles what Run consumes; Run takes over releasing the transport, buffer and context.
        /// </summary>
        public sealed class WorkItem {
            public RequestFilter Handler;
            public NativeBuffer Buffer;
            public PooledContext Context;
            public IoChannel Transport;
        }

        public static void Execute(WorkItem item) {
            Run(item);
        }

        /// <summary>
        /// Takes object and casts; any state that is not a WorkItem is ignored without a response.
        /// </summary>
        private unsafe static void Run(object state) {
            WorkItem item = state as WorkItem;
            if (item == null) {
                return;
            }
            RequestFilter handler = item.Handler;
            // Without a handler, an error is sent and every piece that is present is released.
            if (handler == null) {
                if (item.Transport != null) {
                    ConnectionManager.SendErrorMessage(item.Transport, StringDecoder.CachedText466());
                    item.Transport.Release();
                }
                if (item.Buffer != null) {
                    item.Buffer.Free();
                }
                if (item.Context != null) {
                    item.Context.Release();
                }
                return;
            }
            // The engine is created on first use. On failure the engine reference is cleared so a
            // later request tries again, and a thread abort is reset so the report and log can
            // still run.
            if (handler.Engine == null) {
                try {
                    ServerHost.CreateEngine(handler);
                } catch (Exception exception) {
                    if (exception is ThreadAbortException) {
                        Thread.ResetAbort();
                    }
                    if (handler.Engine != null) {
                        handler.Engine = null;
                    }
                    ConnectionManager.SendErrorReport(item.Transport, exception);
                    item.Transport.Release();
                    item.Buffer.Free();
                    if (item.Context != null) {
                        item.Context.Release();
                    }
                    ServerHost.Log(string.Format(StringDecoder.CachedText467(), Environment.NewLine, exception, handler.AppNameValue));
                    return;
                }
            }
            PooledContext context = item.Context;
            IoChannel transport = item.Transport;
            NativeBuffer buffer = item.Buffer;
            // Returns a positive token, or a negative value when the descriptor's registry slot is
            // already taken. From here on the registry holds the transport and buffer.
            int handle = ServerHost.helper.Register(transport, buffer, handler.AppNameValue, handler.PhysicalRootValue, context.ComputeKey());
            // Registration failed, so the registry holds nothing and everything is freed here.
            if (handle < 0) {
                ConnectionManager.SendErrorMessage(transport, StringDecoder.CachedText468());
                buffer.Free();
                transport.Release();
                context.Release();
                return;
            }
            // Taken before the try so the finally block can close these handles on every exit.
            IList<nint> pending = handler.TakePendingHandles();
            try {
                byte[] postbody = BuildRequestHead(context.Method, context.Path + context.PathInfo, context.QueryString, context.HttpVersion);
                RecordBuffer.WriteBlob(buffer.GetHandle(), postbody);
                // The request line and then the connection metadata go into the same native page,
                // and the handler receives that page's address as a long.
                RecordBuffer.WriteMetadata(buffer.GetHandle(), handle, transport.Descriptor(), (long) transport.Session(), transport.LocalAddress(), transport.RemoteAddress(), context.Port, (int) transport.RemotePort(), (0x80 - buffer.ReservedBytes), context.KeepAlive);
                long address = (long) buffer.GetHandle();
                handler.ProcessRequest(address);
                // This return still runs the finally block, which releases the context.
                if (pending == null) {
                    return;
                }
                foreach (nint pendingHandle in pending) {
                    try {
                        handler.ProcessRequest((long) pendingHandle);
                    } catch {
                        int queued = RecordBuffer.ReadToken((byte*) pendingHandle);
                        if (queued > 0) {
                            ServerHost.helper.Close(queued, false);
                        }
                    }
                }
            } catch (AppDomainUnloadedException) {
                // Passes null to RebindEngine for this app, reports an error naming the app and
                // closes the main token without keep-alive.
                ServerHost.RebindEngine(handler.AppNameValue, handler.HostKey, null);
                AppDomainUnloadedException exception2 = new AppDomainUnloadedException(StringDecoder.CachedText469() + handler.AppNameValue);
                ConnectionManager.SendErrorReport(transport, exception2);
                ServerHost.helper.Close(handle, false);
            } catch (ThreadAbortException) {
                Thread.ResetAbort();
                ConnectionManager.SendErrorMessage(transport, StringDecoder.CachedText470());
                ServerHost.helper.Close(handle, false);
            } catch (Exception exception3) {
                ConnectionManager.SendErrorReport(transport, exception3);
                ServerHost.helper.Close(handle, false);
            } finally {
                context.Release();
                // Runs after success as well as failure: any pending handle whose header holds a
                // token of at least 1 is closed without keep-alive. Closing a token already closed
                // at the catch above only writes a log line, since Find no longer matches it.
                if ((pending != null) && (pending.Count > 0)) {
                    foreach (nint pendingHandle in pending) {
                        int queued = RecordBuffer.ReadToken((byte*) pendingHandle);
                        if (queued >= 1) {
                            ServerHost.helper.Close(queued, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The call passes method, path plus path info, query string and HTTP version in that
        /// parameter order. The template is chosen by whether the query string is empty, and the
        /// result is ASCII-encoded.
        /// </summary>
        private static byte[] BuildRequestHead(string id, string path, string url, string referer) {
            string format = StringDecoder.GetString3();
            if (string.IsNullOrEmpty(url)) {
                format = string.Format(StringDecoder.CachedText471(), id, path, referer);
            } else {
                format = string.Format(StringDecoder.CachedText472(), id, path, url, referer);
            }
            return Encoding.ASCII.GetBytes(format);
        }
    }
}
