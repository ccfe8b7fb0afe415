using System;
using System.Linq;
using Quarino.Apps;
using Stubs;
using Xunit;

namespace Tests
{
	// ServerPush connects to a fixed socket path; the stand-in takes that path's lock, so runs
	// side by side wait for each other, and removes the socket when disposed.
	public class ServerPushTests
	{
		[Fact]
		public void CallsReachThePushServerAndRepliesAreRead() {
			const int uid = 0x01020304, other = 0x7F000001;
			using (var server = new PushServer()) {
				var push = new ServerPush();
				try {
					Assert.True(push.Open());
					Assert.True(push.AddClient(1, uid));
					Assert.True(push.AddClient(1, other));
					Assert.False(push.AddClient(1, 0));
					Assert.Equal(new[] { uid, other }, server.Channels[1].OrderBy(x => x));
					Assert.True(push.IsOnline(uid));
					Assert.False(push.IsOnline(5));
					Assert.Equal(2, push.OnlineCount);
					Assert.True(push.Send(uid, new byte[] { 1, 2, 3 }));
					Assert.True(push.Broadcast(1, new byte[] { 4 }));
					push.DelClient(uid);
					Assert.False(push.IsOnline(uid));
					Assert.True(push.IsOnline(other));
					Assert.Equal(1, push.OnlineCount);
					Assert.Equal(2, server.Delivered.Count);
					Assert.Equal((0, uid), (server.Delivered[0].Channel, server.Delivered[0].Uid));
					Assert.Equal(new byte[] { 1, 2, 3 }, server.Delivered[0].Data);
					Assert.Equal((1, 0), (server.Delivered[1].Channel, server.Delivered[1].Uid));
					Assert.Equal(new byte[] { 4 }, server.Delivered[1].Data);
				}
				finally {
					push.Close();
				}
				Assert.Equal(-1, push.OnlineCount);
				Assert.False(push.IsOnline(other));
			}
		}

		[Fact]
		public void BodiesOverTheLimitAndCallsBeforeOpenAreRefused() {
			var push = new ServerPush();
			Assert.Throws<Exception>(() => push.Send(1, new byte[1]));
			Assert.Throws<Exception>(() => push.AddClient(1, 1));
			using (var server = new PushServer()) {
				try {
					Assert.True(push.Open());
					Assert.False(push.Send(7, new byte[31001]));
					Assert.False(push.Broadcast(1, new byte[31001]));
					Assert.False(push.Send(7, null));
					Assert.True(push.Send(7, new byte[31000]));
					Assert.Equal(0, push.OnlineCount);
					Assert.Equal(31000, server.Delivered.Single().Data.Length);
				}
				finally {
					push.Close();
				}
			}
		}
	}
}
