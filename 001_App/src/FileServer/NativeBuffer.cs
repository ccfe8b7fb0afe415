/*
 * Owns one native page rented from PagePool for a connection and clears its record header on
 * construction. Free returns the page, and the finalizer calls Free as a fallback. Other code
 * reads the raw pointer through GetHandle, which is null once Free has run.
 */
using App.Native;

namespace FileServer
{
    internal sealed class NativeBuffer
    {
        public const int BlockSize = 0x2000;
        private unsafe byte* handle;
        public int ReservedBytes;
        public bool released;
        public long Stamp;
        private IoChannel transport;

        public unsafe NativeBuffer(IoChannel c)
        {
            this.SetHandle(PagePool.Rent());
            RecordBuffer.ClearHeader(this.GetHandle());
            this.SetTransport(c);
        }

        public unsafe byte* GetHandle()
        {
            return this.handle;
        }

        private unsafe void SetHandle(byte* c)
        {
            this.handle = c;
        }

        public IoChannel GetTransport()
        {
            return this.transport;
        }

        private void SetTransport(IoChannel c)
        {
            this.transport = c;
        }

        public unsafe void Free()
        {
            lock (this)
            {
                // Locking the instance and nulling the handle after returning it mean an explicit
                // Free followed by the finalizer gives the page back only once.
                if (this.GetHandle() != null)
                {
                    PagePool.Return(this.GetHandle());
                }
                this.SetHandle(null);
                this.SetTransport(null);
            }
        }
    
        ~NativeBuffer()
        {
            this.Free();
        }
    }
}
