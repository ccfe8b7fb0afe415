/*
 * Turns an HTTP Range header into at most two inclusive byte ranges within a known length, and
 * throws on anything it cannot use. Parse borrows an instance from a static pool, runs Load on it,
 * copies the results into the ref outputs and returns the instance. Only taking and returning
 * instances happens under the pool lock; Load works on an instance owned by the current call.
 */
using System;
using System.Collections.Generic;
using App.Resources;

namespace FileServer
{
    internal sealed class RangeParser
    {
        /// <summary>
        /// ReturnToPool enqueues only while the queue holds 99 or fewer instances, capping the pool
        /// at 100.
        /// </summary>
        private static readonly Queue<RangeParser> pool = new Queue<RangeParser>(100);
        private long totalLength;
        private long firstStart;
        private long firstEnd;
        private long secondEnd;
        private long secondStart;
        
        /// <summary>
        /// Outputs are the first range's start and end plus the second range's bounds, which are 0
        /// when only one range is given. If Load throws, the exception reaches the caller and the
        /// instance is not returned to the pool; a later call creates a new one.
        /// </summary>
        public static void Parse(long length, string range, ref long start, ref long end, ref long nextStart, ref long nextEnd)
        {
            RangeParser parser;
            Queue<RangeParser> queue = pool;

            lock (queue)
            {
                if (pool.Count < 1)
                {
                    parser = new RangeParser();
                }
                else
                {
                    parser = pool.Dequeue();
                }
            }

            parser.Load(length, range);
            start = parser.firstStart;
            end = parser.firstEnd;
            nextStart = parser.secondStart;
            nextEnd = parser.secondEnd;
            queue = pool;

            lock (queue)
            {
                parser.ReturnToPool();
            }
        }
        
        /// <summary>
        /// Resets every field first, so a pooled instance carries nothing over from an earlier
        /// request. The text after the first '=' is the range list; when it contains the separator,
        /// only the first two entries are parsed and any further ones are ignored.
        /// </summary>
        private void Load(long length, string range)
        {
            firstEnd = 0L;
            firstStart = 0L;
            secondEnd = 0L;
            secondStart = 0L;
            totalLength = length;

            if (totalLength == 0L)
            {
                throw new Exception();
            }

            if (string.IsNullOrEmpty(range))
            {
                throw new Exception();
            }

            if (range.IndexOf(StringDecoder.RangeUnit(), StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new Exception();
            }

            string spec = range.Split(new char[]{'='})[1].Trim();
            long start = 0L;
            long end = 0L;

            if (spec.IndexOf(StringDecoder.RangeSeparator()) < 0)
            {
                if (TryParseSpec(spec, totalLength, ref start, ref end))
                {
                    firstStart = start;
                    firstEnd = end;
                    return;
                }

                throw new Exception();
            }
            else
            {
                string[] parts = spec.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);

                if (TryParseSpec(parts[0].Trim(), totalLength, ref start, ref end))
                {
                    firstStart = start;
                    firstEnd = end;
                }
                else
                {
                    throw new Exception();
                }

                if (TryParseSpec(parts[1].Trim(), totalLength, ref start, ref end))
                {
                    secondStart = start;
                    secondEnd = end;
                    return;
                }

                throw new Exception();
            }
        }
        
        /// <summary>
        /// Parses one range entry into inclusive bounds; returns false instead of throwing. Because
        /// of RemoveEmptyEntries, "200-" and "-200" both split into one part, and the dash position
        /// tells them apart.
        /// </summary>
        private static bool TryParseSpec(string spec, long length, ref long start, ref long end)
        {
            if (string.IsNullOrEmpty(spec))
            {
                return false;
            }

            if (length <= 0L)
            {
                return false;
            }

            string[] parts = spec.Split(new char[]{'-'}, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 1)
            {
                if (long.TryParse(parts[0].Trim(), out long value))
                {
                    int dash = spec.IndexOf('-');

                    // Only a leading dash marks a suffix range. With length 1000, "-200" gives
                    // 800..999, "-5000" is clamped to 0..999, and "200-" gives 200..999.
                    if (dash >= 0 && dash <= 0)
                    {
                        start = length - value;
                        end = length - 1L;

                        if (start < 0L)
                        {
                            start = 0L;
                        }
                    }
                    else
                    {
                        start = value;
                        end = length - 1L;
                    }

                    // Covers starts past the end; for example, "1500-" or "-0" with length 1000 is
                    // rejected.
                    if (start > end)
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }
            else
            {
                string text = parts[0].Trim();
                long first;

                // An unparsable start becomes -1 and is rejected, while an unparsable end falls
                // back to the last byte.
                if (string.IsNullOrEmpty(text))
                {
                    first = -1L;
                }
                else if (long.TryParse(text, out long parsedFirst) == false)
                {
                    first = -1L;
                }
                else
                {
                    first = parsedFirst;
                }

                text = parts[1].Trim();
                long last;

                if (string.IsNullOrEmpty(text))
                {
                    last = length - 1L;
                }
                else if (long.TryParse(text, out long parsedLast) == false)
                {
                    last = length - 1L;
                }
                else
                {
                    last = parsedLast;
                }

                if (first < 0L || last < 0L)
                {
                    return false;
                }

                // An end past the file is clamped: "200-5000" with length 1000 gives 200..999. A
                // reversed pair such as "300-100" is rejected.
                if (last > length - 1L)
                {
                    last = length - 1L;
                }

                if (last < first)
                {
                    return false;
                }

                start = first;
                end = last;
                return true;
            }
        }
        
        /// <summary>
        /// Called by Parse while it already holds the pool lock; the second lock on the same object
        /// is re-entrant.
        /// </summary>
        private void ReturnToPool()
        {
            lock (pool)
            {
                if (pool.Count <= 99)
                {
                    pool.Enqueue(this);
                }
            }
        }
    }
}
