/*
 * Holds the server's fixed limits and timings, sizes the worker pool from the processor count, and
 * formats a number of seconds as days, hours, minutes and seconds.
 */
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

        public static string Uptime()
        {
            // Formats the difference between Clock.Seconds and Program.WorkerTimeout.
            return FormatDuration(Clock.Seconds - Program.WorkerTimeout);
        }

        public static string FormatDuration(long totalSeconds)
        {
            var days = 0;
            var hours = 0;
            var minutes = 0;
            var seconds = 0;
            // Each unit's whole part is truncated, and the fraction is carried into the next
            // smaller unit: 129600 seconds is 1.5 days, giving 1 day, 12 hours, 0 minutes and 0
            // seconds.
            var exactDays = (double)totalSeconds / (double)86400;
            days = (int)exactDays;
            var exactHours = (((exactDays - (double)days) * (double)24))
            ;
            hours = (int)exactHours;
            var exactMinutes = (((exactHours - (double)hours) * (double)60));
            minutes = (int)exactMinutes;
            seconds = (int)((exactMinutes - (double)minutes) * (double)60);
            // The same format string is applied to hours, minutes and seconds, but not to days.
            return string.Format(StringDecoder.CachedText482(), days, hours.ToString(StringDecoder.CachedText483()), minutes.ToString(StringDecoder.CachedText483()),
                          seconds.ToString(StringDecoder.CachedText483()));
        }
    }
}
