/*
 * Drives the server side of a TLS handshake on an accepted socket using OpenSSL through
 * OpenSslNative. Accept creates an SSL object from the latest context, binds it to Descriptor,
 * makes the socket non-blocking and registers OnHandshakeEvent for read readiness. Each event
 * retries the accept step and re-arms a read or write watch when OpenSSL needs more I/O. On
 * success onAccepted receives this object, and the failure paths shut down and close the socket
 * and free the SSL object. Static helpers at the end read a TLS ClientHello record's length and
 * server name.
 */
using App.Configuration;
using System;

namespace App.Native
{
    public sealed class PendingRequest
    {

        private nint sslHandle;
        /// <summary>
        /// Must be set before Accept; Accept, the handshake callbacks and Close all use it.
        /// </summary>
        public int Descriptor;
        public uint RemoteAddress;
        public ushort RemotePort;
        private Action<PendingRequest> onAccepted;

        public nint SslHandle
        {
            get { return sslHandle; }
            private set { sslHandle = value; }
        }

        public PendingRequest(Action<PendingRequest> onAccepted)
        {
            this.onAccepted = onAccepted;
        }

        public void Accept()
        {
            // Without a context no SSL object can be created, so the connection is dropped.
            if (OpenSslNative.lastContext == IntPtr.Zero)
            {
                Close();
                return;
            }

            SslHandle = OpenSslNative.SslNew(OpenSslNative.lastContext);
            if (SslHandle == IntPtr.Zero)
            {
                Close();
                return;
            }

            // SslSetFd signals success with 1.
            if (OpenSslNative.SslSetFd(SslHandle, Descriptor) != 1)
            {
                Close();
                return;
            }

            // Non-blocking mode makes SslAccept report WantRead or WantWrite instead of blocking a
            // pool thread. The handshake then continues from poller callbacks.
            PosixApi.SetBlocking(Descriptor, false);

            if (!Clock.WatchRead(Descriptor, new IoCallback(OnHandshakeEvent)))
            {
                Close();
                return;
            }
        }


        /// <summary>
        /// Shared by every PendingRequest, so only one SslAccept call runs at a time across the
        /// process.
        /// </summary>
        private static readonly object acceptLock = new object();

        private void OnHandshakeEvent(IoResult result)
        {
            int acceptResult;
            // The pollers report EOF and unexpected events as Reverse, and either of these results
            // ends the handshake.
            if ((result == IoResult.Reverse) || (result == IoResult.Neutral))
            {
                Close();
            }
            else
            {
                lock (acceptLock)
                {
                    acceptResult = OpenSslNative.SslAccept(SslHandle);
                }
                if (acceptResult == 1)
                {
                    OpenSslNative.IsHandshakeComplete(SslHandle);
                    if (onAccepted != null)
                    {
                        // If the callback throws, the connection is closed here. Otherwise the
                        // connection stays open for the callback to use.
                        try
                        {
                            onAccepted(this);
                        }
                        catch (Exception)
                        {
                            Close();
                        }
                    }
                    else
                    {
                        Close();
                    }
                }
                else
                {
                    OpenSslNative.SslErrorCode error = OpenSslNative.SslGetError(SslHandle, acceptResult);
                    Mono.Unix.Native.Stdlib.GetLastError();
                    // A result of 0 or a Syscall or Ssl error ends the handshake. WantRead and
                    // WantWrite re-arm a one-shot watch in the needed direction, and the handshake
                    // resumes on the next event.
                    if (((acceptResult == 0) || (error == OpenSslNative.SslErrorCode.Syscall)) || (error == OpenSslNative.SslErrorCode.Ssl))
                    {
                        Close();
                    }
                    else if (error == OpenSslNative.SslErrorCode.WantRead)
                    {
                        Clock.WatchRead(Descriptor, new IoCallback(OnHandshakeEvent));
                    }
                    else if (error == OpenSslNative.SslErrorCode.WantWrite)
                    {
                        Clock.WatchWrite(Descriptor, new IoCallback(OnHandshakeEvent));
                    }
                    else
                    {
                        Close();
                    }
                }
            }
        }

        private void Close()
        {
            // Mode 2 shuts down both directions before the descriptor is closed.
            PosixApi.Shutdown(Descriptor, 2);
            PosixApi.Close(Descriptor);
            if (SslHandle != IntPtr.Zero)
            {
                OpenSslNative.FreeSession(SslHandle);
            }
            // Cleared so a second Close does not free the session again.
            SslHandle = IntPtr.Zero;
        }

        internal static ushort SwapBytes(ushort value)
        {
            // Swaps the two bytes, so 0x1234 becomes 0x3412. This turns the big-endian lengths
            // inside the ClientHello into host order on little-endian machines.
            return (ushort)(((ushort)(value >> 8)) + ((ushort)((value & 0xff) << 8)));
        }

        private static int GetRecordLength(byte[] data)
        {
            // Byte 0 is the record type (22 = handshake) and byte 5 the handshake type (1 =
            // ClientHello); anything else yields 0.
            if ((data[0] != 22) || (data[5] != 1))
            {
                return 0;
            }
            // Adds the 5-byte record header to the 16-bit value ReadUInt16 takes from bytes 3 and
            // 4.
            return (ReadUInt16(data, 3) + 5);
        }

        private static ushort ReadUInt16(byte[] data, int offset)
        {
            // data[offset] supplies the low byte.
            return (ushort)(data[offset] + (data[offset + 1] << 8));
        }

        private unsafe static string ReadServerName(byte[] data, int length)
        {
            // Records shorter than 44 bytes are rejected before any parsing.
            if ((length < 0x2c) || (data == null) || (data.Length < length) || (data[0] != 0x16))
            {
                return null;
            }
            fixed (byte* dataPtr = data)
            {
                if (dataPtr[0] != 0x16)
                {
                    return null;
                }
                if (dataPtr[5] != 1)
                {
                    return null;
                }
                // Offset 0x2b (43) is the session id length byte, after the 5-byte record header,
                // 4-byte handshake header, 2-byte version and 32-byte random. The next steps skip
                // the session id, the cipher-suite list (its length plus 2) and the compression
                // methods.
                int index = 0x2b;
                index += dataPtr[index] + 1;
                index += SwapBytes(*((ushort*)(dataPtr + index))) + 2;

                if (index >= length) return null;

                byte compressionLength = dataPtr[index];
                index += compressionLength + 1;

                if (index >= length) return null;

                // The extensions block must be at least 10 bytes long, and only a server-name
                // extension (type 0) placed first is recognised.
                if (SwapBytes(*((ushort*)(dataPtr + index))) < 10) return null;

                index += 2;

                if (SwapBytes(*((ushort*)(dataPtr + index))) != 0) return null;

                // Skips the extension type, extension length and name-list length to reach the
                // name type byte, which must be 0 for a host name.
                index += 6;

                if (dataPtr[index] != 0) return null;

                index++;

                ushort nameLength = SwapBytes(*((ushort*)(dataPtr + index)));
                // Names longer than 128 bytes are rejected. Accepted names are decoded as ASCII.
                if (nameLength > 128) return null;

                index += 2;

                if ((index + nameLength) >= length) return null;

                byte* namePtr = dataPtr + index;
                byte[] buffer = new byte[nameLength];
                System.Runtime.InteropServices.Marshal.Copy((IntPtr)namePtr, buffer, 0, nameLength);
                return System.Text.Encoding.ASCII.GetString(buffer);
            }
        }
    }
}
