/*
 * Process entry point. It reads three environment variables and removes them from the process
 * environment. When both argument variables are set and getppid is at least 1, it runs
 * WorkerHost.Main inside a fresh per-PID work directory that is deleted afterwards. Otherwise it
 * prints usage and returns 1. SIGPIPE is ignored so that writes to closed sockets fail with an
 * error instead of ending the process.
 */
using System;
using System.IO;
using System.Threading;
using App.Native;
using Mono.Unix.Native;
using App.Resources;

namespace FileServer
{
    public class Program
    {
        /// <summary>
        /// Defaults to the startup time in Unix seconds; Main replaces it with the start-time
        /// variable when that parses.
        /// </summary>
        public static long WorkerTimeout = PlatformNative.GetUnixTimeSeconds();

        public static int Main(string[] args)
        {
            Thread.CurrentThread.Name = StringDecoder.MainThreadName();

            Stdlib.SetSignalAction(Signum.SIGPIPE, SignalAction.Ignore);
            string firstArg = Environment.GetEnvironmentVariable(StringDecoder.FirstArgEnvVar(), EnvironmentVariableTarget.Process);
            string secondArg = Environment.GetEnvironmentVariable(StringDecoder.SecondArgEnvVar(), EnvironmentVariableTarget.Process);
            string startTime = Environment.GetEnvironmentVariable(StringDecoder.StartTimeEnvVar(), EnvironmentVariableTarget.Process);

            // Once cleared, the values are visible only through the locals above, not to later
            // lookups or to processes started afterwards.
            Environment.SetEnvironmentVariable(StringDecoder.FirstArgEnvVar(), null, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable(StringDecoder.SecondArgEnvVar(), null, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable(StringDecoder.StartTimeEnvVar(), null, EnvironmentVariableTarget.Process);

            string workRoot = StringDecoder.WorkRoot();
            string workDirPrefix = StringDecoder.WorkDirPrefix();
            string workDir;
            int pid = Syscall.getpid();
            // The directory is named from the prefix plus the current PID; for example, PID 4321
            // gives WorkRoot combined with prefix + "4321".
            workDir = Path.Combine(workRoot, workDirPrefix + pid);

            if (!string.IsNullOrEmpty(firstArg) && !string.IsNullOrEmpty(secondArg) && Syscall.getppid() >= 1)
            {
                try
                {
                    // A failed TryParse leaves WorkerTimeout at 0, so it is reset to the current
                    // time. An empty variable keeps the initializer's value.
                    if (!string.IsNullOrEmpty(startTime) && !long.TryParse(startTime, out WorkerTimeout))
                    {
                        WorkerTimeout = PlatformNative.GetUnixTimeSeconds();
                    }

                    string[] workerArgs = new string[2];
                    workerArgs[0] = firstArg;
                    workerArgs[1] = secondArg;

                    // A directory left over from an earlier process with the same PID is removed
                    // first; deletion errors are ignored.
                    if (Directory.Exists(workDir))
                    {
                        try
                        {
                            Directory.Delete(workDir, true);
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        Directory.CreateDirectory(workDir);
                    }
                    catch
                    {
                        WorkerHost.Log(string.Concat(new string[]{
                            Environment.NewLine,
                            StringDecoder.CreateDirFailedPrefix(),
                            workDir,
                            StringDecoder.CreateDirFailedSuffix(),
                            Environment.NewLine
                        }));
                        // Environment.Exit ends the process; the return statement only satisfies
                        // the compiler's path check.
                        Environment.Exit(-1);
                        return -1;
                    }

                    WorkerHost.Main(workerArgs);
                }
                catch (Exception ex)
                {
                    WorkerHost.Log(Environment.NewLine + StringDecoder.WorkerFailed() + Environment.NewLine + ex.ToString());
                    ProcessCleanup.Run();
                    Environment.Exit(1);
                }
                finally
                {
                    if (Directory.Exists(workDir))
                    {
                        try
                        {
                            Directory.Delete(workDir, true);
                        }
                        catch
                        {
                        }
                    }
                }

                // Reached after WorkerHost.Main returns normally.
                return 0;
            }

            Console.WriteLine(StringDecoder.Separator());
            Console.WriteLine(StringDecoder.Usage());
            Console.WriteLine(StringDecoder.Separator());
            return 1;
        }
    }
}
