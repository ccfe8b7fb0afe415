using App.Native;
using Mono.Unix.Native;
using Xunit;

namespace Tests
{
    public class PollerTests
    {
        // One descriptor watched for reading and for writing: the write side fires and takes the
        // descriptor's one pending entry, so the idle check later meets the read side without one.
        // It must close that descriptor (the peer reads end of file), not die on the missing key.
        [Fact]
        public void IdleCheckClosesADescriptorWhoseEntryWasTaken()
        {
            int a, b;
            Assert.Equal(0, Syscall.socketpair(UnixAddressFamily.AF_UNIX, UnixSocketType.SOCK_STREAM, 0, out a, out b));
            var poller = new PollPoller();
            try
            {
                Assert.True(poller.Watch(a, IoResult.Low, result => { }));
                Assert.True(poller.Watch(a, IoResult.High, result => { }));
                var peer = new[] { new Pollfd { fd = b, events = PollEvents.POLLIN } };
                int ready;
                do
                {
                    ready = Syscall.poll(peer, 5000);
                }
                while (ready < 0 && Stdlib.GetLastError() == Errno.EINTR);
                Assert.Equal(1, ready);
                Assert.Equal(0L, (long)Syscall.recv(b, new byte[1], 1, MessageFlags.MSG_DONTWAIT));
            }
            finally
            {
                poller.Close();
                Syscall.close(b);
            }
        }
    }
}
