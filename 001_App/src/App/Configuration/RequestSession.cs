using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading;
using App.Native;
using App.Resources;

namespace App.Configuration
{

    /// <summary>
    /// Proxies a request to an upstream server
    /// </summary>
    internal sealed class RequestSession
    {
        /// <summary>
        /// State kept while the request body is read
        /// </summary>
        struct PendingState
        {
            public LocationRule Endpoint;
            public string Method;
            public string Path;
            public byte[] Preamble;
            public string HttpVersion;
            public int EndpointIndex;
            public NameValueCollection Headers;
            public string StatusLine;
            public byte[] HeaderBytes;
        }

        #region Private variables

        private readonly SiteConfig parent;

        // count of response body bytes still to be forwarded, -1 if unknown
        private int bytesToForward = -1;

        // source http stream from web browser
        private global::FileServer.NativeBuffer clStm;
        // source sock from web browser
        private global::FileServer.IoChannel clSock;
        // connection to the upstream server
        private Connector proxyClientObj;
        // write queue towards the web browser
        private global::FileServer.WriteQueue writeQueue;

        // indicates that the response headers have been processed
        private bool HTTPRD;
        // caches the response received so far
        private byte[] bodyBytes;

        // response was malformed or could not be forwarded
        private bool HTTPMALFORMED;
        // response uses chunked transfer encoding
        private bool chunked;
        private int cleanupRef;

