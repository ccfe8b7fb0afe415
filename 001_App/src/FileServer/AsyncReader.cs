/*
 * Reads a fixed number of bytes from an IoChannel into one buffer and reports once through the
 * completion delegate with a status code. The codes are 1 with the filled buffer, 0 with null when
 * the channel reports Neutral or Reverse, and -1 with null on a read error or a failed schedule.
 * The constructor either reads at once, when the channel has a session handle, or schedules a
 * read. OnReadable then gathers partial reads and reschedules itself through ScheduleRead until
 * nothing remains. Setting finished and clearing completion and buffer stop the delegate from
 * firing again.
 */
namespace FileServer {
    using App.Configuration;
    using App.Native;
    using System;

    internal class AsyncReader {
        private ReadCallback callback;
        private int remaining;
        private int offset;
        private IoChannel channel;
        /// <summary>
        /// Captured once in the constructor: nonzero selects the handle-based read in OnReadable,
        /// zero selects the descriptor-based read with an error out-parameter.
        /// </summary>
        private nint handle = IntPtr.Zero;
        private Action<int, byte[], object> completion;
        private byte[] buffer;
        private object state;
        private bool finished;

        public AsyncReader(IoChannel source, int length, Action<int, byte[], object> onCompleted, object userState) {
            this.offset = 0;
            this.remaining = length;
            this.state = userState;
            this.buffer = new byte[length];
            // Created once and reused by every ScheduleRead, so each readiness notification lands
            // on this instance's OnReadable.
            this.callback = new ReadCallback(this.OnReadable);
            this.channel = source;
            this.completion = onCompleted;
            this.handle = source.Session();
            // With a session handle the first read runs inline, passing IoResult.Low so OnReadable
            // takes its reading branch. Without one a read is scheduled; if scheduling fails, the
            // -1 completion is raised through BeginInvoke rather than inline.
            if (source.Session() != IntPtr.Zero) {
                this.OnReadable(source, IoResult.Low, null);
            } else if (!this.ScheduleRead()) {
                this.completion.BeginInvoke(-1, null, this.state, null, null);
                this.completion = null;
                this.finished = true;
                this.buffer = null;
            }
        }

        private void OnReadable(IoChannel source, IoResult result, object tag) {
            if (!this.finished) {
                // Neutral or Reverse ends the read with status 0 and no data, even if some bytes
                // already arrived.
                if ((result == IoResult.Neutral) || (result == IoResult.Reverse)) {
                    if (!this.finished) {
                        this.finished = true;
                        this.completion.Invoke(0, null, this.state);
                        this.completion = null;
                        this.buffer = null;
                    }
                } else {
                    int error = 0;
                    int read = 0;
                    if (this.handle == IntPtr.Zero) {
                        read = PosixApi.Read(this.channel.Descriptor(), this.buffer, this.offset, this.remaining, ref error);
                    } else {
                        read = PosixApi.Read(this.handle, this.buffer, this.offset, this.remaining);
                    }
                    // A negative count is an error on both paths, but zero counts as end of stream
                    // only on the descriptor path. A zero read through the session handle leaves
                    // remaining unchanged and reschedules.
                    if ((read < 0) || ((this.handle == IntPtr.Zero) && (read == 0))) {
                        this.finished = true;
                        this.completion.Invoke(-1, null, this.state);
                        this.completion = null;
                        this.buffer = null;
                    } else {
                        // Example: length 100, first read returns 60, so remaining is 40 and
                        // offset 60. A second read of 40 drops remaining to 0 and completes with
                        // status 1 and the whole buffer.
                        this.remaining -= read;
                        this.offset += read;
                        if (this.remaining < 1) {
                            this.finished = true;
                            this.completion.Invoke(1, this.buffer, this.state);
                            this.completion = null;
                            this.buffer = null;
                        } else if (!this.ScheduleRead()) {
                            this.finished = true;
                            this.completion.Invoke(-1, null, this.state);
                            this.completion = null;
                            this.buffer = null;
                        }
                    }
                }
            }
        }

        private bool ScheduleRead() {
            return this.channel.BeginRead(this.callback, null);
        }
    }
}
