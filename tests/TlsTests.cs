using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Native;
using Mono.Unix.Native;
using Xunit;

namespace Tests
{
    // The TLS handshake as ConnectionManager joins it: a server context made through OpenSslNative's
    // imports (CreateServerContext reads hidden strings), PendingRequest.Accept on an accepted
    // loopback descriptor driven by Clock's poller, and data through the session; the client is
    // Mono's SslStream.
    public class TlsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "tls-" + Guid.NewGuid().ToString("N"));
        private readonly int listener;
        private readonly ushort port;
        private readonly IntPtr context;
        private readonly ManualResetEventSlim accepted = new ManualResetEventSlim();
        internal PendingRequest session;
        private bool completeOnAccept;

        public TlsTests()
        {
            Directory.CreateDirectory(dir);
            var openssl = Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -keyout key.pem -out cert.pem")
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true
            });
            openssl.StandardError.ReadToEnd();
            openssl.WaitForExit();

            context = OpenSslNative.SslCtxNew(OpenSslNative.Sslv23ServerMethod());
            Assert.NotEqual(IntPtr.Zero, context);
            Assert.Equal(1, OpenSslNative.SslCtxUseCertificateFile(context, Path.Combine(dir, "cert.pem"), OpenSslNative.SslFileType.Pem));
            Assert.Equal(1, OpenSslNative.SslCtxUsePrivateKeyFile(context, Path.Combine(dir, "key.pem"), OpenSslNative.SslFileType.Pem));
            Assert.Equal(1, OpenSslNative.SslCtxCheckPrivateKey(context));
            OpenSslNative.lastContext = context;

            listener = Syscall.socket(UnixAddressFamily.AF_INET, UnixSocketType.SOCK_STREAM, UnixSocketProtocol.IPPROTO_TCP);
            var address = new SockaddrIn { sin_family = UnixAddressFamily.AF_INET, sin_addr = NativeConvert.ToInAddr(IPAddress.Loopback) };
            Assert.Equal(0, Syscall.bind(listener, address));
            Assert.Equal(0, Syscall.listen(listener, 4));
            Assert.Equal(0, Syscall.getsockname(listener, address));
            port = (ushort)IPAddress.NetworkToHostOrder((short)address.sin_port);
        }

        public void Dispose()
        {
            OpenSslNative.lastContext = IntPtr.Zero;
            OpenSslNative.FreeContext(context);
            Syscall.close(listener);
            Directory.Delete(dir, true);
        }

        private TcpClient ConnectAndAccept()
        {
            var client = new TcpClient { ReceiveTimeout = 10000, SendTimeout = 10000 };
            client.Connect(IPAddress.Loopback, port);
            int descriptor = Syscall.accept(listener, new SockaddrIn());
            Assert.True(descriptor > 2);
            var pending = new PendingRequest(p =>
            {
                session = p;
                completeOnAccept = OpenSslNative.IsHandshakeComplete(p.SslHandle);
                accepted.Set();
            }) { Descriptor = descriptor };
            pending.Accept();
            return client;
        }

        // A client's TLS stream on a loopback connection whose server side (session) has finished its handshake.
        internal SslStream ConnectTls()
        {
            var certificate = new X509Certificate2(Path.Combine(dir, "cert.pem"));
            var tls = new SslStream(ConnectAndAccept().GetStream(), false, (s, cert, chain, errors) => cert.GetCertHashString() == certificate.GetCertHashString());
            tls.AuthenticateAsClient("localhost", null, SslProtocols.Tls12, false);
            Assert.True(accepted.Wait(10000));
            return tls;
        }

        [Fact]
        public void HandshakesAndCarriesDataThroughTheSession()
        {
            // options go through SSL_CTX_set_options, which returns the options now set
            Assert.NotEqual(0, OpenSslNative.SetOptions(context, 0x04000000) & 0x04000000);
            using (SslStream tls = ConnectTls())
            {
                Assert.True(completeOnAccept);
                IntPtr ssl = session.SslHandle;

                byte[] ping = Encoding.ASCII.GetBytes("ping");
                tls.Write(ping, 0, ping.Length);
                tls.Flush();
                byte[] buffer = new byte[16];
                int read = -1;
                for (int tries = 0; tries < 500 && read <= 0; tries++)
                {
                    read = OpenSslNative.ReadBytes(ssl, buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        Assert.Equal(OpenSslNative.SslErrorCode.WantRead, OpenSslNative.SslGetError(ssl, read));
                        Thread.Sleep(20);
                    }
                }
                Assert.Equal("ping", Encoding.ASCII.GetString(buffer, 0, read));

                byte[] pong = Encoding.ASCII.GetBytes("pong");
                unsafe
                {
                    fixed (byte* pointer = pong)
                    {
                        Assert.Equal(4, OpenSslNative.SslWrite(ssl, pointer, pong.Length));
                    }
                }
                Assert.Equal(4, tls.Read(buffer, 0, buffer.Length));
                Assert.Equal("pong", Encoding.ASCII.GetString(buffer, 0, 4));

                OpenSslNative.FreeSession(ssl);
                Syscall.close(session.Descriptor);
            }
        }

        [Fact]
        public void WantStateOfAHandshakeWaitingForTheClientIsRead()
        {
            int server, client;
            Assert.Equal(0, Syscall.socketpair(UnixAddressFamily.AF_UNIX, UnixSocketType.SOCK_STREAM, 0, out server, out client));
            PosixApi.SetBlocking(server, false);
            IntPtr ssl = OpenSslNative.SslNew(context);
            Assert.Equal(1, OpenSslNative.SslSetFd(ssl, server));
            Assert.Equal(-1, OpenSslNative.SslAccept(ssl));
            Assert.Equal(OpenSslNative.SslWantState.Read, OpenSslNative.SslWant(ssl));
            OpenSslNative.SslFree(ssl);
            Syscall.close(server);
            Syscall.close(client);
        }

        [Fact]
        public void SendsALargeFileWholeToAClientThatReadsLate()
        {
            // as CreateServerContext sets it: each TLS SendFile try reads into a new array
            OpenSslNative.SetMode(context, 2);
            byte[] data = new byte[4 << 20];
            new Random(7).NextBytes(data);
            string path = Path.Combine(dir, "large.bin");
            File.WriteAllBytes(path, data);
            int file = Syscall.open(path, Mono.Unix.Native.OpenFlags.O_RDONLY);
            using (SslStream tls = ConnectTls())
            {
                byte[] received = new byte[data.Length];
                int total = 0;
                Task reader = null;
                long offset = 0;
                for (long remaining = data.Length; remaining > 0;)
                {
                    int sent = PosixApi.SendFile(session.SslHandle, file, ref offset, remaining);
                    Assert.NotEqual(-1, sent);
                    remaining -= sent;
                    if (sent == 0)
                    {
                        // the socket buffers are full: the client starts reading, and the retry waits for room as SendExtensions's BeginWrite does
                        if (reader == null)
                        {
                            reader = Task.Run(() =>
                            {
                                for (int count = 1; total < received.Length && count > 0; total += count)
                                {
                                    count = tls.Read(received, total, received.Length - total);
                                }
                            });
                        }
                        int ready;
                        do
                        {
                            ready = Syscall.poll(new[] { new Pollfd { fd = session.Descriptor, events = PollEvents.POLLOUT } }, 10000);
                        }
                        while (ready < 0 && Stdlib.GetLastError() == Errno.EINTR);
                        Assert.Equal(1, ready);
                    }
                }
                Assert.NotNull(reader);
                Assert.True(SpinWait.SpinUntil(() => reader.IsCompleted, 10000));
                Assert.Equal(data, received);
                Assert.Equal(data.Length, offset);
                OpenSslNative.FreeSession(session.SslHandle);
                Syscall.close(session.Descriptor);
            }
            Syscall.close(file);
        }

        [Fact]
        public void ClosesAConnectionThatSpeaksNoTls()
        {
            using (TcpClient client = ConnectAndAccept())
            {
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: localhost\r\n\r\n");
                stream.Write(request, 0, request.Length);
                byte[] buffer = new byte[1024];
                while (stream.Read(buffer, 0, buffer.Length) > 0)
                {
                }
                Assert.False(accepted.IsSet);
            }
        }
    }
}
