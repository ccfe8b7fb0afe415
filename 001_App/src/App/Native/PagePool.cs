/*
 * Provides four kinds of native-memory helpers. PagePool hands out fixed 8192-byte pages cut from
 * 262144-byte unmanaged blocks, using a lock-free queue and a slot table. SortedLongSet is a
 * height-balanced (AVL) tree of distinct long keys behind a reader-writer lock. NativeLibrary
 * caches dlopen handles and binds exported symbols to delegates. RecordBuffer reads and writes
 * fields at fixed offsets inside one raw record: a short header at 0, metadata at 512, a
 * length-prefixed blob at 640 and a data area at 2048, all of which fall within one PageSize.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using Mono.Unix.Native;
using App.Resources;

namespace App.Native
{
    internal static class PagePool
    {
        /// <summary>
        /// Addresses of pages ready to rent. Rent dequeues from it; AllocatePages and Return
        /// enqueue to it.
        /// </summary>
        private static readonly ConcurrentQueue<nint> FreePages;

        /// <summary>
        /// The slot table size. A page's address modulo this value picks its slot, so two pages
        /// whose addresses leave the same remainder share a slot.
        /// </summary>
        private const int SlotCount = 43207;

        /// <summary>
        /// Holds one entry per slot. InUse marks a slot claimed by a pooled page. Free is 1 while
        /// that page waits in the queue and 0 while it is rented.
        /// </summary>
        private static readonly PageSlot[] Slots;

        /// <summary>
        /// 32 pages of this size exactly fill one 262144-byte block.
        /// </summary>
        private const int PageSize = 8192;

        /// <summary>
        /// Grows by 8 for each pooled page, so allocatedKb / 8 is the pooled page count that
        /// AllocatePages checks against its cap. It is written only inside AllocatePages, which the
        /// growing flag limits to one thread at a time.
        /// </summary>
        private static int allocatedKb;

        /// <summary>
        /// Set to 1 while a thread is inside AllocatePages and 0 otherwise.
        /// </summary>
        private static int growing;

        /// <summary>
        /// Primes the queue with one block's worth of pages so early Rent calls need not grow.
        /// </summary>
        static PagePool()
        {
            FreePages = new ConcurrentQueue<nint>();
            Slots = new PageSlot[SlotCount];
            growing = 0;
            Grow();
        }

        /// <summary>
        /// Maps an address to its slot by remainder. For example, address 65536 gives 65536 % 43207
        /// = 22329.
        /// </summary>
        private unsafe static int SlotIndex(byte* page)
        {
            return (int)((long)(ulong)page % SlotCount);
        }

        /// <summary>
        /// A thread that loses the compare-exchange returns at once without waiting, and its Rent
        /// loop retries the dequeue until the growing thread's pages arrive. The finally resets the
        /// flag even when AllocatePages throws, so a later call can try again.
        /// </summary>
        private static void Grow()
        {
            if (Interlocked.CompareExchange(ref growing, 1, 0) != 0)
            {
                return;
            }
            try
            {
                AllocatePages();
            }
            finally
            {
                Interlocked.Exchange(ref growing, 0);
            }
        }

        private unsafe static void AllocatePages()
        {
            // Once more than 30000 pages are pooled, growth stops with an exception that
            // propagates out of Grow and Rent.
            if (allocatedKb / 8 > 30000)
            {
                throw new Exception(StringDecoder.GetString367());
            }
            byte* block = (byte*)Marshal.AllocHGlobal(262144).ToPointer();
            // Splits the block into 32 pages at 8192-byte steps.
            for (int i = 0; i < 32; i++)
            {
                byte* page = block + PageSize * i;
                try
                {
                    // Probes each page with a one-byte read. A page whose probe throws is skipped
                    // and never pooled.
                    Marshal.ReadByte((IntPtr)page);
                }
                catch
                {
                    continue;
                }
                int slot = SlotIndex(page);
                // Only the first page to claim a slot is pooled. A later page mapping to the same
                // slot is left out, so each slot stands for at most one page in the queue.
                if (!Slots[slot].InUse)
                {
                    Slots[slot].InUse = true;
                    Slots[slot].Free = 1;
                    allocatedKb += 8;
                    FreePages.Enqueue((nint)page);
                }
            }
        }

        /// <summary>
        /// Loops until a page is dequeued, growing between attempts. It throws once AllocatePages
        /// hits its cap, and a thread that lost the growing race keeps spinning here. Setting Free
        /// to 0 lets the next Return on this page pass its compare-exchange.
        /// </summary>
        public unsafe static byte* Rent()
        {
            nint result;
            while (!FreePages.TryDequeue(out result))
            {
                Grow();
            }
            byte* page = (byte*)result;
            int slot = SlotIndex(page);
            Slots[slot].Free = 0;
            return page;
        }

        /// <summary>
        /// Ignores null and non-positive pointers. The compare-exchange flips Free from 0 to 1
        /// atomically, so a page returned twice is enqueued only once: the second call finds 1 and
        /// stops. A pointer whose slot was never claimed is not enqueued.
        /// </summary>
        public unsafe static void Return(byte* page)
        {
            if (page == null || (long)page <= 0L)
            {
                return;
            }
            int slot = SlotIndex(page);
            if (Interlocked.CompareExchange(ref Slots[slot].Free, (nint)1, (nint)0) != (nint)0)
            {
                return;
            }
            if (!Slots[slot].InUse)
            {
                return;
            }
            FreePages.Enqueue((nint)page);
        }

        /// <summary>
        /// Free is an nint so that Interlocked.CompareExchange can operate on it in place inside
        /// the array.
        /// </summary>
        private struct PageSlot
        {
            public bool InUse;

            public nint Free;
        }
    }

    /// <summary>
    /// Each node's Balance is its left subtree height minus its right subtree height, and it is
    /// kept within -1..1. All public members take rwLock, so writers run exclusively and readers
    /// share access.
    /// </summary>
    public class SortedLongSet
    {
        private sealed class Node
        {
            public long Key;

            public Node Right;

            public Node Left;

            public int Balance;
        }

        private Node root;

        /// <summary>
        /// An index into path that is shared between Add, Remove, RemoveNode and Rebalance. It is
        /// safe to share only because those run under the write lock.
        /// </summary>
        private int depth;

        private int count;

        /// <summary>
        /// Records the nodes from the root down to the current node during Add and Remove. Its 32
        /// entries bound how deep a walk can go. It is cleared after each write so it keeps no node
        /// references.
        /// </summary>
        private readonly Node[] path = new Node[32];

        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Descends while recording each ancestor, hangs the new key as a leaf, then retraces
        /// upward fixing balances. It returns false and changes nothing when the key is already
        /// present.
        /// </summary>
        public bool Add(long key)
        {
            this.rwLock.EnterWriteLock();
            try
            {
                if (this.root == null)
                {
                    this.root = new Node
                    {
                        Key = key
                    };
                    count++;
                    return true;
                }
                depth = 0;
                Node node = this.root;
                while (true)
                {
                    if (key == node.Key)
                    {
                        return false;
                    }
                    // After the loop, path[0..depth-1] holds the new leaf's ancestors and
                    // path[depth] holds the leaf itself.
                    this.path[depth++] = node;
                    if (key > node.Key)
                    {
                        if (node.Right == null)
                        {
                            node.Right = new Node
                            {
                                Key = key
                            };
                            this.path[depth] = node.Right;
                            count++;
                            break;
                        }
                        node = node.Right;
                    }
                    else
                    {
                        if (node.Left == null)
                        {
                            node.Left = new Node
                            {
                                Key = key
                            };
                            this.path[depth] = node.Left;
                            count++;
                            break;
                        }
                        node = node.Left;
                    }
                }
                // Each ancestor gains +1 when the key went to its left and -1 when it went right.
                // A result of 0 means the subtree height is unchanged, so retracing stops. A
                // result of ±2 means one rotation, which restores the old height. Example:
                // inserting 3, 2, 1 makes node 2 reach +1 and node 3 reach +2 at depth 0, and
                // RotateRight makes 2 the root.
                while (depth > 0)
                {
                    int delta = ((key < this.path[depth - 1].Key) ? 1 : (-1));
                    this.path[--depth].Balance += delta;
                    int balance = this.path[depth].Balance;
                    if (balance == 0)
                    {
                        break;
                    }
                    if (balance == 2 || balance == -2)
                    {
                        this.Rebalance(balance);
                        break;
                    }
                }
                return true;
            }
            finally
            {
                // Runs on every exit, including the duplicate-key return.
                Array.Clear(this.path, 0, this.path.Length);
                this.rwLock.ExitWriteLock();
            }
        }

        public bool Contains(long key)
        {
            this.rwLock.EnterReadLock();
            try
            {
                // Equal keys are caught before stepping down, so the left branch is taken only for
                // smaller keys.
                for (Node node = this.root; node != null; node = ((key > node.Key) ? node.Right : node.Left))
                {
                    if (key == node.Key)
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                this.rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Starts depth at -1 so the first push lands at index 0. When the key is found,
        /// path[depth] is its node and the entries below are its ancestors, which is the layout
        /// RemoveNode needs.
        /// </summary>
        public bool Remove(long key)
        {
            this.rwLock.EnterWriteLock();
            try
            {
                depth = -1;
                Node node = this.root;
                while (node != null)
                {
                    this.path[++this.depth] = node;
                    if (key == node.Key)
                    {
                        this.RemoveNode(node);
                        this.count--;
                        return true;
                    }
                    node = ((key < node.Key) ? node.Left : node.Right);
                }
                return false;
            }
            finally
            {
                Array.Clear(this.path, 0, this.path.Length);
                this.rwLock.ExitWriteLock();
            }
        }

        public int Count()
        {
            this.rwLock.EnterReadLock();
            try
            {
                return this.count;
            }
            finally
            {
                this.rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// With two children, the node takes its in-order predecessor's key (the rightmost node of
        /// its left subtree), and the predecessor is unlinked by putting its left child in its
        /// place. With zero or one child, the node is spliced out of its parent, or out of root
        /// when depth is 0.
        /// </summary>
        private void RemoveNode(Node node)
        {
            Node replacement = null;
            if (node.Left != null && node.Right != null)
            {
                replacement = node.Left;
                this.path[++this.depth] = replacement;
                while (replacement.Right != null)
                {
                    replacement = replacement.Right;
                    this.path[++this.depth] = replacement;
                }
                node.Key = replacement.Key;
                // When the predecessor is the node's direct left child, its parent is the node
                // itself, so the relinking happens through Left instead of Right.
                if (this.path[this.depth - 1] == node)
                {
                    this.path[this.depth - 1].Left = replacement.Left;
                }
                else
                {
                    this.path[this.depth - 1].Right = replacement.Left;
                }
            }
            else
            {
                replacement = node.Left;
                if (replacement == null)
                {
                    replacement = node.Right;
                }
                if (this.depth > 0)
                {
                    if (this.path[this.depth - 1].Left == node)
                    {
                        this.path[this.depth - 1].Left = replacement;
                    }
                    else
                    {
                        this.path[this.depth - 1].Right = replacement;
                    }
                }
                else
                {
                    this.root = replacement;
                }
            }
            // This is read after any key copy, so for a two-child node it equals the predecessor's
            // key. Example: removing 10 with predecessor 7 leaves key 7 in that node, and 7 <= 7
            // gives -1 there, because the removed leaf was in its left subtree.
            long removedKey = node.Key;
            while (this.depth > 0)
            {
                int delta = ((removedKey <= this.path[this.depth - 1].Key) ? (-1) : 1);
                this.path[--depth].Balance += delta;
                int balance = this.path[this.depth].Balance;
                // A result of ±1 means the subtree height did not change, so retracing ends. A
                // result of 0 means the height shrank, so retracing continues upward. A result of
                // ±2 rotates, and the loop stops only when Rebalance reports the height unchanged.
                if (balance == 1 || balance == -1)
                {
                    break;
                }
                if (balance != 0 && !this.Rebalance(balance))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Rotates the subtree at path[depth] and relinks its new top into the parent, or into root
        /// at depth 0. The parent side is chosen from the old top's key, since every key in the
        /// subtree lies on that one side. It returns false when the taller child was balanced (only
        /// possible after a removal), because the rotated subtree then keeps its height.
        /// </summary>
        private bool Rebalance(int balance)
        {
            bool result = true;
            Node node = this.path[depth];
            Node newTop = null;
            if (balance == 2)
            {
                int childBalance = node.Left.Balance;
                if (childBalance == -1)
                {
                    newTop = this.RotateLeftRight(node);
                }
                else if (childBalance == 1)
                {
                    newTop = this.RotateRight(node);
                }
                else
                {
                    newTop = this.RotateRight(node);
                    result = false;
                }
            }
            if (balance == -2)
            {
                int childBalance = node.Right.Balance;
                if (childBalance == 1)
                {
                    newTop = this.RotateRightLeft(node);
                }
                else if (childBalance == -1)
                {
                    newTop = this.RotateLeft(node);
                }
                else
                {
                    newTop = this.RotateLeft(node);
                    result = false;
                }
            }
            if (this.depth > 0)
            {
                if (node.Key < this.path[depth - 1].Key)
                {
                    this.path[depth - 1].Left = newTop;
                }
                else
                {
                    this.path[depth - 1].Right = newTop;
                }
            }
            else
            {
                root = newTop;
            }
            return result;
        }

        /// <summary>
        /// Makes the left child the top. A left-heavy child leaves both nodes balanced; a balanced
        /// child leaves node at +1 and left at -1.
        /// </summary>
        private Node RotateRight(Node node)
        {
            Node left = node.Left;
            node.Left = left.Right;
            left.Right = node;
            if (left.Balance == 1)
            {
                node.Balance = 0;
                left.Balance = 0;
            }
            else
            {
                node.Balance = 1;
                left.Balance = -1;
            }
            return left;
        }

        /// <summary>
        /// Lifts left.Right as the pivot above both nodes. Each former pivot subtree moves to a
        /// different side, so the old pivot balance decides which node ends up one short: +1 leaves
        /// node at -1, and -1 leaves left at +1.
        /// </summary>
        private Node RotateLeftRight(Node node)
        {
            Node left = node.Left;
            Node pivot = left.Right;
            node.Left = pivot.Right;
            left.Right = pivot.Left;
            pivot.Left = left;
            pivot.Right = node;
            switch (pivot.Balance)
            {
                case 0:
                    node.Balance = 0;
                    left.Balance = 0;
                    break;
                case 1:
                    node.Balance = -1;
                    left.Balance = 0;
                    break;
                case -1:
                    node.Balance = 0;
                    left.Balance = 1;
                    break;
            }
            pivot.Balance = 0;
            return pivot;
        }

        /// <summary>
        /// Mirror of RotateRight: the right child becomes the top, with balances set by its old
        /// balance.
        /// </summary>
        private Node RotateLeft(Node node)
        {
            Node right = node.Right;
            node.Right = right.Left;
            right.Left = node;
            if (right.Balance == -1)
            {
                node.Balance = 0;
                right.Balance = 0;
            }
            else
            {
                node.Balance = -1;
                right.Balance = 1;
            }
            return right;
        }

        /// <summary>
        /// Mirror of RotateLeftRight: lifts right.Left as the pivot, and its old balance decides
        /// which side ends up one short.
        /// </summary>
        private Node RotateRightLeft(Node node)
        {
            Node right = node.Right;
            Node pivot = right.Left;
            node.Right = pivot.Left;
            right.Left = pivot.Right;
            pivot.Right = right;
            pivot.Left = node;
            switch (pivot.Balance)
            {
                case 0:
                    node.Balance = 0;
                    right.Balance = 0;
                    break;
                case 1:
                    node.Balance = 0;
                    right.Balance = -1;
                    break;
                case -1:
                    node.Balance = 1;
                    right.Balance = 0;
                    break;
            }
            pivot.Balance = 0;
            return pivot;
        }
    }

    /// <summary>
    /// Symbols are resolved from "__Internal", which under Mono means the running process itself,
    /// so the dl functions and __errno_location bind to the system C library already loaded.
    /// </summary>
    internal sealed class NativeLibrary
    {
        /// <summary>
        /// dlopen mode values as used on glibc; Open passes only the lazy-binding mode.
        /// </summary>
        private const int RtldLazy = 1;

        private const int RtldNow = 2;

        /// <summary>
        /// Maps every library name tried to a LibraryHandle, so several names can wrap one native
        /// handle. Open and Close also lock on this dictionary so that a lookup followed by an
        /// insert or removal happens as one step.
        /// </summary>
        private static readonly ConcurrentDictionary<string, LibraryHandle> Libraries = new ConcurrentDictionary<string, LibraryHandle>();

        [SuppressUnmanagedCodeSecurity]
        [DllImport("__Internal", EntryPoint = "dlopen", SetLastError = true)]
        public static extern nint dlopen([MarshalAs(UnmanagedType.LPStr)] string fileName, int flags);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("__Internal", EntryPoint = "dlsym", SetLastError = true)]
        public static extern nint dlsym(nint handle, [MarshalAs(UnmanagedType.LPStr)] string symbol);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("__Internal", EntryPoint = "dlclose", SetLastError = true)]
        public static extern void dlclose(nint handle);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("__Internal", EntryPoint = "dlerror", SetLastError = true)]
        public static extern nint dlerror();

        /// <summary>
        /// Returns the calling thread's errno address on glibc. GetLastError dereferences it to
        /// read errno directly.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [DllImport("__Internal", EntryPoint = "__errno_location", SetLastError = true)]
        private unsafe static extern Errno* GetErrnoLocation();

        public unsafe static Errno GetLastError()
        {
            return *GetErrnoLocation();
        }

        /// <summary>
        /// Takes alternatives separated by '|'. Example: for "libx.so.1|libx.so", it first returns
        /// any cached handle for either name, otherwise dlopens each name in order until one
        /// succeeds. It then caches that handle under both names, including ones that failed to
        /// open. It returns 0 for empty input or when every name fails.
        /// </summary>
        public static nint Open(string libraryNames)
        {
            if (string.IsNullOrEmpty(libraryNames))
            {
                return (nint)0;
            }
            lock (Libraries)
            {
                string[] names = libraryNames.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string name in names)
                {
                    string trimmed = name.Trim();
                    if (!string.IsNullOrEmpty(trimmed) && Libraries.ContainsKey(trimmed))
                    {
                        return Libraries[trimmed].GetHandle();
                    }
                }
                nint handle = (nint)0;
                foreach (string name in names)
                {
                    string trimmed = name.Trim();
                    if (!string.IsNullOrEmpty(trimmed))
                    {
                        handle = dlopen(trimmed, RtldLazy);
                        if (handle != 0)
                        {
                            break;
                        }
                    }
                }
                if (handle == 0)
                {
                    return (nint)0;
                }
                foreach (string name in names)
                {
                    string trimmed = name.Trim();
                    if (!string.IsNullOrEmpty(trimmed))
                    {
                        Libraries[trimmed] = new LibraryHandle(handle);
                    }
                }
                return handle;
            }
        }

        /// <summary>
        /// Returns null when no listed library could be opened.
        /// </summary>
        public static TDelegate LoadFunction<TDelegate>(string libraryNames, string functionName) where TDelegate : class
        {
            nint handle = Open(libraryNames);
            if (handle == 0)
            {
                return null;
            }
            return LoadFunction<TDelegate>(handle, functionName);
        }

        /// <summary>
        /// Returns null for a zero handle, an empty name or a missing symbol, and throws
        /// ArgumentException when TDelegate is not a delegate type. The delegate is built from the
        /// raw function pointer, and a clone of it is returned.
        /// </summary>
        public static TDelegate LoadFunction<TDelegate>(nint handle, string functionName) where TDelegate : class
        {
            if (handle == 0 || string.IsNullOrEmpty(functionName))
            {
                return null;
            }
            if (!typeof(TDelegate).IsSubclassOf(typeof(Delegate)))
            {
                throw new ArgumentException();
            }
            nint function = dlsym(handle, functionName);
            if (function == 0)
            {
                return null;
            }
            return (TDelegate)Marshal.GetDelegateForFunctionPointer(function, typeof(TDelegate)).Clone();
        }

        /// <summary>
        /// Removes only the first cache entry holding this handle. Other names mapped to the same
        /// handle stay cached.
        /// </summary>
        private static void Close(IntPtr handle)
        {
            lock (Libraries)
            {
                if (Libraries.Count < 1)
                {
                    return;
                }
                ICollection<string> keys = Libraries.Keys;
                LibraryHandle removed = null;
                foreach (string key in keys)
                {
                    if (Libraries[key].GetHandle() == handle)
                    {
                        Libraries.TryRemove(key, out removed);
                        break;
                    }
                }
                if (removed != null)
                {
                    dlclose(removed.GetHandle());
                    removed.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns dlerror's text when one is pending, otherwise a fixed fallback string.
        /// </summary>
        private static string GetErrorMessage()
        {
            nint message = dlerror();
            if (message != 0)
            {
                return Marshal.PtrToStringAnsi(message);
            }
            return StringDecoder.GetString3();
        }

        /// <summary>
        /// Owns a dlopen handle, with zero counting as invalid. The closed flag lets each wrapper
        /// call dlclose at most once, whether it is released through Dispose or through
        /// ReleaseHandle.
        /// </summary>
        private sealed class LibraryHandle : SafeHandle
        {
            private bool closed;

            public LibraryHandle(nint handle)
                : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                get
                {
                    return handle == IntPtr.Zero;
                }
            }

            public nint GetHandle()
            {
                return handle;
            }

            protected override bool ReleaseHandle()
            {
                if (!closed && handle != IntPtr.Zero)
                {
                    dlclose(handle);
                    closed = true;
                }
                return true;
            }

            protected override void Dispose(bool disposing)
            {
                if (!closed && handle != IntPtr.Zero)
                {
                    dlclose(handle);
                    closed = true;
                }
                // Marking the handle invalid before base.Dispose stops the SafeHandle machinery
                // from calling ReleaseHandle again.
                SetHandleAsInvalid();
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Header shorts at bytes 0, 2 and 4 hold totalLength, offset and tailLength. Data bytes start
    /// at 2048. Within data, [offset, offset+tailLength) is the tail of named values, and the bytes
    /// after it up to totalLength are the remainder. Lengths are shorts, so they stay within 32767.
    /// </summary>
    internal static class RecordBuffer
    {
        public const int DataOffset = 2048;

        private const int MetadataOffset = 512;

        private const int BlobOffset = 640;

        public unsafe static byte[] ReadBlob(byte* record)
        {
            // The length prefix is a signed short, so zero or a negative value yields null.
            int length = *(short*)(record + BlobOffset);
            if (length < 1)
            {
                return null;
            }
            byte[] blob = new byte[length];
            Marshal.Copy((IntPtr)(record + BlobOffset + 2), blob, 0, length);
            return blob;
        }

        public unsafe static void WriteBlob(byte* record, byte[] blob)
        {
            // The blob region runs from 642 to the data area at 2048, which is 1406 bytes; a
            // longer blob extends into the data area.
            int length = blob.Length;
            *(short*)(record + BlobOffset) = (short)length;
            Marshal.Copy(blob, 0, (IntPtr)(record + BlobOffset + 2), length);
        }

        public unsafe static void WriteHeader(byte* record, short totalLength, short offset, short tailLength)
        {
            *(short*)record = totalLength;
            *(short*)(record + 2) = offset;
            ((short*)record)[2] = tailLength;
        }

        public unsafe static int ReadTotalLength(byte* record)
        {
            return *(short*)record;
        }

        public unsafe static int ReadOffset(byte* record)
        {
            return *(short*)(record + 2);
        }

        public unsafe static int ReadTailLength(byte* record)
        {
            return ((short*)record)[2];
        }

        /// <summary>
        /// Fields are packed at byte offsets 512 token, 516 descriptor, 520 session, 528 local
        /// address, 532 remote address, 536 local port, 540 remote port, 544 requests left and 548
        /// keep-alive, which is stored as 1 or 0. The addresses are stored as their raw 32-bit
        /// patterns.
        /// </summary>
        public unsafe static void WriteMetadata(byte* record, int token, int descriptor, long session, uint localAddress, uint remoteAddress, int localPort, int remotePort, int requestsLeft, bool keepAlive)
        {
            *(int*)(record + MetadataOffset) = token;
            record += MetadataOffset + 4;
            *(int*)record = descriptor;
            record += 4;
            *(long*)record = session;
            record += 8;
            *(int*)record = (int)localAddress;
            record += 4;
            *(int*)record = (int)remoteAddress;
            record += 4;
            *(int*)record = localPort;
            record += 4;
            *(int*)record = remotePort;
            record += 4;
            *(int*)record = requestsLeft;
            *(int*)(record + 4) = (keepAlive ? 1 : 0);
        }

        public unsafe static int ReadDescriptor(byte* record)
        {
            return *(int*)(record + MetadataOffset + 4);
        }

        public unsafe static int ReadToken(byte* record)
        {
            return *(int*)(record + MetadataOffset);
        }

        public unsafe static void ReadMetadata(byte* record, ref int token, ref int descriptor, ref long session, ref uint localAddress, ref uint remoteAddress, ref int localPort, ref int remotePort, ref int requestsLeft, ref bool keepAlive)
        {
            record += MetadataOffset;
            token = *(int*)record;
            record += 4;
            descriptor = *(int*)record;
            record += 4;
            session = *(long*)record;
            record += 8;
            localAddress = *(uint*)record;
            record += 4;
            remoteAddress = *(uint*)record;
            record += 4;
            localPort = *(int*)record;
            record += 4;
            remotePort = *(int*)record;
            record += 4;
            requestsLeft = *(int*)record;
            record += 4;
            // Only the exact value 1 reads back as true.
            keepAlive = *(int*)record == 1;
        }

        /// <summary>
        /// Copies only the tail section. It yields null when offset is 0 or the tail is shorter
        /// than 5 bytes, so a tail starting at the very beginning of the data area is never
        /// returned here.
        /// </summary>
        public unsafe static byte[] ReadBody(byte* record)
        {
            int tailLength = ReadTailLength(record);
            int offset = ReadOffset(record);
            if (offset == 0 || tailLength < 5)
            {
                return null;
            }
            byte[] body = new byte[tailLength];
            Marshal.Copy((IntPtr)(record + DataOffset + offset), body, 0, body.Length);
            return body;
        }

        /// <summary>
        /// Drops the tail and everything before it, then slides the remainder to the start of the
        /// data area. Example: total 100, offset 10, tail 40 gives consumed 50; the 50 bytes from
        /// data+50 move to data+0, the header becomes (50, 0, 0), and 50 is returned. Copying
        /// through a managed array avoids overlap between source and destination.
        /// </summary>
        public unsafe static int TrimConsumed(byte* record)
        {
            int totalLength = ReadTotalLength(record);
            if (totalLength < 1)
            {
                return 0;
            }
            int offset = ReadOffset(record);
            int tailLength = ReadTailLength(record);
            // When nothing follows the tail, all four header shorts are zeroed, including the one
            // at byte 6, and 0 is returned.
            if (totalLength <= offset + tailLength)
            {
                short* header = (short*)record;
                header[0] = 0;
                header[1] = 0;
                header[2] = 0;
                header[3] = 0;
                return 0;
            }
            int consumed = offset + tailLength;
            int remaining = totalLength - consumed;
            byte[] rest = new byte[remaining];
            Marshal.Copy((IntPtr)(record + DataOffset + consumed), rest, 0, remaining);
            Marshal.Copy(rest, 0, (IntPtr)(record + DataOffset), remaining);
            WriteHeader(record, (short)remaining, 0, 0);
            return remaining;
        }

        /// <summary>
        /// Searches the tail for the ASCII-encoded name and decodes the found value with
        /// Encoding.Default. It falls back to a fixed string when the tail is shorter than 5 bytes
        /// or the name is absent.
        /// </summary>
        public unsafe static string ReadNamedValue(byte* record, string name)
        {
            int tailLength = ReadTailLength(record);
            if (tailLength < 5)
            {
                return StringDecoder.GetString3();
            }
            int offset = ReadOffset(record);
            byte[] nameBytes = Encoding.ASCII.GetBytes(name);
            byte[] value = PlatformNative.FindHeaderValueBytes(record + DataOffset + offset, nameBytes, tailLength);
            if (value == null)
            {
                return StringDecoder.GetString3();
            }
            return Encoding.Default.GetString(value);
        }

        /// <summary>
        /// Removes any existing entry first, so the name appears once. The formatted line is then
        /// inserted at the front of the tail, shifting everything from offset to the end right by
        /// the line length. Example: offset 10, tail 40, total 100 and a 20-byte line move 90 bytes
        /// from data+10 to data+30 and write the header (120, 10, 60).
        /// </summary>
        public unsafe static void WriteNamedValue(byte* record, string name, string value)
        {
            RemoveNamedValue(record, name);
            string line = string.Format(StringDecoder.GetString344(), name, value);
            byte[] lineBytes = Encoding.ASCII.GetBytes(line);
            int totalLength = ReadTotalLength(record);
            int tailLength = ReadTailLength(record);
            int offset = ReadOffset(record);
            byte[] rest = new byte[totalLength - offset];
            Marshal.Copy((IntPtr)(record + DataOffset + offset), rest, 0, rest.Length);
            Marshal.Copy(lineBytes, 0, (IntPtr)(record + DataOffset + offset), lineBytes.Length);
            Marshal.Copy(rest, 0, (IntPtr)(record + DataOffset + offset + lineBytes.Length), rest.Length);
            WriteHeader(record, (short)(totalLength + lineBytes.Length), (short)offset, (short)(tailLength + lineBytes.Length));
        }

        /// <summary>
        /// Does nothing when the name is absent. Otherwise it parses the tail into a collection,
        /// drops the name, writes the serialized text back at offset, and moves the saved remainder
        /// right after the new tail. The header is rewritten with the new tail and total lengths.
        /// </summary>
        public unsafe static void RemoveNamedValue(byte* record, string name)
        {
            byte[] nameBytes = Encoding.ASCII.GetBytes(name);
            int offset = ReadOffset(record);
            int tailLength = ReadTailLength(record);
            if (PlatformNative.FindHeaderValueBytes(record + DataOffset + offset, nameBytes, tailLength) == null)
            {
                return;
            }
            int totalLength = ReadTotalLength(record);
            int remainderLength = totalLength - offset - tailLength;
            int remainderStart = offset + tailLength;
            byte[] remainder = null;
            byte[] body = ReadBody(record);
            // The remainder is copied out before the tail is rewritten, because the new tail can
            // have a different length and would overwrite or misplace those bytes.
            if (remainderLength > 0)
            {
                remainder = new byte[remainderLength];
                Marshal.Copy((IntPtr)(record + DataOffset + remainderStart), remainder, 0, remainder.Length);
            }
            NameValueCollection headers = PlatformNative.ParseHeaderBytes(body);
            headers.Remove(name);
            string text = PlatformNative.SerializeHeadersToString(headers, StringDecoder.GetString3());
            body = Encoding.ASCII.GetBytes(text);
            tailLength = body.Length;
            Marshal.Copy(body, 0, (IntPtr)(record + DataOffset + offset), body.Length);
            if (remainderLength > 0)
            {
                remainderStart = offset + tailLength;
                Marshal.Copy(remainder, 0, (IntPtr)(record + DataOffset + remainderStart), remainder.Length);
            }
            totalLength = offset + tailLength + remainderLength;
            WriteHeader(record, (short)totalLength, (short)offset, (short)tailLength);
        }

        public unsafe static NameValueCollection ReadParams(byte* record)
        {
            return ReadParams(record, Encoding.ASCII);
        }

        /// <summary>
        /// Returns null for a null record or a tail shorter than 8 bytes. Otherwise it parses the
        /// tail in place with the given encoding.
        /// </summary>
        public unsafe static NameValueCollection ReadParams(byte* record, Encoding encoding)
        {
            if (record == null)
            {
                return null;
            }
            int tailLength = ReadTailLength(record);
            int offset = ReadOffset(record);
            if (tailLength < 8)
            {
                return null;
            }
            return PlatformNative.ParseHeadersFromPointer(record + DataOffset + offset, tailLength, encoding);
        }

        /// <summary>
        /// Returns everything from offset to totalLength, meaning the tail plus the remainder. It
        /// yields null when offset is 0 or fewer than 3 bytes remain.
        /// </summary>
        public unsafe static byte[] ReadTrailer(byte* record)
        {
            int totalLength = ReadTotalLength(record);
            int offset = ReadOffset(record);
            int length = totalLength - offset;
            if (offset == 0 || length < 3)
            {
                return null;
            }
            byte[] trailer = new byte[length];
            Marshal.Copy((IntPtr)(record + DataOffset + offset), trailer, 0, trailer.Length);
            return trailer;
        }

        /// <summary>
        /// Copies the whole data area up to totalLength, or returns null when it is empty.
        /// </summary>
        public unsafe static byte[] ReadAll(byte* record)
        {
            int totalLength = ReadTotalLength(record);
            if (totalLength < 1)
            {
                return null;
            }
            byte[] data = new byte[totalLength];
            Marshal.Copy((IntPtr)(record + DataOffset), data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Returns only the bytes after the tail. Example: total 100, offset 10, tail 40 copies 50
        /// bytes starting at data+50.
        /// </summary>
        public unsafe static byte[] ReadRemainder(byte* record)
        {
            if (record == null)
            {
                return null;
            }
            int totalLength = ReadTotalLength(record);
            int tailLength = ReadTailLength(record);
            int offset = ReadOffset(record);
            int length = totalLength - offset - tailLength;
            if (length < 1)
            {
                return null;
            }
            int start = offset + tailLength;
            byte[] remainder = new byte[length];
            Marshal.Copy((IntPtr)(record + DataOffset + start), remainder, 0, remainder.Length);
            return remainder;
        }

        /// <summary>
        /// Zeroes the first 64 bytes, which covers the header shorts; the metadata at 512 and the
        /// blob at 640 are left as they are.
        /// </summary>
        public unsafe static void ClearHeader(byte* record)
        {
            ulong* words = (ulong*)record;
            for (int i = 0; i < 8; i++)
            {
                words[i] = 0uL;
            }
        }
    }
}
