/*
 * Entry point of a worker process started by a parent. It parses the listener list and control
 * descriptor from its arguments, starts ServerHost, then polls until a stop is requested. A stop
 * comes from signal handlers, RequestStop, an unhandled terminating exception, loss of the parent,
 * or ServerHost no longer running. The last three are checked about every 3.2 seconds. After the
 * loop, the crash path stops the host directly; a normal stop runs Shutdown on a foreground thread
 * with a 6-second limit, then cleans up and exits with status 0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using App.Configuration;
using App.Native;
using App.Resources;
using Mono.Unix;
using Mono.Unix.Native;

namespace FileServer
{
    internal static class WorkerHost
    {
        /// <summary>
        /// Recorded at start and compared with getppid later; a change means the worker was
        /// reparented because its parent went away.
        /// </summary>
        private static int parentPid;
        private static bool crashed;
        private static int controlFd;
        /// <summary>
        /// Written from signal handlers and other threads and read by the poll loop, hence
        /// volatile.
        /// </summary>
        private static volatile bool stopRequested = false;
        private static int stopAttempts;
        private static bool forcedStop;

        internal static void Log(string message)
        {
            ServerHost.Log(message);
        }

        public static void Main(string[] args)
        {
            parentPid = Syscall.getppid();
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(WorkerHost.OnUnhandledException);
            // Example: "5.a-7.b" gives ids 5 and 7; the second part matching a fixed string sets
            // Secure. Entries with fewer than two parts or an id below 3 are skipped, and a
            // non-numeric id throws.
            string[] strArray = args[0].Split(new char[] { '-' });
            List<ServerDefaults.RequestSlot> list = new List<ServerDefaults.RequestSlot>();
            foreach (string str in strArray)
            {
                string[] strArray2 = str.Split(new char[] { '.' });
                if (strArray2.Length >= 2)
                {
                    ServerDefaults.RequestSlot item = new ServerDefaults.RequestSlot();
                    item.Id = int.Parse(strArray2[0]);
                    if (item.Id >= 3) {
                        item.Secure = strArray2[1] == StringDecoder.GetString73();
                        list.Add(item);
                    }
                }
            }
            // The control descriptor goes to ServerHost and is later shut down and closed by the
            // crash handler.
            controlFd = int.Parse(args[1]);
            ServerHost.Initialize(Syscall.getppid(), controlFd, list);
            // If start fails, Main returns at once without the cleanup below.
            if (!ServerHost.Start(StringDecoder.GetString3()))
            {
                return;
            }
            try
            {

                // OnSignal is registered for four signal numbers. The loop also calls OnSignal(0),
                // which matches no case and so runs only the liveness checks.
                PlatformNative.SetSignalHandler(2, OnSignal);
                PlatformNative.SetSignalHandler(15, OnSignal);
                PlatformNative.SetSignalHandler(10, OnSignal);
                PlatformNative.SetSignalHandler(12, OnSignal);
                int ticks = 0;
                while (!stopRequested)
                {
                    Thread.Sleep(400);
                    // The check fires every 8 iterations of 400 ms, about 3.2 seconds apart.
                    if (ticks >= 8)
                    {
                        ticks = 0;
                        OnSignal(0);
                    }
                    ticks++;
                }
            }
            catch
            {
            }
            // Set by OnUnhandledException when the runtime is terminating.
            if (crashed)
            {
                ServerHost.Stop();
                ProcessCleanup.Run();
            }
            else
            {
                Thread thread;
                try
                {
                    thread = new Thread(new ThreadStart(WorkerHost.Shutdown)) { IsBackground = false };
                    thread.Start();
                }
                catch
                {
                    thread = null;
                }
                try
                {
                    // If Shutdown has not finished within 6000 ms the thread is aborted, and
                    // Shutdown resets the abort; any exception here is swallowed.
                    if ((thread != null) && !thread.Join(0x1770))
                    {
                        thread.Abort();
                    }
                }
                catch
                {
                }
                ProcessCleanup.Run();
                Syscall._exit(0);
            }
        }

        private static void Shutdown()
        {
            if (ServerHost.IsRunning())
            {
                try
                {
                    ServerHost.Shutdown(forcedStop);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
            }
        }

        public static void RequestStop()
        {
            // The first call signals and sets stopRequested, so the second and third do nothing;
            // the fourth sees a count of 3 and exits the process immediately.
            if (stopAttempts++ >= 3)
            {
                Environment.Exit(0);
            }
            else if (!stopRequested)
            {
                for (int i = 0; i < 5; i++)
                {
                    // Sends SIGUSR1 to this process, retrying up to 5 times only when interrupted
                    // by EINTR. stopRequested is set whether or not the signal went out.
                    if ((Syscall.kill(Syscall.getpid(), Signum.SIGUSR1) == 0) || (Stdlib.GetLastError() != Errno.EINTR))
                    {
                        break;
                    }
                    Thread.Sleep(1);
                }
                stopRequested = true;
            }
        }
    
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            StringBuilder builder = new StringBuilder();
            Exception exceptionObject = (Exception) e.ExceptionObject;
            builder.AppendLine();
            builder.AppendLine(StringDecoder.CachedText473());
            builder.AppendLine(StringDecoder.CachedText474() + exceptionObject.Message);
            builder.AppendLine(StringDecoder.CachedText475() + exceptionObject.GetType().Name);
            builder.AppendLine(StringDecoder.CachedText476() + e.IsTerminating.ToString());
            builder.AppendLine();
            builder.AppendLine(exceptionObject.ToString());
            builder.AppendLine();
            Log(builder.ToString());
            // On a terminating exception the crash flag is set and this process signals itself so
            // the loop leaves through the crash path. If the signal cannot be sent, the control
            // descriptor is shut down and closed, cleanup runs and the process exits.
            if (e.IsTerminating)
            {
                crashed = true;
                if (Syscall.kill(Syscall.getpid(), Signum.SIGUSR1) != 0)
                {
                    if (controlFd != 0)
                    {
                        PosixApi.Shutdown(controlFd, 2);
                        PosixApi.Close(controlFd);
                    }
                    ProcessCleanup.Run();
                    Environment.Exit(0);
                }
            }
        }

        private static void OnSignal(int signal)
        {
            switch ((Signum) signal)
            {
                case Signum.SIGUSR1:
                    stopRequested = true;
                    return;

                case Signum.SIGUSR2:
                    stopRequested = true;
                    forcedStop = true;
                    return;

                case Signum.SIGINT:
                case Signum.SIGTERM:
                    stopRequested = true;
                    return;
            }
            if (crashed)
            {
                stopRequested = true;
            }
            // kill with signal 0 only probes whether the parent exists; a failed probe or a
            // changed parent id stops the worker.
            if ((Syscall.kill(parentPid, (Signum) 0) != 0) || (parentPid != Syscall.getppid()))
            {
                stopRequested = true;
            }
            if (!ServerHost.IsRunning())
            {
                stopRequested = true;
            }
        }
    }
}
