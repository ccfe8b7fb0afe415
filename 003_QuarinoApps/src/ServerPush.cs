/*
 * Sends framed binary commands to a push server over a Unix-domain stream socket and reads its
 * fixed-size replies. Open must succeed first: it connects and stores the socket in txrx, which
 * every other method shares. Send and Broadcast prefix the body with a 12-byte header of
 * big-endian fields, while the query and client-management calls use short 8- or 12-byte frames
 * and read the reply back into the request buffer. Close or the finalizer releases the socket.
 */
using System;
using System.Net.Sockets;
using Mono.Unix;
namespace Quarino.Apps
{
	/// <summary>
	/// Jws服务端推送(ServerPush)通讯协议定义： 
	/// 向客户端发起的协议包格式：长度(2byte), 命令码(1byte), 保留(1byte), 应用频道(4byte - big endian), 客户端uid(4byte - big endian), 应用数据。 
	/// </summary>
	public sealed class ServerPush
	{
		public ServerPush() { }
		/// <summary>
		/// Puts the uid in bytes 8–11 and leaves the channel bytes zero. Returns false for a null
		/// body, a body over 31000 bytes or a failed send, but throws if Open has not connected.
		/// Example: a 100-byte body gives a 112-byte frame whose length field is 110, written as
		/// 0x00,0x6E.
		/// </summary>
		public bool Send(int uid, byte[] body) {
			if(txrx == null || !txrx.Connected) {
				throw new Exception("Please call \"ServerPush.Oepn()\"");
			}
			if(body==null || body.Length>31000) return false;
			var e = new byte[body.Length + 12];
			var s = e.Length - 2;
			e[0] = (byte)((s >> 8) & 0xFF);
			e[1] = (byte)((s) & 0xFF);
			e[2] = 3;
			e[3] = 0;
			e[4] = 0;
			e[5] = 0;
			e[6] = 0;
			e[7] = 0;
			e[8] = (byte)((uid >> 24) & 0xFF);
			e[9] = (byte)((uid >> 16) & 0xFF);
			e[10] = (byte)((uid >> 8) & 0xFF);
			e[11] = (byte)((uid) & 0xFF);
			Buffer.BlockCopy(body, 0, e, 12, body.Length);
			try {
				txrx.Send(e);
			}
			catch {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Builds the same frame as Send, but with the channel in bytes 4–7 and the uid bytes left
		/// zero.
		/// </summary>
		public bool Broadcast(int channel, byte[] body) {
			channel = 1;
			if(txrx == null || !txrx.Connected) {
				throw new Exception("Please call \"ServerPush.Oepn()\"");
			}
			if (body == null || body.Length > 31000) return false;
			var e = new byte[body.Length + 12];
			var s = e.Length - 2;
			e[0] = (byte)((s >> 8) & 0xFF);
			e[1] = (byte)((s) & 0xFF);
			e[2] = 3;
			e[3] = 0;
			e[4] = (byte)((channel >> 24) & 0xFF);
			e[5] = (byte)((channel >> 16) & 0xFF);
			e[6] = (byte)((channel >> 8) & 0xFF);
			e[7] = (byte)((channel) & 0xFF);
			e[8] = 0;
			e[9] = 0;
			e[10] = 0;
			e[11] = 0;
			Buffer.BlockCopy(body, 0, e, 12, body.Length);
			try {
				txrx.Send(e);
			}
			catch {
				return false;
			}
			return true;
		}
		/// <summary>
		/// 在线人数...
		/// </summary>
		public int OnlineCount { get { return _OnlineCount(); }}
		private int _OnlineCount() {
			if(txrx == null || !txrx.Connected) return -1;
			// The length field is 6 and the command is 126. The reply overwrites this buffer, and
			// the count is read big-endian from bytes 2–5. Returns -1 when not connected or on any
			// socket error.
			var b = new byte[] { 0, 6, 126, 0, 0, 0, 0, 0 };
			try {
				txrx.Send(b);
				txrx.Receive(b);
				return (b[2] << 24) + (b[3] << 16) + (b[4] << 8) + (b[5]);
			}
			catch {
				return -1;
			}
		}
		/// <summary>
		/// Uid是否在线?
		/// </summary>
		public bool IsOnline(int uid) {
			if(txrx == null || !txrx.Connected) return false;
			// Command 125 carries the uid in bytes 4–7. The uid counts as online when the reply's
			// second byte is 0xFF; not being connected and socket errors also give false.
			var b = new byte[] { 0, 6, 125, 0, 0, 0, 0, 0 };
			b[4] = (byte)((uid >> 24) & 0xFF);
			b[5] = (byte)((uid >> 16) & 0xFF);
			b[6] = (byte)((uid >> 8) & 0xFF);
			b[7] = (byte)((uid) & 0xFF);
			try {
				txrx.Send(b);
				txrx.Receive(b);
				return b[1] == 0xFF;
			}
			catch {
				return false;
			}
		}
		public void DelClient(int uid) {
			if(txrx == null || !txrx.Connected) {
				throw new Exception("Please call \"ServerPush.Oepn()\"");
			}
			// No reply is read here, and socket exceptions reach the caller.
			var b = new byte[] { 0, 6, 128, 0, 0, 0, 0, 0 };
			b[4] = (byte)((uid >> 24) & 0xFF);
			b[5] = (byte)((uid >> 16) & 0xFF);
			b[6] = (byte)((uid >> 8) & 0xFF);
			b[7] = (byte)((uid) & 0xFF);
			txrx.Send(b);
		}
		public bool AddClient(int channel, int uid) {
			if (uid == 0) return false;
			channel = 1;
			if(txrx == null || !txrx.Connected) {
				throw new Exception("Please call \"ServerPush.Oepn()\"");
			}
			// The length field is 10 and the command is 1. A reply shorter than 10 bytes counts as
			// failure. A uid of 0 is rejected before the connection is even checked.
			var b = new byte[] { 0, 10, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
			b[4] = (byte)((channel >> 24) & 0xFF);
			b[5] = (byte)((channel >> 16) & 0xFF);
			b[6] = (byte)((channel >> 8) & 0xFF);
			b[7] = (byte)((channel) & 0xFF);
			b[8] = (byte)((uid >> 24) & 0xFF);
			b[9] = (byte)((uid >> 16) & 0xFF);
			b[10] = (byte)((uid >> 8) & 0xFF);
			b[11] = (byte)((uid) & 0xFF);

			try {
				txrx.Send(b);
				var read = txrx.Receive(b);
				if (read < 10) return false;
				return b[1] == 0xFF;
			}
			catch {
				return false;
			}
		}
		/// <summary>
		/// 开始连接服务端
		/// </summary>
		public bool Open() {
			// Keeps a live socket; a stale one is closed before reconnecting.
			if(txrx != null && txrx.Connected) return true;
			if(txrx != null) {
				try { txrx.Close(); }
				catch { }
			}
			txrx = ConnectionToPushServer();
			return txrx != null;
		}
		public void Close(){
			if(txrx == null) return;
			try {
				if(txrx.Connected){
					txrx.Shutdown(SocketShutdown.Receive);
				}
				txrx.Close();
			}
			catch { }
			// Nulling the field lets a later Open reconnect, even after errors.
			txrx = null;
		}
		
        ~ServerPush(){
			Close();
        }
		private static Socket ConnectionToPushServer() {
			var addr = new UnixEndPoint("/tmp/renvero.push");
			var s = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
			// The 3-second timeouts keep Receive in the query methods from blocking indefinitely.
			// A failed connect closes the socket and yields null.
			s.ReceiveTimeout = 3000;
			s.SendTimeout = 3000;
			try {
				s.Connect(addr);
				return s;
			}
			catch {
				s.Close();
				return null;
			}
        }
		private Socket txrx;
	}
	
}
