/*
 * Holds the server's fixed limits and timings, sizes the worker pool from the processor count, and
 * formats a number of seconds as days, hours, minutes and seconds.
 */
using System.Runtime.CompilerServices;
using App.Native;
using App.Resources;

namespace FileServer
{
    internal static class Settings
    {
        public const bool UseFastPath = true;

        public const bool VerboseOutput = true;

        public const int SampleIntervalSeconds = 30;

        public const int BufferSize = 98304;

        public const int MaxWorkers = 8;

        public const int MaxMemoryBytes = 268435456;

        public const int TimeoutMilliseconds = 3000;

        public const int SessionTimeoutSeconds = 1800;

        public static readonly int WorkerPoolSize;

        public const int RetryCount = 6;

        static Settings()
        {
            // Counts at most eight processors, four workers each, on top of 24: four processors
            // give 40, and sixteen give 56.
            WorkerPoolSize = 24 + (PlatformNative.GetProcessorCount() > 8 ? 8 : PlatformNative.GetProcessorCount()) * 4;
        }

        [SpecialName]
        public static string Uptime()
        {
            // Formats the difference between Clock.Seconds and Program.WorkerTimeout.
            return FormatDuration(Clock.Seconds - Program.WorkerTimeout);
        }

        public static string FormatDuration(long e)
        {
            var LRet = 0;
            var LRet_0 = 0;
            var LRet_1 = 0;
            var LRet_2 = 0;
            // Each unit's whole part is truncated, and the fraction is carried into the next
            // smaller unit: 129600 seconds is 1.5 days, giving 1 day, 12 hours, 0 minutes and 0
            // seconds.
            var LRet_3 = (double)e / (double)86400;
            LRet = (int)LRet_3;
            var LRet_4 = (((LRet_3 - (double)LRet) * (double)24))
            ;
            LRet_0 = (int)LRet_4;
            var LRet_5 = (((LRet_4 - (double)LRet_0) * (double)60));
            LRet_1 = (int)LRet_5;
            LRet_2 = (int)((LRet_5 - (double)LRet_1) * (double)60);
            // The same format string is applied to hours, minutes and seconds, but not to days.
            return string.Format(StringDecoder.CachedText482(), LRet, LRet_0.ToString(StringDecoder.CachedText483()), LRet_1.ToString(StringDecoder.CachedText483()),
                          LRet_2.ToString(StringDecoder.CachedText483()));
        }
    }
}
