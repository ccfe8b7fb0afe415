/*
 * Hands out increasing ints shared across threads through an atomic increment. Once a result
 * reaches MaxValue, the counter is set back to 0 so later calls start again from 1, while the call
 * that reached the limit still returns its own value.
 */
namespace App.Native {
    public static class IdGenerator {
        private static int counter;
        private static int resetting;
        private const int MaxValue = 2147473647;
        public static int Next() {
            var rslt = System.Threading.Interlocked.Increment(ref counter);
            if (rslt < MaxValue) {
                return rslt;
            }
            if (System.Threading.Interlocked.CompareExchange(ref resetting, 1, 0) == 0) {
                System.Threading.Interlocked.Exchange(ref counter, 0);
                System.Threading.Interlocked.Exchange(ref resetting, 0);
            }

            return rslt;
        }

        static IdGenerator() {
        }
    }
}
