/*
 * Sends status and text datagrams over a Unix datagram socket to a data endpoint, and the process
 * id to a separate control endpoint. Data messages start with a four-byte header: a type byte, the
 * status length, and the payload length as a big-endian 16-bit value. After a failed data send,
 * SendMessage and SendText ignore every call for the next 60 seconds. As a result, an absent
 * receiver costs at most one send attempt per minute.
 */
namespace App.Native {
    using System;
    using System.Globalization;
    using System.Net.Sockets;
    using System.Text;
    using Mono.Unix;
    using Mono.Unix.Native;
    using App.Resources;
    public class ControlSocketClient {
        private Socket socket;
        /// <summary>
        /// Milliseconds of the last failed data send, or 0. It starts at 0, which is far enough in
        /// the past that the first send is attempted.
        /// </summary>
        private long lastFailure;
        private readonly UnixEndPoint controlEndPoint = new UnixEndPoint(StringDecoder.GetString17());
        private readonly UnixEndPoint dataEndPoint = new UnixEndPoint(StringDecoder.GetString18());

        public ControlSocketClient() {
            // The 100 ms timeout bounds how long a send can block. A timeout ends in the catch
            // block, which starts the 60-second pause.
            this.socket = new Socket(AddressFamily.Unix, SocketType.Dgram, ProtocolType.IP);
            this.socket.SendTimeout = 100;
        }

        /// <summary>
        /// Shuts down and closes the socket when the object is collected; any exception there is
        /// swallowed.
        /// </summary>
        ~ControlSocketClient() {
            if (this.socket == null) {
                return;
            }
            try {
                this.socket.Shutdown(SocketShutdown.Both);
                this.socket.Close();
                this.socket = null;
            }
            catch {
            }
        }

        private static long NowMillis() {
            // Local wall-clock time in milliseconds, used only to measure the 60-second pause.
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        public void SendMessage(string status, byte[] content, ushort length) {
            if (ControlSocketClient.NowMillis() - this.lastFailure < 60000) {
                return;
            }

            // Once the pause is over the mark is cleared; it is set again only if this send
            // throws.
            this.lastFailure = 0;
            if (content == null || length < 1) {
                return;
            }

            if (String.IsNullOrEmpty(status)) {
                return;
            }

            // The stated length is capped to the array size, so the copy below never reads past
            // the content.
            if (length > content.Length) {
                length = (ushort)(content.Length);
            }

            var sbs = Encoding.Default.GetBytes(status);

            // The status length must fit the one header byte, so status bytes past 255 are cut
            // off.
            if (sbs.Length > 255) {
                Array.Resize(ref sbs, 255);
            }

            // Layout: type 2, status length, payload length high byte, payload length low byte,
            // then the status bytes and the payload. For example, status "ok" with 3 payload bytes
            // gives 2, 2, 0, 3, followed by 5 more bytes, 9 in total.
            var sendBytes = new byte[(sbs.Length + length) + 4];
            sendBytes[0] = 2;
            sendBytes[1] = (byte)sbs.Length;
            sendBytes[2] = (byte)((length >> 8) & 0xFF);
            sendBytes[3] = (byte)(length & 0xFF);
            int index = 4;
            Buffer.BlockCopy(sbs, 0, sendBytes, index, sbs.Length);
            index += sbs.Length;
            Buffer.BlockCopy(content, 0, sendBytes, index, length);
            try {
                // The lock serializes sends from threads that share this instance.
                lock (this) {
                    this.socket.SendTo(sendBytes, 0, sendBytes.Length, SocketFlags.None, this.dataEndPoint);
                }
            }
            catch {
                this.lastFailure = ControlSocketClient.NowMillis();
            }
        }

        public void SendText(string content) {
            if (ControlSocketClient.NowMillis() - this.lastFailure < 60000) {
                return;
            }

            this.lastFailure = 0;
            if (String.IsNullOrEmpty(content)) {
                return;
            }

            var buf = Encoding.Default.GetBytes(content);
            ushort length = (ushort)(buf.Length);
            var sendBytes = new byte[length + 4];
            // Type 1 carries plain text. Its status length byte is 0, so the payload starts right
            // after the header.
            sendBytes[0] = 1;
            sendBytes[1] = 0;
            sendBytes[2] = (byte)((length >> 8) & 0xFF);
            sendBytes[3] = (byte)(length & 0xFF);
            Buffer.BlockCopy(buf, 0, sendBytes, 4, length);
            try {
                lock (this) {
                    this.socket.SendTo(sendBytes, 0, sendBytes.Length, SocketFlags.None, this.dataEndPoint);
                }
            }
            catch {
                this.lastFailure = ControlSocketClient.NowMillis();
            }
        }

        /// <summary>
        /// Formats the process id twice into a template and sends it as ASCII to the control
        /// endpoint. This bypasses the failure pause, and errors are ignored.
        /// </summary>
        public void SendPid() {
            var pid = Syscall.getpid();
            var buf = String.Format(CultureInfo.InvariantCulture, StringDecoder.GetString19(), pid, pid);
            var data = Encoding.ASCII.GetBytes(buf);
            try {
                this.socket.SendTo(data, 0, data.Length, SocketFlags.None, this.controlEndPoint);
            }
            catch {
            }
        }
    }
}
