/*
 * Manages pooled stream connections to a FastCGI application, reached either by Unix socket path
 * or by IPv4 address and port. Acquire makes one pass over the shared idle queue: it hands out a
 * connection whose target matches and whose socket still responds, puts live non-matching ones
 * back and closes dead ones, and otherwise opens a new socket. The owning session sends
 * BeginRequest, parameter and stdin records, then calls ReadResponses. ReadResponses routes each
 * incoming record to that session until EndRequest, then either returns the connection to the idle
 * queue or closes it.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using App.Native;
using App.Resources;
using FileServer;
using Mono.Unix;

namespace App.Configuration {
    internal sealed class FastCgiConnection {
        /// <summary>
        /// Shared by all instances; holds connections that finished a request without being marked
        /// for closing.
        /// </summary>
        private static readonly ConcurrentQueue<FastCgiConnection> idlePool = new ConcurrentQueue<FastCgiConnection>();
        private const int receiveTimeout = 1000 * 15; // 15 seconds
        /// <summary>
        /// Serializes record writes so that packets from concurrent senders never interleave on the
        /// socket.
        /// </summary>
        private readonly object sendLock = new object();
        /// <summary>
        /// Creation time in seconds; SendBeginRequest compares it with the current time to retire
        /// connections older than 30 seconds.
        /// </summary>
        private readonly long createdAt = PlatformNative.GetUnixTimeSeconds();
        /// <summary>
        /// Incremented once per ReadResponses call; after more than 100 uses the next request no
        /// longer asks the application to keep the connection.
        /// </summary>
        private int useCount;
        private ProxySession session;
        private string host;
        private int port;
        private string socketPath;
        private Socket socket;
        /// <summary>
        /// When set, the connection is closed after the current response instead of being queued
        /// for reuse.
        /// </summary>
        private bool mustClose;

        /// <summary>
        /// ConnectUnix returns null rather than throwing, so the failure is turned into a
        /// SocketException here and no half-built instance escapes.
        /// </summary>
        private FastCgiConnection(string path) {
            socketPath = path;
            socket = ConnectUnix(path);
            if (socket == null) {
                throw new SocketException((int) SocketError.NotConnected);
            }
        }

        /// <summary>
        /// Same null-to-exception conversion as the Unix constructor, for the TCP connect.
        /// </summary>
        private FastCgiConnection(string address, int tcpPort) {
            host = address;
            port = tcpPort;
            socket = ConnectTcp(address, tcpPort);
            if (socket == null) {
                throw new SocketException((int) SocketError.NotConnected);
            }
        }

        public static FastCgiConnection AcquireByPath(string path, ProxySession owner) {
            return Acquire(path, null, 0, owner);
        }

        public static FastCgiConnection AcquireByEndpoint(string address, int tcpPort, ProxySession owner) {
            return Acquire(null, address, tcpPort, owner);
        }

        /// <summary>
        /// If a freshly created connection fails TryAttach because its socket already looks dead,
        /// it is closed and the whole search runs again, pool scan included.
        /// </summary>
        private static FastCgiConnection Acquire(string path, string address, int tcpPort, ProxySession owner) {
            bool byPath = !string.IsNullOrEmpty(path);
            FastCgiConnection candidate;
            // The count is read once so that candidates put back at the tail are not examined
            // again in the same pass; each entry present at the start is looked at at most once.
            int count = idlePool.Count;
            for (int index = 0; index < count; index++) {
                if (!idlePool.TryDequeue(out candidate)) {
                    break;
                }
                if (byPath) {
                    if (candidate.MatchesPath(path) && candidate.TryAttach(owner)) {
                        return candidate;
                    }
                    if (!candidate.IsDead()) {
                        idlePool.Enqueue(candidate);
                    } else {
                        candidate.Close();
                    }
                } else {
                    if (candidate.MatchesEndpoint(address, tcpPort) && candidate.TryAttach(owner)) {
                        return candidate;
                    }
                    if (!candidate.IsDead()) {
                        idlePool.Enqueue(candidate);
                    } else {
                        candidate.Close();
                    }
                }
            }
            FastCgiConnection created;
            try {
                // A connect failure surfaces as the SocketException thrown by the constructor and
                // reaches the caller unchanged.
                created = byPath ? new FastCgiConnection(path) : new FastCgiConnection(address, tcpPort);
            } catch {
                throw;
            }
            if (created.TryAttach(owner)) {
                return created;
            }
            created.Close();
            return Acquire(path, address, tcpPort, owner);
        }

        public void SendEndOfStdin(ushort requestId) {
            // In FastCGI an empty Stdin record marks the end of the request body.
            Packet packet = new Packet(1, RecordType.Stdin, requestId, new byte[0]);
            SendRecord(packet);
        }

        /// <summary>
        /// On any send failure the socket is closed and the exception rethrown; mustClose keeps the
        /// connection out of the pool.
        /// </summary>
        public void SendRecord(Packet packet) {
            try {
                lock (sendLock) {
                    packet.Send(socket);
                }
            } catch (Exception e) {
                mustClose = true;
                Close();
                throw e;
            }
        }

        public void SendStdinData(ushort requestId, byte[] data) {
            SendStdinChunk(requestId, data, 0, data.Length);
        }

        /// <summary>
        /// Returns without sending anything when data is null, length is below 1, or the slice
        /// would run past the end of the array.
        /// </summary>
        public void SendStdinChunk(ushort requestId, byte[] data, int offset, int length) {
            if (data == null || length < 1 || offset + length > data.Length) {
                return;
            }
            int position = offset;
            int left = length;
            while (left > 0) {
                // A record's content length is a 16-bit field, so 150000 bytes go out as records
                // of 65535, 65535 and 18930 bytes.
                int size = Math.Min(ushort.MaxValue, left);
                Packet packet = new Packet(1, RecordType.Stdin, requestId, data, position, size);
                SendRecord(packet);
                position += size;
                left -= size;
            }
        }

        public void SendBeginRequest(ushort requestId) {
            // The decision is made per request: a connection used more than 100 times or older
            // than 30 seconds drops KeepConnection, so the application closes it afterwards and
            // ReadResponses closes it too.
            mustClose = useCount > 100 || PlatformNative.GetUnixTimeSeconds() - createdAt > 30;
            RequestFlags flags = RequestFlags.KeepConnection;
            if (mustClose) {
                flags = RequestFlags.None;
            }
            // The eight-byte body holds the role as big-endian 1 (Responder), then the flags byte,
            // then five reserved zero bytes.
            Packet packet = new Packet(1, RecordType.BeginRequest, requestId, new byte[] {
                0, 1, (byte) flags, 0, 0, 0, 0, 0,
            });
            SendRecord(packet);
        }

        public void SendAbortRequest(ushort requestId) {
            Packet packet = new Packet(1, RecordType.AbortRequest, requestId, new byte[0]);
            SendRecord(packet);
        }

        /// <summary>
        /// Blocks on the socket, limited by the 15-second receive timeout. A read failure aborts
        /// the session and closes the connection. Records carrying another request id are logged
        /// and skipped. A handler exception closes the connection without pooling it. The loop ends
        /// after EndRequest is handled.
        /// </summary>
        public void ReadResponses() {
            useCount++;
            while (true) {
                Packet packet = new Packet();
                try {
                    packet = new Packet(socket);
                } catch (Exception) {
                    mustClose = true;
                    try {
                        session.Abort();
                    } catch {
                    }
                    break;
                }
                if (packet.GetSessionId() != session.GetSessionId()) {
                    ServerHost.Log(string.Format(StringDecoder.GetSessionMismatchFormat(), session.GetSessionId(), packet.GetSessionId()));
                    continue;
                }
                try {
                    session.HandleResponse(this, packet);
                } catch (Exception ex) {
                    ServerHost.Log(string.Format(StringDecoder.GetResponseErrorFormat(), ex));
                    Close();
                    return;
                }
                if (packet.GetKind() == RecordType.EndRequest) {
                    break;
                }
            }
            if (!mustClose) {
                // The session is cleared before pooling so that the connection carries no owner
                // until TryAttach assigns the next one.
                session = null;
                idlePool.Enqueue(this);
            } else {
                Close();
            }
        }

        /// <summary>
        /// A connection counts as dead when it has no socket, the socket reports not connected, or
        /// the zero-byte probe fails.
        /// </summary>
        private bool IsDead() {
            if (socket == null) {
                return true;
            }
            bool alive = socket.Connected;
            if (alive) {
                alive = IsSocketAlive(socket);
            }
            return !alive;
        }

        private bool MatchesEndpoint(string address, int tcpPort) {
            return host == address && port == tcpPort;
        }

        private bool MatchesPath(string path) {
            return socketPath == path;
        }

        private bool TryAttach(ProxySession owner) {
            if (IsDead()) {
                return false;
            }
            session = owner;
            return true;
        }

        private static Socket ConnectTcp(string address, int tcpPort) {
            // Uses IPAddress.Parse, so the address must be a literal IPv4 address. Sets a
            // 10-second send timeout and returns null when the connect throws.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP) {
                SendTimeout = 1000 * 10,
                ReceiveTimeout = receiveTimeout
            };
            try {
                // Disables Nagle batching so small records are sent at once; a failure to set the
                // option is ignored.
                socket.NoDelay = true;
            } catch {
            }
            try {
                socket.Connect(IPAddress.Parse(address), tcpPort);
            } catch {
                try {
                    socket.Close();
                } catch {
                }
                socket = null;
            }
            return socket;
        }

        private static Socket ConnectUnix(string path) {
            // Same timeouts as the TCP path; returns null instead of throwing when the connect
            // fails.
            UnixEndPoint unixEndPoint = new UnixEndPoint(path);
            Socket socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP) {
                SendTimeout = 1000 * 10,
                ReceiveTimeout = receiveTimeout
            };
            try {
                socket.Connect(unixEndPoint);
            } catch {
                try {
                    socket.Close();
                } catch {
                }
                socket = null;
            }
            return socket;
        }

        private void Close() {
            CloseSocket(socket);
        }

        /// <summary>
        /// Shuts down both directions before closing. A disposed socket returns early, and so does
        /// a SocketException with error code 10038; any other shutdown error still falls through to
        /// Close.
        /// </summary>
        private static void CloseSocket(Socket target) {
            if (target == null) {
                return;
            }
            try {
                if (target.Connected) {
                    target.Shutdown(SocketShutdown.Both);
                }
            } catch (ObjectDisposedException) {
                return;
            } catch (SocketException ex) {
                if (ex.ErrorCode == 10038) {
                    return;
                }
            } catch {
            }
            try {
                target.Close();
            } catch (SocketException) {
            } catch (ObjectDisposedException) {
            } catch {
            }
        }

        /// <summary>
        /// A zero-byte send probes the connection without putting data on it. Success counts as
        /// alive, and so does a SocketException whose native code is 10035; every other outcome
        /// counts as dead.
        /// </summary>
        private static bool IsSocketAlive(Socket target) {
            if (target == null || !target.Connected) {
                return false;
            }
            bool alive = false;
            try {
                byte[] probe = new byte[1];
                target.Send(probe, 0, SocketFlags.None);
                alive = true;
            } catch (SocketException e) {
                if (e.NativeErrorCode.Equals(10035)) {
                    alive = true;
                }
            } catch {
            }
            return alive;
        }
    }
}
