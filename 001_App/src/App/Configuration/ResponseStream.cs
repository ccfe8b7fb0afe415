/*
 * Turns CGI-style output from the application into an HTTP response on the client channel. Output
 * that arrives before the header block is complete is accumulated and parsed again on each write.
 * Once the end of the headers is found, the status header becomes the status line, Content-Length
 * and Transfer-Encoding are reconciled, and Server, powered-by and Connection headers are set. The
 * rewritten head is then queued together with any body bytes already received. Later writes go
 * straight to the WriteQueue, chunk-encoded when this layer chose chunked transfer, while
 * remaining counts the declared body bytes still due. The released flag on the shared NativeBuffer
 * holds the keep-alive decision and is cleared whenever the client connection must close.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using App.Native;
using App.Resources;
using FileServer;

namespace App.Configuration {
    internal class ResponseStream {
        private WriteQueue writeQueue;
        private NativeBuffer buffer;
        private static readonly string serverBanner = string.Format(StringDecoder.GetServerBannerFormat(), StringDecoder.GetProductName(), StringDecoder.GetProductVersion());
        private readonly string protocol;
        private bool headersParsed;
        /// <summary>
        /// -1 means no declared length, so the response ends with an empty write; 0 means complete;
        /// a positive value is the body bytes still due; -2 marks a failed response.
        /// </summary>
        private int remaining;
        private bool chunked;
        private byte[] pending;
        private bool aborted;

        public ResponseStream(IoChannel channel, NativeBuffer nativeBuffer, string protocolVersion, Action<WriteQueue> onDrained) {
            buffer = nativeBuffer;
            writeQueue = new WriteQueue(channel, onDrained);
            protocol = protocolVersion;
        }

        public bool IsHeadersParsed() {
            return headersParsed;
        }

        public bool IsFinished() {
            return writeQueue.IsClosed();
        }

        private void ParseHeaders(byte[] data) {
            if (writeQueue == null) {
                throw new Exception(StringDecoder.GetQueueMissingMessage());
            }
            if (headersParsed) {
                return;
            }
            // Searches at most the first 12288 bytes for the end of the headers. If none is found
            // and more than 8192 bytes have accumulated, an error response is queued and the
            // response is marked failed; otherwise it waits for more data.
            int headerLength = PlatformNative.FindHeaderEndFrom(data, data.Length > 12288 ? 12288 : data.Length, false);
            if (headerLength == 0 && data.Length > 1 << 13) {
                byte[] errorResponse = ResponseFactory.CreateErrorResponse();
                writeQueue.Enqueue(errorResponse);
                remaining = -2;
                headersParsed = true;
                return;
            }
            if (headerLength == 0) {
                return;
            }
            headersParsed = true;
            byte[] head = null;
            byte[] body = null;
            head = new byte[headerLength];
            Buffer.BlockCopy(data, 0, head, 0, headerLength);
            int bodyLength = data.Length - headerLength;
            if (bodyLength > 0) {
                body = new byte[bodyLength];
                Buffer.BlockCopy(data, headerLength, body, 0, bodyLength);
            }
            NameValueCollection headers = PlatformNative.ParseHeaderBytes(head);
            // Default status, used when none of the three status header spellings is present.
            string status = StringDecoder.GetString3();
            if (headers.AllKeys.Contains(StringDecoder.GetStatusHeader())) {
                status = headers[StringDecoder.GetStatusHeader()].Trim();
                headers.Remove(StringDecoder.GetStatusHeader());
            } else if (headers.AllKeys.Contains(StringDecoder.GetStatusHeaderVariant())) {
                status = headers[StringDecoder.GetStatusHeaderVariant()].Trim();
                headers.Remove(StringDecoder.GetStatusHeaderVariant());
            } else if (headers.AllKeys.Contains(StringDecoder.GetStatusHeaderFallback())) {
                status = headers[StringDecoder.GetStatusHeaderFallback()].Trim();
                headers.Remove(StringDecoder.GetStatusHeaderFallback());
            }
            string statusLine = StringDecoder.GetDefaultStatusLine();
            if (!string.IsNullOrEmpty(status)) {
                // Keep-alive survives only when the status starts with one of three prefixes; any
                // other status clears released, which later adds a Connection close header.
                bool keepAlive = status.StartsWith(StringDecoder.GetString272()) || status.StartsWith(StringDecoder.GetKeepAliveStatusPrefix2()) || status.StartsWith(StringDecoder.GetKeepAliveStatusPrefix3());
                statusLine = StringDecoder.GetStatusLinePrefix() + status;
                buffer.released = buffer.released & keepAlive;
            }
            // An unparsable or negative value becomes -1. A value of 0 or less drops the header,
            // so Content-Length: 0 is removed but remaining ends at 0 and the response completes.
            // A positive length removes any Transfer-Encoding header.
            int contentLength = -1;
            if (headers.AllKeys.Contains(StringDecoder.GetContentLengthHeader())) {
                if (!int.TryParse(headers[StringDecoder.GetContentLengthHeader()], out contentLength)) {
                    contentLength = -1;
                }
                if (contentLength < -1) {
                    contentLength = -1;
                }
                if (contentLength <= 0) {
                    headers.Remove(StringDecoder.GetContentLengthHeader());
                } else if (headers.AllKeys.Contains(StringDecoder.GetTransferEncodingHeader())) {
                    headers.Remove(StringDecoder.GetTransferEncodingHeader());
                }
            }
            // A Transfer-Encoding supplied by the application is passed through, and
            // Content-Length is dropped unless its first value is the chunked token; chunked stays
            // false, so body bytes are not re-encoded here.
            if (headers.AllKeys.Contains(StringDecoder.GetTransferEncodingHeader())) {
                if (string.Compare(headers.GetValues(StringDecoder.GetTransferEncodingHeader())[0], StringDecoder.GetChunkedToken(), true) != 0) {
                    headers.Remove(StringDecoder.GetContentLengthHeader());
                }
            } else if (contentLength == -1) {
                if (protocol == StringDecoder.GetHttp11Protocol()) {
                    headers[StringDecoder.GetTransferEncodingHeader()] = StringDecoder.GetChunkedValue();
                    chunked = true;
                } else {
                    if (headers.AllKeys.Contains(StringDecoder.GetTransferEncodingHeader())) {
                        headers.Remove(StringDecoder.GetTransferEncodingHeader());
                    }
                    buffer.released = false;
                }
            }
            headers[StringDecoder.GetServerHeader()] = serverBanner;
            headers[StringDecoder.GetPoweredByHeader()] = StringDecoder.GetProductName();
            if (buffer.released) {
                headers.Remove(StringDecoder.GetConnectionHeader());
            } else {
                headers[StringDecoder.GetConnectionHeader()] = StringDecoder.GetCloseValue();
            }
            string headerText = PlatformNative.SerializeHeadersToString(headers, statusLine);
            head = Encoding.ASCII.GetBytes(headerText);
            headerLength = head.Length;
            // Body bytes that arrived together with the headers become the first chunk.
            if (chunked && bodyLength > 0) {
                body = Protocol.EncodeChunk(body, 0, body.Length);
            }
            byte[] output = new byte[headerLength + (body == null ? 0 : body.Length)];
            Buffer.BlockCopy(head, 0, output, 0, headerLength);
            if (bodyLength > 0 && body != null) {
                Buffer.BlockCopy(body, 0, output, headerLength, body.Length);
            }
            // Example: Content-Length 1000 with 300 body bytes received alongside the headers
            // leaves remaining at 700.
            remaining = contentLength;
            if (remaining > 0) {
                remaining -= bodyLength;
                if (remaining < 0) {
                    remaining = 0;
                }
            }
            // A failed enqueue marks the response failed and forces a close; the throw makes
            // WriteBody return Failed.
            if (!writeQueue.Enqueue(output)) {
                buffer.released = false;
                remaining = -2;
                throw new Exception();
            }
        }

        public void Close() {
            writeQueue.Flush();
        }

        public WriteResult Write(byte[] data) {
            return WriteBody(data, data.Length);
        }

        /// <summary>
        /// An empty write signals the end of the application's output. Before the headers are
        /// complete it queues an error response; with chunked transfer it queues the terminating
        /// chunk. In both cases it returns Completed.
        /// </summary>
        public WriteResult WriteBody(byte[] data, int count) {
            if (writeQueue == null || writeQueue.IsClosed() || aborted) {
                return WriteResult.Failed;
            }
            if (data == null || data.Length < 1 || count == 0) {
                if (!headersParsed) {
                    buffer.released = false;
                    byte[] errorResponse = ResponseFactory.CreateErrorResponse();
                    writeQueue.Enqueue(errorResponse);
                    return WriteResult.Completed;
                }
                if (chunked) {
                    byte[] terminator = Protocol.GetTerminator();
                    writeQueue.Enqueue(terminator);
                }
                return WriteResult.Completed;
            }
            // Pieces are appended to pending and the whole accumulation is parsed again, so
            // headers split across several writes are still found.
            if (!headersParsed) {
                if (pending == null) {
                    pending = new byte[count];
                    Buffer.BlockCopy(data, 0, pending, 0, count);
                } else {
                    int pendingLength = pending.Length;
                    Array.Resize(ref pending, count + pendingLength);
                    Buffer.BlockCopy(data, 0, pending, pendingLength, count);
                }
                try {
                    ParseHeaders(pending);
                } catch {
                    return WriteResult.Failed;
                }
                if (headersParsed) {
                    pending = null;
                    // Maps remaining to a result: -2 is Failed, 0 is Completed (declared length
                    // already met), and a positive value or -1 is Pending.
                    if (remaining < -1) {
                        return WriteResult.Failed;
                    }
                    if (remaining <= 0 && remaining != -1) {
                        return WriteResult.Completed;
                    }
                    return WriteResult.Pending;
                }
                // Headers are still incomplete, so the caller should keep writing.
                if (remaining >= -1) {
                    return WriteResult.Pending;
                }
                return WriteResult.Failed;
            }
            bool sent = true;
            if (chunked) {
                // With chunked transfer, each write is sent as exactly one chunk.
                data = Protocol.EncodeChunk(data, 0, count);
                sent = writeQueue.Enqueue(data);
            } else {
                sent = writeQueue.Enqueue(data, 0, count);
            }
            if (sent) {
                if (remaining > 0) {
                    remaining -= count;
                    if (remaining < 0) {
                        remaining = 0;
                    }
                }
            } else {
                buffer.released = false;
                return WriteResult.Failed;
            }
            // Example: with 700 bytes due, a 700-byte write brings remaining to 0 and returns
            // Completed; with -1 the result stays Pending until an empty write.
            if (remaining <= 0 && remaining != -1) {
                return WriteResult.Completed;
            }
            return WriteResult.Pending;
        }
    }
}
