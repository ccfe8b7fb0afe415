using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FileServer;
using Mono.Unix.Native;
using Xunit;

namespace Tests
{
    // The file part of a response as FileResponder hands it to SendExtensions: an open descriptor,
    // an offset and a count, sent with sendfile on a loopback connection driven by Clock's poller;
    // the descriptor is closed when the send ends, however it ends.
    public class FileResponderTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "responder-" + Guid.NewGuid().ToString("N"));
        private readonly TcpClient client = new TcpClient { ReceiveTimeout = 10000 };
        private readonly IoChannel channel;
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();
        private bool failed;

        public FileResponderTests()
        {
            int listener = Syscall.socket(UnixAddressFamily.AF_INET, UnixSocketType.SOCK_STREAM, UnixSocketProtocol.IPPROTO_TCP);
            var address = new SockaddrIn { sin_family = UnixAddressFamily.AF_INET, sin_addr = NativeConvert.ToInAddr(IPAddress.Loopback) };
            Assert.Equal(0, Syscall.bind(listener, address));
            Assert.Equal(0, Syscall.listen(listener, 1));
            Assert.Equal(0, Syscall.getsockname(listener, address));
            client.Connect(IPAddress.Loopback, (ushort)IPAddress.NetworkToHostOrder((short)address.sin_port));
            channel = new IoChannel(Syscall.accept(listener, new SockaddrIn()), IntPtr.Zero, 0x7F000001u, 1);
            Syscall.close(listener);
        }

        public void Dispose()
        {
            channel.Release();
            client.Close();
            File.Delete(file);
        }

        private int Send(byte[] header, long offset, long count)
        {
            int fd = Syscall.open(file, OpenFlags.O_RDONLY);
            Assert.True(SendExtensions.SendAsync(channel, header, 0, header.Length, fd, offset, count, null, (c, state, error) => { failed = error; done.Set(); }));
            Assert.True(done.Wait(10000));
            return fd;
        }

        private bool IsOpen(int fd)
        {
            var target = new StringBuilder(4096);
            return Syscall.readlink("/proc/self/fd/" + fd, target) > 0 && target.ToString() == file;
        }

        [Fact]
        public void SendsARangePastTwoGigabytes()
        {
            long offset = 0x80000005L;
            using (var stream = new FileStream(file, FileMode.Create))
            {
                stream.SetLength(offset + 100);
                stream.Position = offset;
                stream.Write(Encoding.ASCII.GetBytes("tail"), 0, 4);
            }

            int fd = Send(Encoding.ASCII.GetBytes("head:"), offset, 4L);
            byte[] received = new byte[9];
            int read = 0;
            while (read < received.Length)
            {
                read += client.GetStream().Read(received, read, received.Length - read);
            }
            Assert.False(failed);
            Assert.Equal("head:tail", Encoding.ASCII.GetString(received));
            Assert.False(IsOpen(fd));
        }

        [Fact]
        public void ClosesTheFileWhenThePeerHasGone()
        {
            File.WriteAllBytes(file, new byte[1 << 20]);
            client.Client.LingerState = new LingerOption(true, 0);
            client.Close();
            Thread.Sleep(200);

            int fd = Send(new byte[0], 0L, 1L << 20);
            Assert.True(failed);
            Assert.False(IsOpen(fd));
        }
    }
}
