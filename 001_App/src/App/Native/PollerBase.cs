/*
 * Base for the descriptor pollers. It holds the read handler given to DescriptorWatchers and the
 * poll-loop timestamp behind IsStalled, and it declares the watch and shutdown calls Clock makes.
 */
namespace App.Native
{
    using App.Configuration;

    internal abstract class PollerBase
    {
        protected ReadHandler handler;
        protected long lastPollReturn;

        internal void SetHandler(ReadHandler handler)
        {
            this.handler = handler;
        }

        internal bool IsStalled
        {
            // lastPollReturn is 0 while the loop waits, so only a loop stuck outside its wait for
            // more than 8 s counts as stalled.
            get { return ((this.lastPollReturn != 0L) && ((Clock.Seconds - this.lastPollReturn) > 8L)); }
        }

        internal abstract bool Watch(int descriptor, IoResult kind, IoCallback callback);
        internal abstract void DisposeWatchers();
        internal abstract void Close();
        internal abstract void AddWatch(int descriptor, bool secure);

        internal struct WatchEntry
        {
            public int Descriptor;
            public bool Flag;
        }
    }
}
