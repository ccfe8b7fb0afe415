/*
 * Tracks in-flight requests in a 30000-entry slot table indexed by socket descriptor modulo the
 * table size. Each token packs a rolling sequence in the high 16 bits and the slot index in the
 * low 16. Hosted code calls back through the jxHost.IAspxHelper members with that token.
 * AddCacheData appends response bytes, WriteSiteLog logs, and Close removes the slot, feeds
 * buffered data to ResponseCache and either hands the connection back to ConnectionManager or
 * releases it. Only Register takes syncRoot; the other members touch slots without it.
 */
namespace FileServer {
    using App.Configuration;
    using App.Native;
    using App.Resources;
    using jxHost;
    using System;
    using System.Collections.Generic;

    [Serializable]
    internal sealed class RequestRegistry : jxHost.IAspxHelper {
        private readonly RequestSlot[] slots = new RequestSlot[MaxSlots];
        private int sequence = 1;
        private readonly object syncRoot = new object();
        private const int MaxSlots = 0x7530;

        public int Register(IoChannel transport, NativeBuffer buffer, string key, string physicalRoot, int index) {
            int num;
            lock (this.syncRoot) {
                num = this.RegisterLocked(transport, buffer, key, physicalRoot, index);
            }
            return num;
        }

        private int RegisterLocked(IoChannel transport, NativeBuffer buffer, string key, string physicalRoot, int index) {
            // Example: descriptor 30005 maps to slot 5. An occupied slot rejects the registration
            // with -1 and a log line instead of overwriting it.
            int slotIndex = transport.Descriptor() % MaxSlots;
            if (this.slots[slotIndex] != null) {
                ServerHost.Log(string.Format(StringDecoder.CachedText460(), transport.Descriptor()));
                return -1;
            }
            // The sequence is incremented before use and wraps to 1 once it reaches 0x7f00, so
            // every token is positive and nonzero. Example: sequence 2 in slot 5 gives (2 << 16) |
            // 5 = 131077.
            this.sequence++;
            if (this.sequence >= 0x7f00) {
                this.sequence = 1;
            }
            int token = (this.sequence << 0x10) | (slotIndex & 0xffff);
            this.slots[slotIndex] = new RequestSlot(index, key) {
                Token = token,
                Buffer = buffer,
                Transport = transport
            };
            return token;
        }

        /// <summary>
        /// Releases every slot whose Key matches without flushing its cached data. The catch
        /// swallows any exception, which ends the scan early.
        /// </summary>
        internal void CloseSessions(string key) {
            try {
                for (int i = 0; i < this.slots.Length; i++) {
                    RequestSlot slot = this.slots[i];
                    if ((slot != null) && (key == slot.Key)) {
                        slot.Transport.Release();
                        slot.Buffer.Free();
                        this.slots[i].Token = 0;
                        this.slots[i].Transport = null;
                        this.slots[i].Buffer = null;
                        this.slots[i] = null;
                    }
                }
            } catch {
            }
        }

        public void AddCacheData(int handle, int cache, byte[] data) {
            // Empty data or a cache value below 1 is ignored. The token must match exactly, so a
            // handle from a request whose slot was since reused is dropped.
            if (((data != null) && (data.Length >= 1)) && (cache >= 1)) {
                int index = handle & 0xffff;
                if ((this.slots[index] != null) && (this.slots[index].Token == handle)) {
                    if (this.slots[index].Cache == null) {
                        this.slots[index].Cache = new ResponseBuffer();
                    }
                    // Each call overwrites Ttl and appends to Data. Example: chunks of 40 then 60
                    // bytes give a 100-byte array with the second chunk at offset 40.
                    this.slots[index].Cache.Ttl = cache;
                    byte[] destinationArray = this.slots[index].Cache.Data;
                    int num2 = (destinationArray == null) ? 0 : destinationArray.Length;
                    if (num2 == 0) {
                        destinationArray = new byte[data.Length];
                    } else {
                        Array.Resize<byte>(ref destinationArray, num2 + data.Length);
                    }
                    System.Buffer.BlockCopy(data, 0, destinationArray, num2, data.Length);
                    this.slots[index].Cache.Data = destinationArray;
                }
            }
        }

