/*
 * Plain public counters and flags for one transfer session, with no behavior of their own.
 */
namespace FileServer
{
    internal sealed class SessionState
    {
        public long StartTicks;
        public long Elapsed;
        public long Total;
        public long Sent;
        public int Retries;
        public long Pending;
        public long Completed;
        public bool Closed;
    }
}
