using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using App.Configuration;
using Xunit;

namespace Tests
{
    // The FastCGI records as ProxySession and FastCgiConnection write them (Packet, NameValuePair)
    // and read them back (Packet(Socket), ProxySession.ParseEndRequest), against a peer on a
    // loopback socket pair that checks the FastCGI 1.0 wire format.
    public class FastCgiTests : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<Socket> sockets = new List<Socket>();

        public FastCgiTests()
        {
            listener.Start();
        }

        public void Dispose()
        {
            foreach (Socket socket in sockets)
            {
                socket.Close();
            }
            listener.Stop();
        }

        private Socket Accept()
        {
            Socket peer = listener.AcceptSocket();
            peer.ReceiveTimeout = 10000;
            sockets.Add(peer);
            return peer;
        }

        private int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private static byte[] Receive(Socket socket, int count)
        {
            byte[] data = new byte[count];
            for (int done = 0; done < count;)
            {
                int received = socket.Receive(data, done, count - done, SocketFlags.None);
                Assert.True(received > 0);
                done += received;
            }
            return data;
        }

        private static Packet Expect(Socket socket, RecordType kind, ushort id)
        {
            var packet = new Packet(socket);
            Assert.Equal(1, packet.GetVersion());
            Assert.Equal(kind, packet.GetKind());
            Assert.Equal(id, packet.GetSessionId());
            return packet;
        }

        [Fact]
        public void ExchangesARequestAndItsResponseWithAPeer()
        {
            var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000 };
            sockets.Add(client);
            client.Connect(IPAddress.Loopback, Port);
            Socket peer = Accept();

            var parameters = new Dictionary<string, string> { { "SCRIPT_FILENAME", "/srv/a.php" }, { "HTTP_COOKIE", new string('c', 200) } };
            byte[] encoded = NameValuePair.EncodeDictionary(parameters);
            new Packet(1, RecordType.BeginRequest, 7, new byte[] { 0, 1, (byte)RequestFlags.KeepConnection, 0, 0, 0, 0, 0 }).Send(client);
            new Packet(1, RecordType.Params, 7, encoded).Send(client);
            new Packet(1, RecordType.Params, 7, new byte[0]).Send(client);
            new Packet(1, RecordType.Stdin, 7, Encoding.ASCII.GetBytes("a=1")).Send(client);
            new Packet(1, RecordType.Stdin, 7, new byte[0]).Send(client);

            // FastCGI 1.0: version, type, request id, content length (big-endian), padding, reserved.
            Assert.Equal(new byte[] { 1, 1, 0, 7, 0, 8, 0, 0, 0, 1, 1, 0, 0, 0, 0, 0 }, Receive(peer, 16));
            byte[] pairs = Expect(peer, RecordType.Params, 7).GetPayload();
            Assert.Equal(encoded, pairs);
            // a name or value over 127 bytes takes a four-byte length with the top bit set
            Assert.Equal(new byte[] { 15, 10 }, new[] { pairs[0], pairs[1] });
            int cookie = 2 + 15 + 10;
            Assert.Equal(new byte[] { 11, 0x80, 0, 0, 200 }, new[] { pairs[cookie], pairs[cookie + 1], pairs[cookie + 2], pairs[cookie + 3], pairs[cookie + 4] });
            Assert.Equal((IDictionary<string, string>)parameters, NameValuePair.DecodeDictionary(pairs));
            Assert.Equal(0, Expect(peer, RecordType.Params, 7).GetPayloadLength());
            // "a=1" is padded to eight bytes, and the next record is still read from its start
            Assert.Equal("a=1", Encoding.ASCII.GetString(Expect(peer, RecordType.Stdin, 7).GetPayload()));
            Assert.Equal(0, Expect(peer, RecordType.Stdin, 7).GetPayloadLength());

            byte[] body = Encoding.ASCII.GetBytes("Status: 200 OK\r\nContent-Type: text/plain\r\n\r\nhi");
            new Packet(1, RecordType.Stdout, 7, body).Send(peer);
            new Packet(1, RecordType.EndRequest, 7, new byte[] { 0, 0, 0, 0, (byte)ErrorCode.RequestComplete, 0, 0, 0 }).Send(peer);
            new Packet(1, RecordType.EndRequest, 7, new byte[] { 0, 0, 1, 2, (byte)ErrorCode.Overloaded, 0, 0, 0 }).Send(peer);

            Assert.Equal(body, Expect(client, RecordType.Stdout, 7).GetPayload());
            Assert.Equal(Tuple.Create(0, ErrorCode.RequestComplete), EndStatus(Expect(client, RecordType.EndRequest, 7)));
            Assert.Equal(Tuple.Create(258, ErrorCode.Overloaded), EndStatus(Expect(client, RecordType.EndRequest, 7)));
        }

        private static Tuple<int, ErrorCode> EndStatus(Packet packet)
        {
            MethodInfo parse = typeof(ProxySession).GetMethod("ParseEndRequest", BindingFlags.NonPublic | BindingFlags.Static);
            object[] args = { packet.GetPayload(), 0, default(ErrorCode) };
            parse.Invoke(null, args);
            return Tuple.Create((int)args[1], (ErrorCode)args[2]);
        }

        [Fact]
        public void ConnectionAsksToKeepItAndSplitsStdinIntoRecordsOfAtMost65535Bytes()
        {
            FastCgiConnection connection = FastCgiConnection.AcquireByEndpoint("127.0.0.1", Port, null);
            Socket peer = Accept();
            byte[] data = new byte[70000];
            new Random(5).NextBytes(data);

            connection.SendBeginRequest(9);
            connection.SendStdinData(9, data);
            connection.SendEndOfStdin(9);
            connection.SendAbortRequest(9);

            Assert.Equal(new byte[] { 0, 1, 1, 0, 0, 0, 0, 0 }, Expect(peer, RecordType.BeginRequest, 9).GetPayload());
            Packet first = Expect(peer, RecordType.Stdin, 9);
            Packet second = Expect(peer, RecordType.Stdin, 9);
            Assert.Equal(65535, first.GetPayloadLength());
            Assert.Equal(70000 - 65535, second.GetPayloadLength());
            byte[] joined = new byte[70000];
            first.CopyPayloadTo(joined, 0);
            second.CopyPayloadTo(joined, 65535);
            Assert.Equal(data, joined);
            Assert.Equal(0, Expect(peer, RecordType.Stdin, 9).GetPayloadLength());
            Assert.Equal(0, Expect(peer, RecordType.AbortRequest, 9).GetPayloadLength());
        }
    }
}
