// Stand-in for the push server that Quarino.Apps.ServerPush talks to. The real push server is
// outside code that is not in this project; this one is written from the client's frames alone:
// length (2 bytes, big endian, not counting itself), command, reserved, 4 bytes, 4 bytes, data.
//   1   AddClient  channel, uid      reply: the 12-byte frame back, byte 1 = 0xFF when registered
//   3   Send       uid != 0          records the data for that uid (channel 0)
//   3   Broadcast  channel, uid 0    records the data for that channel
//   125 IsOnline   uid (bytes 4-7)   reply: 8 bytes, byte 1 = 0xFF when the uid is registered
//   126 OnlineCount                  reply: 8 bytes, the count of registered uids in bytes 2-5
//   128 DelClient  uid (bytes 4-7)   removes the uid from every channel, no reply
// One server at a time owns a socket path: it holds a lock on "<path>.lock" while it runs
// (a second one waits up to 10 s for it), and removes the socket file when disposed.
// Run: mono PushServer.exe [socket path]   (default /tmp/renvero.push, the path ServerPush uses)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;
namespace Stubs
{
	public sealed class PushServer : IDisposable
	{
		public const string DefaultPath = "/tmp/renvero.push";
		public readonly Dictionary<int, HashSet<int>> Channels = new Dictionary<int, HashSet<int>>();
		public readonly List<(int Channel, int Uid, byte[] Data)> Delivered = new List<(int, int, byte[])>();
		public TextWriter Log;
		readonly string path;
		readonly int lockFd;
		readonly Socket listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
		readonly List<Socket> clients = new List<Socket>();

		public PushServer(string path = DefaultPath) {
			this.path = path;
			lockFd = Syscall.open(path + ".lock", OpenFlags.O_CREAT | OpenFlags.O_RDWR, FilePermissions.DEFFILEMODE);
			var fl = new Flock { l_type = LockType.F_WRLCK, l_whence = SeekFlags.SEEK_SET };
			for (int waited = 0; Syscall.fcntl(lockFd, FcntlCommand.F_SETLK, ref fl) != 0; waited += 100) {
				if (waited >= 10000) {
					Syscall.close(lockFd);
					throw new InvalidOperationException("another push server holds " + path);
				}
				Thread.Sleep(100);
			}
			Syscall.unlink(path);
			listener.Bind(new UnixEndPoint(path));
			listener.Listen(8);
			new Thread(Accept) { IsBackground = true }.Start();
		}

		void Accept() {
			try {
				for (;;) {
					var s = listener.Accept();
					lock (this) clients.Add(s);
					new Thread(() => Serve(s)) { IsBackground = true }.Start();
				}
			}
			catch { }
		}

		void Serve(Socket s) {
			var head = new byte[2];
			try {
				while (Read(s, head)) {
					var f = new byte[(head[0] << 8) | head[1]];
					if (f.Length < 6 || !Read(s, f)) break;
					var reply = Handle(f);
					if (reply != null) s.Send(reply);
				}
			}
			catch { }
			s.Close();
		}

		static bool Read(Socket s, byte[] b) {
			for (int n = 0, r; n < b.Length; n += r) {
				if ((r = s.Receive(b, n, b.Length - n, SocketFlags.None)) <= 0) return false;
			}
			return true;
		}

		static int Int(byte[] f, int i) {
			return (f[i] << 24) | (f[i + 1] << 16) | (f[i + 2] << 8) | f[i + 3];
		}

		// f is the frame without its length field: f[0] command, f[2..5] and f[6..9] the two numbers.
		byte[] Handle(byte[] f) {
			lock (this) {
				int a = Int(f, 2), b = f.Length >= 10 ? Int(f, 6) : 0;
				Log?.WriteLine("command {0} {1} {2}, {3} data bytes", f[0], a, b, Math.Max(0, f.Length - 10));
				switch (f[0]) {
				case 1:
					if (b != 0) {
						if (!Channels.ContainsKey(a)) Channels[a] = new HashSet<int>();
						Channels[a].Add(b);
					}
					return Reply(f, IsRegistered(b) ? 0xFF : 0);
				case 3:
					if (f.Length >= 10) {
						var data = new byte[f.Length - 10];
						Buffer.BlockCopy(f, 10, data, 0, data.Length);
						Delivered.Add(b != 0 ? (0, b, data) : (a, 0, data));
					}
					return null;
				case 125:
					return Reply(f, IsRegistered(a) ? 0xFF : 0);
				case 126:
					var n = new HashSet<int>();
					foreach (var c in Channels.Values) n.UnionWith(c);
					var r = Reply(f, 0);
					r[2] = (byte)(n.Count >> 24); r[3] = (byte)(n.Count >> 16); r[4] = (byte)(n.Count >> 8); r[5] = (byte)n.Count;
					return r;
				case 128:
					foreach (var c in Channels.Values) c.Remove(a);
					return null;
				}
				return null;
			}
		}

		bool IsRegistered(int uid) {
			foreach (var c in Channels.Values) if (c.Contains(uid)) return true;
			return false;
		}

		// A reply has the size of the request frame, its length field included, so the client's
		// one Receive into its request buffer takes all of it.
		static byte[] Reply(byte[] f, int status) {
			var r = new byte[f.Length + 2];
			r[1] = (byte)status;
			Buffer.BlockCopy(f, 0, r, 2, f.Length);
			return r;
		}

		public void Dispose() {
			listener.Close();
			lock (this) foreach (var s in clients) s.Close();
			Syscall.unlink(path);
			Syscall.close(lockFd);
		}

		static void Main(string[] args) {
			var path = args.Length > 0 ? args[0] : DefaultPath;
			using (var server = new PushServer(path) { Log = Console.Out }) {
				Console.WriteLine("push server stand-in on " + path + ", Ctrl-C stops it");
				UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
			}
		}
	}
}
