using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using App.Native;
using App.Resources;

namespace App.Configuration
{

    /// <summary>
    /// Simple class for keeping track of a server to connect to
    /// </summary>
    internal sealed class Connector
    {

        private RequestSession parent;
        readonly string host = StringDecoder.GetString3();
        readonly string serverName = StringDecoder.GetString3();
        readonly string prefix = StringDecoder.GetString3();
        private readonly int port;
        private global::FileServer.IoChannel clientSock;
        private bool closed;
        private bool cleaned;
        private byte[] rxBuffer;
        private string origin;
        private bool persistent;

        public string GetOrigin()
        {
            return origin;
        }

        private void SetOrigin(string p)
        {
            origin = p;
        }

        public string GetAuthority()
        {
            if (port != 80)
            {
                return serverName + StringDecoder.LookupString809() + port;
            }
            else
            {
                return serverName;
            }
        }

        public bool GetPersistent()
        {
            return persistent;
        }

        private void SetPersistent(bool p)
        {
            persistent = p;
        }

        /// <summary>
        /// Default constructor and connect
        /// </summary>
        public Connector(RequestSession p, LocationRule config, int replaylen)
        {
            // Allocate receive buffer
            rxBuffer = new byte[32768];

            // Store parent
            parent = p;

            // Which server do we use?
            int server_num;

            // connect to next proxy target
            int svcnt = config.Tags.Length + 1;

            // Which socket are we going to use?
            int socktouse = 0;

            bool choosenext = (replaylen != -1);

            for (int k = 0; k < svcnt; k++)
            {

                if (!choosenext)
                {
                    server_num = random.Next(config.Ports.Length);
                }
                else
                {
                    server_num = replaylen;
                }

                IPAddress serveraddr;
                try
                {
                    serveraddr = DnsCache.Lookup(config.Tags[server_num]);
                    if (serveraddr == null)
                    {
                        serveraddr = Dns.GetHostAddresses(config.Tags[server_num])[0];
                        if (serveraddr == null)
                        {
                            continue;
                        }
                        DnsCache.Store(config.Tags[server_num], serveraddr);
                    }
                }
                catch
                {
                    if (choosenext)
                    {
                        throw;
                    }
                    continue;
                }

                socktouse = PosixApi.ConnectWithTimeout(serveraddr.ToString(), config.Ports[server_num], 2000);

                if (socktouse < 1)
                {
                    if (choosenext)
                    {
                        throw new Exception();
                    }
                    continue;
                }

                // Assign chosen config option to globals
                host = config.Aliases[server_num];
                port = config.Ports[server_num];
                serverName = config.Tags[server_num];
                prefix = config.Prefix;

                SetPersistent(config.IsEnabled);
                break;

            }

            if (socktouse < 3)
            {
                throw new Exception(StringDecoder.LookupString1064());
            }

            // create sock and stream
            try
            {
                clientSock = new global::FileServer.IoChannel(socktouse);
            }
            catch (Exception ex)
            {
                PosixApi.Shutdown(socktouse, 2);
                PosixApi.Close(socktouse);
                throw new Exception(StringDecoder.LookupString1065() + Environment.NewLine + ex.ToString());
            }

        }

        ~Connector()
        {
            rxBuffer = null;
        }

        /// <summary>
        /// URL conversion
        /// </summary>
        string ConvertUrl(string url)
        {
            // do not modify if not needed
            if (string.Compare(host, prefix, true) == 0 || string.IsNullOrEmpty(prefix) || host.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }

            // try to match URL
            var rest = url.Substring(prefix.Length);
            if (!string.IsNullOrEmpty(rest) && rest[0] == '/')
            {
                rest = rest.Substring(1);
            }

            if (host.EndsWith(StringDecoder.GetString16()))
            {
                return host + rest;
            }
            else
            {
                return host + StringDecoder.GetString16() + rest;
            }
        }

        /// <summary>
        /// Apply post conversion
        /// </summary>
        string PostConvert(string @in, string hostname)
        {
            // 0. If persistent, do not modify
            if (GetPersistent())
            {
                return @in;
            }

            // 1. is the input null?
            if (string.IsNullOrEmpty(@in))
            {
                return @in;
            }

            // 2. if the hostname is not given, then there is nothing to convert to
            if (string.IsNullOrEmpty(hostname))
            {
                return @in;
            }

            // Build search match
            var matchhost = StringDecoder.LookupString808() + hostname + prefix;
            if (!matchhost.EndsWith(StringDecoder.GetString16()))
            {
                matchhost += StringDecoder.GetString16();
            }

            // Is there a match inside?
            if (!@in.StartsWith(matchhost, StringComparison.CurrentCultureIgnoreCase))
            {
                return @in;
            }

            // Build destination convert
            var destconvert = StringDecoder.LookupString808() + serverName + (port != 80 ? StringDecoder.LookupString809() + port : StringDecoder.GetString3()) + host;
            if (!destconvert.EndsWith(StringDecoder.GetString16()))
            {
                destconvert += StringDecoder.GetString16();
            }

            // Build junction from convert & input
            var restofstring = @in.Substring(matchhost.Length);
            if (!string.IsNullOrEmpty(restofstring) && restofstring[0] == '/')
            {
                restofstring = restofstring.Substring(1);
            }
            var ret = destconvert + restofstring;

            // return post conversion
            return ret;
        }