        public void Close(int handle, bool keepAlive) {
            try {
                RequestSlot slot = this.Find(handle);
                if (slot == null) {
                    ServerHost.Log(string.Format(StringDecoder.CachedText461(), handle));
                    return;
                }
                // The slot is cleared before Finish, so the descriptor's slot is already free when
                // the connection is handed back for keep-alive.
                this.Remove(handle);
                Finish(slot, keepAlive);
            } catch (Exception) {
            }
        }

        public void WriteSiteLog(int handle, string message) {
            RequestSlot slot = this.Find(handle);
            if (slot == null) {
                return;
            }
            string key = slot.Key;
            ServerHost.Log(string.Format(StringDecoder.CachedText462(), key, Environment.NewLine, message));
        }

        private static void FlushToCache(int key, ResponseBuffer response) {
            if (response.Ttl != 0) {
                // Caching needs a nonzero Ttl, at least 100 bytes, a header end greater than 0 and
                // more than 32 body bytes; anything else is silently skipped.
                if (response.Data.Length >= 100) {
                    byte[] source = response.Data;
                    int headerEnd = PlatformNative.FindHeaderEnd(source, false);
                    if ((headerEnd > 0) && ((source.Length - headerEnd) > 0x20)) {
                        string contentType = PlatformNative.ExtractHeader(source, StringDecoder.CachedText463(), 0, headerEnd);
                        bool gzipped = false;
                        string encoding = PlatformNative.ExtractHeader(source, StringDecoder.CachedText464(), 0, headerEnd);
                        // When the second extracted header, upper-cased, equals the fixed
                        // comparison string, the body is gzip-decompressed before caching; a
                        // decompression failure skips caching.
                        if (!string.IsNullOrEmpty(encoding) && (encoding.ToUpper() == StringDecoder.CachedText465())) {
                            gzipped = true;
                        }
                        byte[] buffer = new byte[source.Length - headerEnd];
                        System.Buffer.BlockCopy(source, headerEnd, buffer, 0, buffer.Length);
                        if (gzipped) {
                            try {
                                buffer = PlatformNative.GzipDecompress(buffer);
                            } catch {
                                buffer = null;
                            }
                        }
                        if (buffer != null) {
                            ResponseCache.Store(key, contentType, buffer, response.Ttl);
                        }
                    }
                }
            }
        }

        private static void Finish(RequestSlot slot, bool keepAlive) {
            if (((slot != null) && (slot.Transport != null)) && (slot.Buffer != null)) {
                if (slot.Cache != null) {
                    FlushToCache(slot.Index, slot.Cache);
                }
                // Keep-alive marks the buffer released and passes it to ConnectionManager with the
                // transport still open; otherwise both are released.
                if (keepAlive) {
                    slot.Buffer.released = true;
                    ConnectionManager.ServeConnection(slot.Buffer);
                } else {
                    slot.Transport.Release();
                    slot.Buffer.Free();
                }
            }
        }

        private RequestSlot Find(int handle) {
            if (handle <= 0) {
                return null;
            }
            int index = handle & 0xffff;
            // A token mismatch rejects a stale handle whose slot now holds a newer request with a
            // different sequence.
            if ((((index < 0) || (index >= MaxSlots)) || (this.slots[index] == null)) || (this.slots[index].Token != handle)) {
                return null;
            }
            return this.slots[index];
        }

        private void Remove(int handle) {
            int index = handle & 0xffff;
            if ((this.slots[index] != null) && (this.slots[index].Token == handle)) {
                this.slots[index] = null;
            }
        }

        private class ResponseBuffer {
            public byte[] Data;
            public int Ttl;
        }

        /// <summary>
        /// Index holds the PooledContext key passed to Register, and Finish uses it as the
        /// ResponseCache key.
        /// </summary>
        private class RequestSlot {
            public int Token;
            public readonly int Index;
            public NativeBuffer Buffer;
            public IoChannel Transport;
            public readonly string Key = StringDecoder.GetString3();
            public ResponseBuffer Cache;

            public RequestSlot(int index, string key) {
                this.Index = 0;
                this.Index = index;
                this.Key = key;
            }
        }
    }
}
