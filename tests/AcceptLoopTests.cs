using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using App.Native;
using FileServer;
using Mono.Unix.Native;
using Xunit;

namespace Tests
{
    // The accept loop as ConnectionManager.Start joins it (Clock.SetHandler, then Clock.AddWatch on
    // a listening descriptor, so a DescriptorWatcher accepts), a plain connection read through
    // IoChannel and the poller, and the reply written by WriteQueue and SendExtensions.
    public class AcceptLoopTests
    {
        private Exception failure;
        private uint acceptedAddress;

        [Fact]
        public void ServesOneRequestOnALoopbackListener()
        {
            int listener = Syscall.socket(UnixAddressFamily.AF_INET, UnixSocketType.SOCK_STREAM, UnixSocketProtocol.IPPROTO_TCP);
            var loopback = new SockaddrIn { sin_family = UnixAddressFamily.AF_INET, sin_addr = NativeConvert.ToInAddr(IPAddress.Loopback) };
            Assert.Equal(0, Syscall.bind(listener, loopback));
            Assert.Equal(0, Syscall.listen(listener, 8));
            uint ip = 0;
            ushort port = 0;
            int error = 0;
            Assert.True(PosixApi.GetLocalEndpoint(listener, ref ip, ref port, ref error));

            Clock.SetHandler(OnAccept);
            Clock.AddWatch(listener, false);

            byte[] request = Encoding.ASCII.GetBytes("GET /ping HTTP/1.1\r\nHost: localhost\r\n\r\n");
            var received = new MemoryStream();
            using (var client = new TcpClient())
            {
                client.ReceiveTimeout = 10000;
                client.Connect(IPAddress.Loopback, port);
                NetworkStream stream = client.GetStream();
                stream.Write(request, 0, request.Length);
                stream.CopyTo(received);
            }

            Assert.Null(failure);
            Assert.Equal(0x7F000001u, acceptedAddress);
            string expected = "HTTP/1.1 200 OK\r\nContent-Length: " + request.Length + "\r\n\r\n" + Encoding.ASCII.GetString(request);
            Assert.Equal(expected, Encoding.ASCII.GetString(received.ToArray()));
        }

        private void OnAccept(int descriptor, bool tls, uint address, ushort port, bool socket)
        {
            try
            {
                acceptedAddress = address;
                var channel = new IoChannel(descriptor, IntPtr.Zero, address, port);
                byte[] buffer = new byte[8192];
                BufferSendExtensions.ReadWithCallback(channel, buffer, 0, buffer.Length, null, (c, count, state) => Reply(c, buffer, count));
            }
            catch (Exception e)
            {
                failure = e;
            }
        }

        private void Reply(IoChannel channel, byte[] request, int count)
        {
            try
            {
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + count + "\r\n\r\n");
                var queue = new WriteQueue(channel, q => q.Channel().Release());
                queue.Enqueue(head, 0, head.Length, request, 0, count);
                queue.Flush();
            }
            catch (Exception e)
            {
                failure = e;
            }
        }
    }
}
