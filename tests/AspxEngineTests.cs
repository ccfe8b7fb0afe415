using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using App.Native;
using jxAspx;
using jxHost;
using Mono.Unix.Native;
using Xunit;

namespace Tests
{
	// The ASP.NET engine over a one-page site in a temporary folder, fed records the way
	// RequestExecutor writes them and called through its pointer the way RequestFilter turns it back.
	public unsafe class AspxEngineTests : IDisposable
	{
		private class Helper : IAspxHelper
		{
			public readonly List<(int Token, bool KeepAlive)> Closed = new List<(int, bool)>();
			public readonly List<(int Token, int Seconds, byte[] Data)> Cached = new List<(int, int, byte[])>();
			public readonly ManualResetEventSlim ClosedEvent = new ManualResetEventSlim();
			public void Close(int token, bool keepAlive) { Closed.Add((token, keepAlive)); ClosedEvent.Set(); }
			public void WriteSiteLog(int token, string log) { }
			public void AddCacheData(int token, int seconds, byte[] data) { Cached.Add((token, seconds, data)); }
		}

		private readonly string site = Path.Combine(Path.GetTempPath(), "aspx-test-" + Guid.NewGuid().ToString("N"));
		private readonly Helper helper = new Helper();
		private readonly List<(string Site, int HostKey, List<IntPtr> Handles)> unloads = new List<(string, int, List<IntPtr>)>();
		private readonly ManualResetEventSlim unloaded = new ManualResetEventSlim();
		private readonly AspxEngine engine;
		private readonly IntPtr record = Marshal.AllocHGlobal(8192);
		private readonly int[] pair = new int[2];

		public AspxEngineTests()
		{
			Directory.CreateDirectory(site);
			File.WriteAllText(Path.Combine(site, "web.config"), "<configuration><system.web><httpRuntime maxRequestLength=\"8192\"/>"
				+ "<httpHandlers><add verb=\"*\" path=\"*.page\" type=\"System.Web.UI.PageHandlerFactory\"/></httpHandlers></system.web></configuration>");
			File.WriteAllText(Path.Combine(site, "default.aspx"), "<%@ Page Language=\"C#\" %><%= Request.Url %>[<%= Request.HttpMethod %> <%= Request.QueryString[\"name\"] %>"
				+ " <%= Request.Headers[\"X-Test\"] %> <%= Request.UserHostAddress %> <%= Request.Form[\"text\"] %>]");
			AspxRequestBroker broker = new AspxRequestBroker((name, key, handles) => { unloads.Add((name, key, handles)); unloaded.Set(); }, null, helper);
			engine = Aspx.CreateAspxEngine("site1", "/", site, broker);
			Assert.Equal(0, Syscall.socketpair(UnixAddressFamily.AF_UNIX, UnixSocketType.SOCK_STREAM, 0, out pair[0], out pair[1]));
		}

		public void Dispose()
		{
			Syscall.close(pair[0]);
			Syscall.close(pair[1]);
			Marshal.FreeHGlobal(record);
			try { engine.UnloadAspxHost(); } catch (AppDomainUnloadedException) { }
			unloaded.Wait(10000);
			Directory.Delete(site, true);
		}

		// The record as RequestExecutor fills it: the data the server read, the rewritten request line,
		// the metadata (the descriptor and TLS session of a handshaken connection, else the pair's end).
		private void WriteRecord(string data, string requestLine, int token, bool keepAlive, PendingRequest tls = null)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(data);
			int lineLength = data.IndexOf("\r\n") + 2;
			int headerLength = data.IndexOf("\r\n\r\n") + 4 - lineLength;
			byte* page = (byte*)record;
			RecordBuffer.WriteHeader(page, (short)bytes.Length, (short)lineLength, (short)headerLength);
			Marshal.Copy(bytes, 0, record + RecordBuffer.DataOffset, bytes.Length);
			RecordBuffer.WriteBlob(page, Encoding.ASCII.GetBytes(requestLine));
			RecordBuffer.WriteMetadata(page, token, tls != null ? tls.Descriptor : pair[0], tls != null ? (long)tls.SslHandle : 0, 0x7F000001, 0x7F000002, 8080, 40000, 127, keepAlive);
		}

		private Action<long> ProcessFunction()
		{
			object obj = Marshal.GetDelegateForFunctionPointer(engine.GetAspProcessFunction(), typeof(Action)).Clone();
			return (Action<long>)obj;
		}

		private string Reply()
		{
			Assert.True(helper.ClosedEvent.Wait(30000));
			helper.ClosedEvent.Reset();
			return Received();
		}

		private string Received()
		{
			byte[] buffer = new byte[65536];
			long count;
			fixed (byte* p = buffer) {
				count = Syscall.recv(pair[1], p, (ulong)buffer.Length, MessageFlags.MSG_DONTWAIT);
			}
			return Encoding.ASCII.GetString(buffer, 0, (int)Math.Max(count, 0));
		}

		[Fact]
		public void PageIsRenderedOnTheRecordsDescriptorAndCloseReachesTheHelper() {
			Assert.Equal(8192, engine.MaxRequestLength);
			Assert.Equal(new object[] { "page" }, engine.AspxExtFromWebconfig.ToArray());
			WriteRecord("GET /old.aspx HTTP/1.1\r\nHost: localhost\r\nX-Test: abc\r\n\r\n", "GET /default.aspx?name=World HTTP/1.1", 0x10005, true);
			ProcessFunction()((long)record);
			string reply = Reply();
			Assert.StartsWith("HTTP/1.1 200 OK\r\n", reply);
			Assert.Contains("\r\nContent-Length: 71\r\n", reply);
			Assert.EndsWith("\r\n\r\nhttp://localhost:8080/default.aspx?name=World[GET World abc 127.0.0.2 ]", reply);
			Assert.Equal(new[] { (0x10005, true) }, helper.Closed);
		}