        // indicates if cleanup has been done
        private bool clean;
        // indicates that the upstream connection is closing
        private bool closing;

        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public RequestSession(SiteConfig site)
        {
            parent = site;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~RequestSession()
        {
            if (!clean)
            {
                try
                {
                    Cleanup((clStm != null) && clStm.released);
                }
                catch (Exception ex)
                {
                    LogMessage(string.Format(StringDecoder.LookupString1052(), ex));
                }
            }
        }

        /// <summary>
        /// Begin processing
        /// </summary>
        public unsafe void BeginRequest(global::FileServer.IoChannel s, global::FileServer.NativeBuffer t, global::FileServer.PooledContext context, LocationRule config)
        {

            // store references on objects & streams
            clSock = s;

            if (context.RequestPath.Length < parent.BasePath.Length)
            {

                s.Release();
                t.Free();

            }
            else
            {
                if (config.Tags == null)
                {

                    t.Free();
                    s.Release();

                }
                else
                {

                    writeQueue = new global::FileServer.WriteQueue(s, OnQueueDrained);

                    clStm = t;

                    var ipremote = PlatformNative.UintToIPv4String(s.LocalAddress());
                    if (s.LocalPort() != 80)
                    {
                        ipremote = string.Format(StringDecoder.LookupString1053(), ipremote, s.LocalPort());
                    }

                    var coll = RecordBuffer.ReadParams(t.GetHandle());
                    byte[] bodyStart = null;
                    int server_num = -1;

                    if (!String.IsNullOrEmpty(config.Label) && config.Policy == UpstreamPolicy.ByRequestField && coll.AllKeys.Contains(config.Label))
                    {
                        string val = coll.Get(config.Label);
                        if (!string.IsNullOrEmpty(val))
                        {
                            if (!int.TryParse(val, out server_num))
                            {
                                server_num = val.GetHashCode();
                            }

                            if (server_num != -1)
                            {
                                server_num = Math.Abs(server_num);
                            }
                        }

                    }

                    if (server_num == -1 && config.Policy == UpstreamPolicy.ByClientAddress)
                    {
                        server_num = (int)s.RemoteAddress();
                        if (server_num < 0)
                        {
                            server_num = Math.Abs(server_num);
                        }
                    }

                    if (server_num != -1)
                    {
                        server_num = server_num % config.Tags.Length;
                    }

                    // Read request bodies completely before connecting
                    if (context.reusable || context.Method == StringDecoder.LookupString802() || context.Method == StringDecoder.LookupString803())
                    {
                        bodyStart = RecordBuffer.ReadRemainder(t.GetHandle());
                        RecordBuffer.ClearHeader(t.GetHandle());

                        int len;

                        if (!int.TryParse(coll[StringDecoder.LookupString1054()], out len))
                        {
                            len = -1;
                        }

                        if (len < 0)
                        {
                            s.Release();
                            t.Free();
                            clStm = null;
                            return;
                        }

                        var curlen = (bodyStart == null) ? 0 : bodyStart.Length;

                        if (curlen < len)
                        {
                            var prs = new PendingState
                            {
                                HttpVersion = context.HttpVersion,
                                Method = context.Method,
                                Path = context.Path,
                                Preamble = context.Payload,
                                Endpoint = config,
                                Headers = coll,
                                StatusLine = ipremote,
                                HeaderBytes = bodyStart,
                                EndpointIndex = server_num
                            };

                            new global::FileServer.AsyncReader(s, len - curlen, OnBodyRead, prs);

                            return;

                        }

                    }

                    try
                    {
                        Connect(config, server_num);
                        if (proxyClientObj == null)
                        {
                            throw new NullReferenceException(StringDecoder.LookupString1055());
                        }
                        proxyClientObj.Send(context.Method, context.Path, context.Payload, context.HttpVersion, coll, bodyStart, ipremote);
                    }
                    catch (Exception)
                    {
                        if (clStm != null)
                        {
                            clStm.released = false;
                        }
                        Finish();
                        Cleanup(true);
                    }

                }

            }

        }

        /// <summary>
        /// Process the rest of the request body from the web browser
        /// </summary>
        void OnBodyRead(int bytesn, byte[] ba, object o)
        {
            if (bytesn == 0 || bytesn == -1)
            {
                Cleanup(true);
                return;
            }
            var prs = (PendingState)o;
            try
            {
                // combine the bytes already read with the rest of the body
                var body = ba;
                if (prs.HeaderBytes != null)
                {
                    body = new byte[ba.Length + prs.HeaderBytes.Length];
                    Buffer.BlockCopy(prs.HeaderBytes, 0, body, 0, prs.HeaderBytes.Length);
                    Buffer.BlockCopy(ba, 0, body, prs.HeaderBytes.Length, ba.Length);
                }
                Connect(prs.Endpoint, prs.EndpointIndex);

                if (proxyClientObj == null)
                {
                    throw new NullReferenceException(StringDecoder.LookupString1055());
                }
                proxyClientObj.Send(prs.Method, prs.Path, prs.Preamble, prs.HttpVersion, prs.Headers, body, prs.StatusLine);
            }
            catch (Exception)
            {
                // close connection and cleanup if unable to connect to server
                if (clStm != null)
                {
                    clStm.released = false;
                }
                Finish();
                Cleanup(true);
            }

        }

        /// <summary>
        /// Close connection (called by the upstream connection)
        /// </summary>
        public void Cancel()
        {

            if (closing || clean)
            {
                return;
            }

            closing = true;

            proxyClientObj = null;

            if (!HTTPRD)
            {
                ProcessResponseHeaders();
            }

            writeQueue.Flush();

        }

        public void Finish()
        {
            if (clean)
            {
                return;
            }
            if (!HTTPRD && writeQueue != null)
            {
                HTTPRD = true;

                byte[] data = global::FileServer.ResponseFactory.CreateErrorResponse();
                writeQueue.Enqueue(data);
            }

            if (writeQueue != null)
            {
                writeQueue.Flush();
            }
        }

        /// <summary>
        /// Checks whether the data ends with the last chunk of a chunked body
        /// </summary>
        static unsafe bool IsChunkTerminator(byte[] data)
        {
            if (data == null || data.Length < 5)
            {
                return false;
            }
            int length = data.Length;
            if (data[length - 5] != '0')
            {
                return false;
            }
            if (length > 5 && data[length - 6] != '\n')
            {
                return false;
            }
            fixed (byte* ptr = data)
            {
                if (*(int*)(ptr + (length - 4)) != 168626701)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Called when the write queue towards the web browser is done
        /// </summary>
        void OnQueueDrained(global::FileServer.WriteQueue queue)
        {
            if (Interlocked.CompareExchange(ref cleanupRef, 1, 0) == 1)
            {
                return;
            }
            var stm = clStm;
            bool keepAlive = stm != null && stm.released && !queue.IsClosed();
            if (keepAlive)
            {
                global::FileServer.ConnectionManager.ServeConnection(stm);
            }
            HTTPRD = true;
            Cleanup(!keepAlive);
        }

        private void LogMessageInternal(string msg)
        {
            LogMessage(msg);
        }

        /// <summary>
        /// Receives data from the upstream server
        /// </summary>
        public int WriteBody(byte[] ba, int br)
        {
            if (clean || writeQueue == null)
            {
                return 0;
            }

            return ForwardResponse(ba, br);
        }

        /// <summary>
        /// Minimal processing of received data
        /// </summary>
        int ForwardResponse(byte[] ba, int br)
        {
            if (HTTPRD == false)
            {
                if (bodyBytes == null)
                {
                    bodyBytes = new byte[br];
                    System.Buffer.BlockCopy(ba, 0, bodyBytes, 0, br);
                }
                else
                {
                    var currLen = bodyBytes.Length;

                    Array.Resize(ref bodyBytes, currLen + br);
                    System.Buffer.BlockCopy(ba, 0, bodyBytes, currLen, br);
                }

                ProcessResponseHeaders();

                if (!HTTPRD)
                {
                    return -1;
                }

                if (HTTPMALFORMED)
                {
                    return 0;
                }

                bodyBytes = null;

                return bytesToForward;
            }

            if (bytesToForward == 0)
            {
                return 0;
            }

            bool lastChunk = chunked && IsChunkTerminator(ba);

            if (writeQueue == null)
            {
                throw new Exception(StringDecoder.LookupString1056());
            }
            bool queued = writeQueue.Enqueue(ba, 0, br);
            if (queued && bytesToForward != -1)
            {
                bytesToForward -= br;

                if (bytesToForward < 0)
                {
                    bytesToForward = 0;
                }

                if (bytesToForward == 0)
                {
                    writeQueue.Flush();
                }
            }

            if (!queued || (writeQueue != null && writeQueue.IsClosed()))
            {
                clStm.released = false;
                Cleanup(true);
            }

            if (lastChunk)
            {
                writeQueue.Flush();
                bytesToForward = 0;
            }

            if (!queued)
            {
                return 0;
            }

            return this.bytesToForward;
        }

        /// <summary>
        /// Response header fixes
        /// </summary>
        void ProcessResponseHeaders()
        {

            // Have we got all of the headers?
            if (HTTPRD || bodyBytes == null)
            {
                return;
            }

            int indexOfHeadersStop = PlatformNative.FindHeaderEnd(bodyBytes, false);
            if (indexOfHeadersStop < 19)
            {
                return;
            }

            HTTPRD = true;

            int headersLen = 0;
            var headers = PlatformNative.ReadLineBytesAt(bodyBytes, 0, indexOfHeadersStop, ref headersLen);
            if (headers == null || headers.Length < 15 || Encoding.ASCII.GetString(bodyBytes, 0, 7).ToUpper() != StringDecoder.LookupString1057())
            {
                clStm.released = false;
                HTTPMALFORMED = true;

                byte[] inserr = global::FileServer.ResponseFactory.CreateErrorResponse();
                writeQueue.Enqueue(inserr);
                writeQueue.Flush();

                bytesToForward = -100;
                return;
            }

            if (headers[7] != '1')
            {
                clStm.released = false;
            }

            // keep the connection alive only for these status codes
            if (clStm.released)
            {

                if (headers[9] == '1')
                {
                    clStm.released = true;
                }
                else if (headers[9] == '2')
                {
                    clStm.released = true;
                }
                else if (headers[9] == '3' && headers[11] == '4')
                {
                    clStm.released = true;
                }
                else if (headers[9] == '4' && headers[11] == '4')
                {
                    clStm.released = true;
                }
                else if (headers[9] == '5' && headers[11] == '0')
                {
                    clStm.released = true;
                }
                else
                {
                    clStm.released = false;
                }
            }

            int bt = bodyBytes.Length;
            byte[] body; byte[] cachedBodyBytes;
            if (indexOfHeadersStop >= bt)
            {

                body = new byte[indexOfHeadersStop - headersLen];
                System.Buffer.BlockCopy(bodyBytes, headersLen, body, 0, body.Length);
                cachedBodyBytes = null;

            }
            else
            {
                body = new byte[indexOfHeadersStop - headersLen];
                System.Buffer.BlockCopy(bodyBytes, headersLen, body, 0, body.Length);
                cachedBodyBytes = new byte[bt - indexOfHeadersStop];
                System.Buffer.BlockCopy(bodyBytes, indexOfHeadersStop, cachedBodyBytes, 0, cachedBodyBytes.Length);
            }

            // parse headers out
            var coll = PlatformNative.ParseHeaderBytes(body);

            if (coll.AllKeys.Contains(StringDecoder.LookupString1058()))
            {
                var hval = coll.GetValues(StringDecoder.LookupString1058());
                if (hval != null)
                {
                    if (string.Compare(hval[0].Trim(), StringDecoder.LookupString1059(), true) == 0)
                    {
                        chunked = true;
                        bytesToForward = -1;
                        coll.Remove(StringDecoder.LookupString1054());
                    }
                    else
                    {
                        clStm.released = false;
                    }
                }
            }
            else if (coll.AllKeys.Contains(StringDecoder.LookupString1054()))
            {
                var bodylen = coll.GetValues(StringDecoder.LookupString1054());
                if (bodylen != null && bodylen.Length != 0)
                {
                    var content_len = 0;
                    if (!int.TryParse(bodylen[0].Trim(), out content_len) || content_len < 0)
                    {
                        coll.Remove(StringDecoder.LookupString1054());
                        clStm.released = false;
                    }
                    else
                    {
                        // a valid length tells how much body data is left to forward
                        bytesToForward = content_len;
                    }
                }
                else
                {
                    coll.Remove(StringDecoder.LookupString1054());
                    clStm.released = false;
                }
            }
            else
            {
                clStm.released = false;
            }

            // fix up headers
            var platformName = PlatformNative.GetPlatformName();
            coll[StringDecoder.LookupString918()] = string.Format(StringDecoder.LookupString824(), StringDecoder.CachedText508(), StringDecoder.CachedText509(), platformName);
            coll[StringDecoder.LookupString1060()] = StringDecoder.CachedText508();
            var hostVal = coll[StringDecoder.GetString375()];
            if (!string.IsNullOrEmpty(hostVal) && !proxyClientObj.GetPersistent())
            {
                hostVal = proxyClientObj.GetOrigin();

                if (!string.IsNullOrEmpty(hostVal))
                {
                    coll[StringDecoder.GetString375()] = hostVal;
                }
                else
                {
                    coll.Remove(StringDecoder.GetString375());
                }

            }

            hostVal = coll[StringDecoder.LookupString1061()];
            if (!string.IsNullOrEmpty(hostVal) && !proxyClientObj.GetPersistent())
            {
                hostVal = hostVal.Replace(proxyClientObj.GetAuthority(), proxyClientObj.GetOrigin());
                coll[StringDecoder.LookupString1061()] = hostVal;
            }

            if (!clStm.released)
            {// connection will close
                coll[StringDecoder.LookupString1062()] = StringDecoder.LookupString782();
            }
            else if (coll.AllKeys.Contains(StringDecoder.LookupString1062()))
            {// keep-alive, remove it
                coll.Remove(StringDecoder.LookupString1062());
            }


            // serialize out again
            body = PlatformNative.SerializeHeaders(coll, headers);

            if (bytesToForward != -1)
            {
                var localBodyLen = cachedBodyBytes != null ? cachedBodyBytes.Length : 0;
                bytesToForward -= localBodyLen;

                if (bytesToForward < 0)
                {
                    bytesToForward = 0;
                }
            }

            if (writeQueue == null)
            {
                throw new Exception(StringDecoder.LookupString1063());
            }

            if (!writeQueue.Enqueue(body, 0, body.Length, cachedBodyBytes, 0, cachedBodyBytes != null ? cachedBodyBytes.Length : 0) || writeQueue.IsClosed())
            {

                clStm.released = false;
                bytesToForward = 0;
                HTTPMALFORMED = true;
                return;
            }

            if (chunked && cachedBodyBytes != null && IsChunkTerminator(cachedBodyBytes))
            {
                bytesToForward = 0;
            }

            if (bytesToForward == 0)
            {
                writeQueue.Flush();
            }

        }

        /// <summary>
        /// Clean up variables
        /// </summary>
        void Cleanup(bool force)
        {

            if (clean)
            {
                return;
            }

            clean = true;

            if (writeQueue != null && !force)
            {
                // not signalled for closing yet
                if (!HTTPRD && !HTTPMALFORMED)
                {
                    ProcessResponseHeaders();
                }

                try
                {
                    writeQueue.Flush();
                }
                catch { }

                if (writeQueue != null && writeQueue.IsClosed())
                {
                    force = true;
                }
            }

            if (proxyClientObj != null)
            {
                if (!closing)
                {
                    proxyClientObj.Abort();
                }
                proxyClientObj = null;
            }

            if (clSock != null)
            {
                if (force)
                {
                    clSock.Release();
                }
                clSock = null;
            }

            if (force && clStm != null)
            {
                clStm.Free();
            }
            clStm = null;
            clSock = null;
            writeQueue = null;

        }

        /// <summary>
        /// Connects to the upstream server
        /// </summary>
        void Connect(LocationRule config, int server_num)
        {
            try
            {
                proxyClientObj = new Connector(this, config, server_num);
            }
            catch (Exception)
            {
                proxyClientObj = null;
                throw;
            }
        }

        public void LogMessage(string msg)
        {
            global::FileServer.ServerHost.Log(msg);
        }
    }
}