        /// <summary>
        /// Builds the request line
        /// </summary>
        private static byte[] BuildRequestLine(string method, string httpver, string url, byte[] bodyBytes)
        {
            var hasReplay = bodyBytes != null && bodyBytes.Length != 0;

            var executeStr = Encoding.ASCII.GetBytes(method + StringDecoder.GetString11() + (hasReplay ? url + StringDecoder.LookupString834() : url));
            var infoStr = Encoding.ASCII.GetBytes(StringDecoder.GetString11() + httpver + StringDecoder.GetString345());
            var output = new byte[executeStr.Length + infoStr.Length + (hasReplay ? bodyBytes.Length : 0)];
            int offset = 0;

            Buffer.BlockCopy(executeStr, 0, output, 0, executeStr.Length);
            offset += executeStr.Length;

            if (hasReplay)
            {
                Buffer.BlockCopy(bodyBytes, 0, output, offset, bodyBytes.Length);
                offset += bodyBytes.Length;
            }

            Buffer.BlockCopy(infoStr, 0, output, offset, infoStr.Length);

            return output;
        }

        /// <summary>
        /// Send request onwards, do post convert where possible
        /// </summary>
        public void Send(string method, string url, byte[] query, string httpver, NameValueCollection collection, byte[] body, string curr_url)
        {
            // create headers if none are given
            if (collection == null)
            {
                collection = new NameValueCollection();
            }

            // remove header if it exists
            if (!string.IsNullOrEmpty(collection == null
                ? string.Empty
                : collection[StringDecoder.LookupString797()]))
            {
                collection.Remove(StringDecoder.LookupString797());
            }

            // convert url
            var converturl = ConvertUrl(url);

            // construct request
            var firstpassed_request = BuildRequestLine(method, httpver, converturl, query);

            // apply post convert
            if (collection.AllKeys.Contains(StringDecoder.GetString375()))
            {
                SetOrigin(collection[StringDecoder.GetString375()]);
            }
            else
            {
                SetOrigin(curr_url);
            }

            if (!string.IsNullOrEmpty(GetOrigin()))
            {
                collection[StringDecoder.LookupString1066()] = GetOrigin();
            }

            if (collection.AllKeys.Contains(StringDecoder.LookupString858()) && !GetPersistent() && !string.IsNullOrEmpty(collection[StringDecoder.LookupString858()]))
            {
                collection[StringDecoder.LookupString858()] = PostConvert(collection[StringDecoder.LookupString858()], GetOrigin());
            }

            if (collection.AllKeys.Contains(StringDecoder.GetString375()) && !GetPersistent())
            {
                var hval = serverName;
                if (port != 80)
                {
                    hval = serverName + StringDecoder.LookupString809() + port;
                }
                collection[StringDecoder.GetString375()] = hval;
            }

            // see if there is content length header
            int clen = 0;
            string strcontentlen = collection.AllKeys.Contains(StringDecoder.LookupString1054()) ? collection[StringDecoder.LookupString1054()] : StringDecoder.GetString3();
            if (!string.IsNullOrEmpty(strcontentlen) && !int.TryParse(strcontentlen, out clen))
            {
                clen = -1;
            }

            if (clen < 0)
            {
                if (method == StringDecoder.LookupString801())
                {
                    Shutdown();
                    return;
                }
                else
                {
                    clen = 0;
                }
            }

            byte[] fnlrequest = PlatformNative.SerializeHeaders(collection, firstpassed_request);

            if (clen == 0)
            {
                Transmit(fnlrequest);
            }
            else
            {
                if (body != null && body.Length >= clen)
                {
                    byte[] combined = PlatformNative.ConcatBytes(fnlrequest, body);
                    Transmit(combined);
                }
                else
                {
                    Shutdown();
                    throw new Exception();
                }
            }

        }
         
        /// <summary>
        /// Socket read callback
        /// </summary>
        void OnRead(global::FileServer.IoChannel f, int sr, object o)
        {
            // Forward packet onwards, close if broken connection
            if (sr < 1)
            {
                Shutdown();
                return;
            }

            try
            {
                var ba2 = new byte[sr];
                Buffer.BlockCopy(rxBuffer, 0, ba2, 0, sr);
                int brs = parent.WriteBody(ba2, sr);

                // parent may halt data, or signal close
                if (brs == 0 || brs < -1)
                {
                    if (brs == 0)
                    {
                        closed = true;
                    }
                    Shutdown();
                    return;
                }
            }
            catch (Exception)
            {
                Shutdown();
                return;
            }

            if (!global::FileServer.BufferSendExtensions.ReadWithCallback(f, rxBuffer, 0, rxBuffer.Length, null, OnRead))
            {
                Shutdown();
                return;
            }
        }

        /// <summary>
        /// Socket write callback
        /// </summary>
        void OnWrite(global::FileServer.IoChannel f, object o, bool wasDead)
        {
            // Closed?
            if (wasDead)
            {
                parent.Finish();
                Shutdown();
                return;
            }

            // Return to reading
            if (!global::FileServer.BufferSendExtensions.ReadWithCallback(f, rxBuffer, 0, rxBuffer.Length, null, OnRead))
            {
                Shutdown();
                return;
            }
        }

        private void Transmit(byte[] op)
        {
            if (closed)
            {
                Shutdown();
                return;
            }

            if (!global::FileServer.SendExtensions.SendAsync(clientSock, op, new global::FileServer.CompletionCallback(OnWrite)))
            {
                Shutdown();
                throw new Exception(StringDecoder.LookupString1067());
            }
        }

        // Cleanup
        void Shutdown()
        {
            // Clean up
            if (cleaned)
            {
                return;
            }

            cleaned = true;

            if (parent != null)
            {
                if (!closed)
                {
                    parent.Cancel();
                }
                parent = null;
            }

            if (clientSock != null)
            {
                clientSock.Release();
                clientSock = null;
            }
        }

        /// <summary>
        /// Cleanup with no propagation (i.e. sent prior to close by parent)
        /// </summary>
        public void Abort()
        {
            closed = true;
            Shutdown();
        }

        static readonly Random random = new Random();

    }
}
