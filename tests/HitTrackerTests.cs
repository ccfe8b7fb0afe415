using System.Reflection;
using FileServer;
using Xunit;

namespace Tests
{
    // HitTracker's score as the request path raises it (Hit), the accept and request paths
    // read it (IsHot) and the clock's timer lowers it (Decay).
    public class HitTrackerTests
    {
        // Decay runs a pass only once ConnectionManager's seconds have moved on by 10.
        private static void DecayPass(bool advance)
        {
            FieldInfo clock = typeof(ConnectionManager).GetField("clockSeconds", BindingFlags.NonPublic | BindingFlags.Static);
            clock.SetValue(null, ConnectionManager.GetClockSeconds() + (advance ? 10L : 0L));
            HitTracker.Decay(null);
        }

        [Fact]
        public void TenHitsMakeAnAddressHotAndDecayCoolsIt()
        {
            const uint address = 0x0100007f;
            const uint other = 0x0200007f;
            DecayPass(true);

            for (int i = 0; i < 9; i++)
            {
                HitTracker.Hit(address);
            }

            Assert.False(HitTracker.IsHot(address));
            HitTracker.Hit(address);
            Assert.True(HitTracker.IsHot(address));
            Assert.False(HitTracker.IsHot(other));

            // the score stops at 19: after four passes (11) it is still hot, after five (9) not
            for (int i = 0; i < 20; i++)
            {
                HitTracker.Hit(address);
            }

            for (int i = 0; i < 4; i++)
            {
                DecayPass(true);
                DecayPass(false);
            }

            Assert.True(HitTracker.IsHot(address));
            DecayPass(true);
            Assert.False(HitTracker.IsHot(address));
        }
    }
}