		[Fact]
		public void BodyPastThePreloadedPartIsReadFromTheDescriptorAndTheRecordsHeaderIsCleared() {
			WriteRecord("POST /default.aspx HTTP/1.1\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: 9\r\n\r\ntext=", "POST /default.aspx HTTP/1.1", 7, true);
			byte[] rest = Encoding.ASCII.GetBytes("long");
			fixed (byte* p = rest) {
				Assert.Equal(4, Syscall.send(pair[1], p, 4, 0));
			}
			ProcessFunction()((long)record);
			Assert.EndsWith("\r\n\r\nhttp://127.0.0.1:8080/default.aspx[POST   127.0.0.2 long]", Reply());
			Assert.Equal(new[] { (7, true) }, helper.Closed);
			// The kept connection's next request starts afresh: RecordBuffer.TrimConsumed finds no data.
			Assert.Equal(new byte[64], Enumerable.Range(0, 64).Select(i => Marshal.ReadByte(record, i)).ToArray());
			Assert.Equal(0, RecordBuffer.TrimConsumed((byte*)record));
		}

		[Fact]
		public void PageIsAnsweredThroughTheRecordsTlsSession() {
			using (var tlsTests = new TlsTests())
			using (SslStream client = tlsTests.ConnectTls()) {
				client.ReadTimeout = 10000;
				WriteRecord("POST /default.aspx HTTP/1.0\r\nHost: secure.test\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: 9\r\n\r\ntext=", "POST /default.aspx HTTP/1.0", 8, false, tlsTests.session);
				client.Write(Encoding.ASCII.GetBytes("tls!"), 0, 4);
				ProcessFunction()((long)record);
				Assert.True(helper.ClosedEvent.Wait(30000));
				var reply = new StringBuilder();
				byte[] buffer = new byte[4096];
				for (int count; !reply.ToString().EndsWith("]"); reply.Append(Encoding.ASCII.GetString(buffer, 0, count))) {
					Assert.True((count = client.Read(buffer, 0, buffer.Length)) > 0);
				}
				Assert.StartsWith("HTTP/1.0 200 OK\r\n", reply.ToString());
				Assert.EndsWith("\r\n\r\nhttps://secure.test:8080/default.aspx[POST   127.0.0.2 tls!]", reply.ToString());
				Assert.Equal(new[] { (8, false) }, helper.Closed);
				OpenSslNative.FreeSession(tlsTests.session.SslHandle);
				Syscall.close(tlsTests.session.Descriptor);
			}
		}

		[Fact]
		public void OutputCachePagesReachAddCacheDataWithTheirSecondsAndResponse() {
			File.WriteAllText(Path.Combine(site, "cached.aspx"), "<%@ Page Language=\"C#\" %><%@ OutputCache Duration=\"60\" VaryByParam=\"none\" %>[cached]");
			Action<long> process = ProcessFunction();
			WriteRecord("GET /cached.aspx HTTP/1.1\r\nHost: localhost\r\n\r\n", "GET /cached.aspx HTTP/1.1", 11, true);
			process((long)record);
			string reply = Reply();
			Assert.EndsWith("[cached]", reply);
			Assert.Equal(11, Assert.Single(helper.Cached).Token);
			Assert.Equal(60, helper.Cached[0].Seconds);
			Assert.Equal(reply, Encoding.ASCII.GetString(helper.Cached[0].Data));

			WriteRecord("GET /default.aspx HTTP/1.1\r\nHost: localhost\r\n\r\n", "GET /default.aspx HTTP/1.1", 12, true);
			process((long)record);
			Assert.EndsWith("127.0.0.2 ]", Reply());
			Assert.Single(helper.Cached);
		}

		[Fact]
		public void UnloadReachesHostUnloadCallbackAndTheEngineIsGone() {
			Action<long> process = ProcessFunction();
			engine.UnloadAspxHost();
			Assert.True(unloaded.Wait(30000));
			Assert.Equal("site1", unloads[0].Site);
			Assert.Equal(engine.HostKey, unloads[0].HostKey);
			Assert.Empty(unloads[0].Handles);
			WriteRecord("GET /default.aspx HTTP/1.1\r\n\r\n", "GET /default.aspx HTTP/1.1", 9, true);
			Assert.Throws<AppDomainUnloadedException>(() => process((long)record));
		}

		[Fact]
		public void UnloadDuringARequestHandsItsRecordBack() {
			File.WriteAllText(Path.Combine(site, "unload.aspx"), "<%@ Page Language=\"C#\" %><% HttpRuntime.UnloadAppDomain(); System.Threading.Thread.Sleep(20000); %>");
			WriteRecord("GET /unload.aspx HTTP/1.1\r\n\r\n", "GET /unload.aspx HTTP/1.1", 10, true);
			// ASP.NET ends the aborted page normally or the call fails: either way the record is the server's.
			Record.Exception(() => ProcessFunction()((long)record));
			Assert.True(unloaded.Wait(30000));
			Assert.Equal(new[] { record }, unloads[0].Handles);
			Assert.Empty(helper.Closed);
			Assert.Equal("", Received());
		}
	}
}
