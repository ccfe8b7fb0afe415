namespace App.Native
{
    using Mono.Unix.Native;
    using System;
    using System.Net;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Socket and descriptor calls over Mono.Posix, and their TLS forms, where the IntPtr is an
    /// OpenSSL session. Transfers return the byte count, 0 when the call would block and -1 on an
    /// error; a plain read also returns -1 at the end of the stream. The bool of SetBlocking and
    /// GetNonBlocking reads true for a blocking descriptor.
    /// </summary>
    internal static class PosixApi
    {
        /// <summary> 1 selects the epoll poller (Clock). </summary>
        public static int PollerKind;

        public static Action<string> LogHandler;

        // Mono.Posix's accept, getsockname and getpeername take a Sockaddr object, the callers a raw buffer.
        [DllImport("libc", EntryPoint = "accept", SetLastError = true)]
        private unsafe static extern int accept(int socket, void* address, int* length);

        [DllImport("libc", EntryPoint = "getsockname", SetLastError = true)]
        private unsafe static extern int getsockname(int socket, void* address, int* length);

        [DllImport("libc", EntryPoint = "getpeername", SetLastError = true)]
        private unsafe static extern int getpeername(int socket, void* address, int* length);

        public static int Close(int descriptor)
        {
            return Syscall.close(descriptor);
        }

        /// <summary> how: 0 reading, 1 writing, 2 both, as shutdown(2) numbers them. </summary>
        public static int Shutdown(int descriptor, int how)
        {
            return Syscall.shutdown(descriptor, (ShutdownOption)(how + 1));
        }

        public static int SetBlocking(int descriptor, bool blocking)
        {
            int flags = Syscall.fcntl(descriptor, FcntlCommand.F_GETFL);
            if (flags < 0)
            {
                return -1;
            }
            flags = blocking ? flags & ~(int)OpenFlags.O_NONBLOCK : flags | (int)OpenFlags.O_NONBLOCK;
            return Syscall.fcntl(descriptor, FcntlCommand.F_SETFL, flags);
        }

        public static int GetNonBlocking(int descriptor, ref bool blocking)
        {
            int flags = Syscall.fcntl(descriptor, FcntlCommand.F_GETFL);
            if (flags < 0)
            {
                return -1;
            }
            blocking = (flags & (int)OpenFlags.O_NONBLOCK) == 0;
            return 0;
        }

        /// <summary> SO_LINGER. </summary>
        public static int SetLinger(int descriptor, bool on, int seconds)
        {
            return Syscall.setsockopt(descriptor, UnixSocketProtocol.SOL_SOCKET, UnixSocketOptionName.SO_LINGER, new Linger { l_onoff = on ? 1 : 0, l_linger = seconds });
        }

        public static int SetNoDelay(int descriptor, bool on)
        {
            // TCP_NODELAY is option 1 of IPPROTO_TCP; Mono.Posix passes 1 through unchanged.
            return Syscall.setsockopt(descriptor, UnixSocketProtocol.IPPROTO_TCP, (UnixSocketOptionName)1, on ? 1 : 0);
        }

        public static int SetSendTimeout(int descriptor, int milliseconds)
        {
            return Syscall.setsockopt(descriptor, UnixSocketProtocol.SOL_SOCKET, UnixSocketOptionName.SO_SNDTIMEO, ToTimeval(milliseconds));
        }

        public static int SetReceiveTimeout(int descriptor, int milliseconds)
        {
            return Syscall.setsockopt(descriptor, UnixSocketProtocol.SOL_SOCKET, UnixSocketOptionName.SO_RCVTIMEO, ToTimeval(milliseconds));
        }

        private static Timeval ToTimeval(int milliseconds)
        {
            return new Timeval { tv_sec = milliseconds / 1000, tv_usec = (milliseconds % 1000) * 1000 };
        }

        /// <summary>
        /// Connects a TCP socket to an IPv4 address within timeoutMs; returns the descriptor, left
        /// non-blocking as accepted ones are, or -1.
        /// </summary>
        public static int ConnectWithTimeout(string ip, int port, int timeoutMs)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ip, out address) || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return -1;
            }
            int descriptor = Syscall.socket(UnixAddressFamily.AF_INET, UnixSocketType.SOCK_STREAM, UnixSocketProtocol.IPPROTO_TCP);
            if (descriptor < 0)
            {
                return -1;
            }
            var remote = new SockaddrIn
            {
                sin_family = UnixAddressFamily.AF_INET,
                sin_port = Syscall.htons((ushort)port),
                sin_addr = NativeConvert.ToInAddr(address)
            };
            int error;
            if (SetBlocking(descriptor, false) < 0
                || (Syscall.connect(descriptor, remote) < 0 && Stdlib.GetLastError() != Errno.EINPROGRESS)
                || Wait(descriptor, PollEvents.POLLOUT, timeoutMs) < 1
                || Syscall.getsockopt(descriptor, UnixSocketProtocol.SOL_SOCKET, UnixSocketOptionName.SO_ERROR, out error) < 0
                || error != 0)
            {
                Syscall.close(descriptor);
                return -1;
            }
            return descriptor;
        }

        /// <summary> Waits until the descriptor is readable: > 0 ready, 0 on time-out, -1 on an error. </summary>
        public static int WaitReadable(int descriptor, int milliseconds)
        {
            return Wait(descriptor, PollEvents.POLLIN, milliseconds);
        }

        private static int Wait(int descriptor, PollEvents events, int milliseconds)
        {
            var fds = new[] { new Pollfd { fd = descriptor, events = events } };
            int result;
            do
            {
                result = Syscall.poll(fds, milliseconds);
            }
            while (result < 0 && Stdlib.GetLastError() == Errno.EINTR);
            return result;
        }

        /// <summary> Size of the address buffer accept fills: an IPv4 sockaddr_in. </summary>
        public static int GetSockaddrSize()
        {
            return 16;
        }

        public unsafe static int Accept(int descriptor, void* address, int* length)
        {
            return accept(descriptor, address, length);
        }

        /// <summary> getsockopt at SOL_SOCKET; the value, or -1. </summary>
        public static int GetSocketOption(int descriptor, int option)
        {
            int value;
            if (Syscall.getsockopt(descriptor, UnixSocketProtocol.SOL_SOCKET, (UnixSocketOptionName)option, out value) < 0)
            {
                return -1;
            }
            return value;
        }

        public static ushort NetworkToHostShort(ushort value)
        {
            return Syscall.ntohs(value);
        }

        public static uint NetworkToHostLong(uint value)
        {
            return Syscall.ntohl(value);
        }

        /// <summary> Local IPv4 address and port in host order; on failure false and errno in error. </summary>
        public unsafe static bool GetLocalEndpoint(int descriptor, ref uint ip, ref ushort port, ref int error)
        {
            byte* address = stackalloc byte[16];
            int length = 16;
            return ReadEndpoint(getsockname(descriptor, address, &length), address, ref ip, ref port, ref error);
        }

        public unsafe static bool GetPeerEndpoint(int descriptor, ref uint ip, ref ushort port, ref int error)
        {
            byte* address = stackalloc byte[16];
            int length = 16;
            return ReadEndpoint(getpeername(descriptor, address, &length), address, ref ip, ref port, ref error);
        }

        private unsafe static bool ReadEndpoint(int result, byte* address, ref uint ip, ref ushort port, ref int error)
        {
            if (result < 0)
            {
                error = Marshal.GetLastWin32Error();
                return false;
            }
            port = Syscall.ntohs(*(ushort*)(address + 2));
            ip = Syscall.ntohl(*(uint*)(address + 4));
            return true;
        }

        public unsafe static int Read(int descriptor, byte[] buffer, int offset, int count, ref int error)
        {
            fixed (byte* pointer = buffer)
            {
                return Read(descriptor, pointer, offset, count, ref error);
            }
        }

        /// <summary> Plain read: the count, 0 when it would block, -1 at the end of the stream (error 0) or on an error (errno). </summary>
        public unsafe static int Read(int descriptor, byte* buffer, int offset, int count, ref int error)
        {
            long result;
            do
            {
                result = Syscall.read(descriptor, buffer + offset, (ulong)count);
            }
            while (result < 0 && Stdlib.GetLastError() == Errno.EINTR);
            if (result > 0)
            {
                return (int)result;
            }
            if (result == 0)
            {
                error = 0;
                return -1;
            }
            error = Marshal.GetLastWin32Error();
            return WouldBlock() ? 0 : -1;
        }

        public unsafe static int Read(IntPtr ssl, byte[] buffer, int offset, int count)
        {
            fixed (byte* pointer = buffer)
            {
                return Read(ssl, pointer, offset, count);
            }
        }

        /// <summary> TLS read: the count, 0 when it would block, -1 on an error or at the end of the session. </summary>
        public unsafe static int Read(IntPtr ssl, byte* buffer, int offset, int count)
        {
            return SslResult(ssl, OpenSslNative.SslRead(ssl, buffer + offset, count));
        }

        public unsafe static int Write(int descriptor, byte[] buffer, int offset, int count)
        {
            fixed (byte* pointer = buffer)
            {
                return Transferred(Syscall.write(descriptor, pointer + offset, (ulong)count));
            }
        }

        public unsafe static int Write(IntPtr ssl, byte[] buffer, int offset, int count)
        {
            fixed (byte* pointer = buffer)
            {
                return SslResult(ssl, OpenSslNative.SslWrite(ssl, pointer + offset, count));
            }
        }

        public unsafe static int Send(int descriptor, byte[] buffer, int offset, int count)
        {
            fixed (byte* pointer = buffer)
            {
                return Transferred(Syscall.send(descriptor, pointer + offset, (ulong)count, MessageFlags.MSG_NOSIGNAL));
            }
        }

        /// <summary> Writes both parts in one writev; moves the offsets and lengths past what went out. </summary>
        public unsafe static int WriteVector(int descriptor, byte[] first, ref int firstOffset, ref int firstCount, byte[] second, ref int secondOffset, ref int secondCount)
        {
            int written;
            fixed (byte* one = first, two = second)
            {
                var vector = new[]
                {
                    new Iovec { iov_base = (IntPtr)(one + firstOffset), iov_len = (ulong)firstCount },
                    new Iovec { iov_base = (IntPtr)(two + secondOffset), iov_len = (ulong)secondCount }
                };
                written = Transferred(Syscall.writev(descriptor, vector));
            }
            Advance(written, ref firstOffset, ref firstCount, ref secondOffset, ref secondCount);
            return written;
        }

        public static int WriteVector(IntPtr ssl, byte[] first, ref int firstOffset, ref int firstCount, byte[] second, ref int secondOffset, ref int secondCount)
        {
            int written = Write(ssl, first, firstOffset, firstCount);
            if (written == firstCount)
            {
                int more = Write(ssl, second, secondOffset, secondCount);
                if (more < 0)
                {
                    return -1;
                }
                written += more;
            }
            Advance(written, ref firstOffset, ref firstCount, ref secondOffset, ref secondCount);
            return written;
        }

        private static void Advance(int written, ref int firstOffset, ref int firstCount, ref int secondOffset, ref int secondCount)
        {
            if (written < 1)
            {
                return;
            }
            int fromFirst = Math.Min(written, firstCount);
            firstOffset += fromFirst;
            firstCount -= fromFirst;
            secondOffset += written - fromFirst;
            secondCount -= written - fromFirst;
        }

        /// <summary> Sends count bytes of file from offset, which moves past what went out. </summary>
        public static int SendFile(int descriptor, int file, ref long offset, long count)
        {
            return Transferred(Syscall.sendfile(descriptor, file, ref offset, (ulong)count));
        }

        public unsafe static int SendFile(IntPtr ssl, int file, ref long offset, long count)
        {
            if (count < 1)
            {
                return 0;
            }
            byte[] chunk = new byte[Math.Min(count, 16384L)];
            fixed (byte* pointer = chunk)
            {
                long read = Syscall.pread(file, pointer, (ulong)chunk.Length, offset);
                if (read < 1)
                {
                    return -1;
                }
                int written = SslResult(ssl, OpenSslNative.SslWrite(ssl, pointer, (int)read));
                if (written > 0)
                {
                    offset += written;
                }
                return written;
            }
        }

        private static int Transferred(long result)
        {
            if (result >= 0)
            {
                return (int)result;
            }
            return WouldBlock() ? 0 : -1;
        }

        private static bool WouldBlock()
        {
            Errno error = Stdlib.GetLastError();
            return error == Errno.EAGAIN || error == Errno.EWOULDBLOCK || error == Errno.EINTR;
        }

        private static int SslResult(IntPtr ssl, int result)
        {
            if (result > 0)
            {
                return result;
            }
            OpenSslNative.SslErrorCode error = OpenSslNative.SslGetError(ssl, result);
            if (error == OpenSslNative.SslErrorCode.WantRead || error == OpenSslNative.SslErrorCode.WantWrite)
            {
                return 0;
            }
            return -1;
        }
    }
}
