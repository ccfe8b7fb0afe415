/*
 * A 60-slot timing wheel. Schedule puts a value into the slot that lies a given number of steps
 * ahead of the current one and returns that slot number, which Cancel later uses to find the
 * value. Each Tick hands back the current slot's list, or null when it is empty, and advances one
 * step. All slot access goes through syncRoot.
 */
namespace App.Native {
    using System;
    using System.Collections.Generic;
    internal class TimeWheel {
        private int current;
        private const int SlotCount = 60;
        private readonly object syncRoot = new object();
        private readonly IList<int>[] slots = new List<int>[SlotCount];

        public TimeWheel() {
            for (int i = 0; i < this.slots.Length; i++) {
                this.slots[i] = new List<int>();
            }
        }

        public int Schedule(int value, int time) {
            lock (this.syncRoot) {
                // Times wrap modulo 60: with current at 58, a time of 5 lands in slot 3; a time of
                // 60 lands in the current slot, which the next Tick returns.
                var n = (this.current + time) % SlotCount;
                this.slots[n].Add(value);
                return n;
            }
        }

        public IList<int> Tick() {
            lock (this.syncRoot) {
                if (this.slots[this.current].Count < 1) {
                    this.current = (this.current + 1) % SlotCount;
                    return null;
                }

                var result = this.slots[this.current];
                // A fresh list replaces the returned one, so the caller can keep the returned list
                // without later Schedule calls changing it.
                this.slots[this.current] = new List<int>();
                this.current = (this.current + 1) % SlotCount;
                return result;
            }
        }

        /// <summary>
        /// key is the slot number returned by Schedule. Only the first matching value is removed,
        /// and an out-of-range slot or an absent value does nothing.
        /// </summary>
        public void Cancel(int key, int value) {
            if (key < 0 || key >= SlotCount) {
                return;
            }
            lock (this.syncRoot) {
                if (!this.slots[key].Contains(value)) {
                    return;
                }

                this.slots[key].Remove(value);
            }
        }
    }
}
