/*
 * Issues keys for a fixed number of slots, at most 65535. A key packs a sequence number from 1 to
 * 32767 into its upper 16 bits and the slot index into its lower 16, and the slot stores the whole
 * key. A stale key for a slot that has since been reused therefore no longer matches in Release,
 * IndexOf or Contains. nextFree caches one known empty slot: Acquire takes it and then scans
 * circularly for the next one.
 */
namespace App.Native {
    using System;
    internal sealed class RequestIdPool {
        private volatile int[] slots;
        private volatile int sequence;
        private volatile int used;
        private volatile int nextFree;
        public RequestIdPool(int l) {
            if (l < 0) {
                l = 0;
            }
            if (l > 65535) {
                l = 65535;
            }
            this.slots = new int[l];
            Array.Clear(this.slots, 0, this.slots.Length);
        }

        /// <summary>
        /// A zero-length pool fails the first check on every call, which also keeps the modulo
        /// below from dividing by zero. For example, sequence 3 with slot 5 gives key 3 &lt;&lt; 16
        /// | 5 = 196613.
        /// </summary>
        public bool Acquire(ref int index, ref int key) {
            if (this.used >= this.slots.Length) {
                return false;
            }

            if (this.nextFree == -1) {
                return false;
            }

            index = this.nextFree;
            this.nextFree = -1;
            // The scan starts one past the taken slot and wraps, reaching the taken slot last
            // while it still holds 0. That only happens when it is the sole free slot, and then
            // the used count stops the next Acquire.
            for (int i = 0; i < this.slots.Length; i++) {
                var n = (i + index + 1) % this.slots.Length;
                if (this.slots[n] != 0) {
                    continue;
                }

                this.nextFree = n;
                break;
            }

            // The sequence wraps from 32767 back to 1 and never reaches 0, so an issued key is
            // never 0, which is the free marker.
            this.sequence++;
            if (this.sequence > 32767) {
                this.sequence = 1;
            }

            index &= 65535;
            key = (this.sequence << 16);
            key |= index;
            this.slots[index] = key;
            this.used++;
            return true;
        }

        /// <summary>
        /// Only a key equal to the stored value frees its slot. The freed slot becomes nextFree
        /// when none is cached or when it has a lower index, so low slots are reused first.
        /// </summary>
        public bool Release(int key) {
            var idx = this.IndexOf(key);
            if (idx < 0 || idx >= this.slots.Length) {
                return false;
            }

            if (this.slots[idx] != key) {
                return false;
            }

            this.slots[idx] = 0;
            this.used--;
            if (this.nextFree == -1) {
                this.nextFree = idx;
            }
            else if (this.nextFree > idx) {
                this.nextFree = idx;
            }

            return true;
        }

        /// <summary>
        /// The sequence is kept, so keys issued after a Clear differ from earlier keys for the same
        /// slot until the sequence wraps.
        /// </summary>
        public void Clear() {
            Array.Clear(this.slots, 0, this.slots.Length);
            this.used = 0;
            this.nextFree = 0;
        }
        
        public int Count() {
            return this.used;
        }

        public int IndexOf(int key) {
            var idx = key & 65535;
            return this.slots[idx] == key ? idx : -1;
        }

        public bool Contains(int index) {
            var idx = index & 65535;
            return idx >= 0 && idx < this.slots.Length && this.slots[idx] == index;
        }

        /// <summary>
        /// Returns the raw stored key, which is 0 for a free slot.
        /// </summary>
        public int GetSlot(int index) {
            return this.slots[index];
        }
    }
}
