/*
 * Keeps a lock-guarded lookup of item hash codes, and turns the running process into a background
 * daemon. Daemonize forks twice with setsid between, so only a grandchild with no controlling
 * terminal goes on. It redirects the standard streams, runs the caller's delegate and then waits
 * for signals. RequestShutdown shares the static exit code and shutdown flag with that wait loop,
 * and signals the process to wake it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using App.Resources;
using Mono.Unix;
using Mono.Unix.Native;

namespace App.Configuration
{
    internal sealed class HashDeduplicator<T>
    {
        public HashDeduplicator()
        {
            this.seenHashes = new HashSet<int>();
            this.recentHashes = new int[8];
            this.buffer = new T[Capacity];
        }

        /// <summary>
        /// Compares only the item's hash code against the set and the eight-slot array, under a
        /// lock on this instance, so two unequal items with the same hash code both count as
        /// present.
        /// </summary>
        public bool ContainsHash(T item)
        {
            int objectHashCode = item.GetHashCode();
            lock (this)
            {
                if (this.seenHashes.Contains(objectHashCode))
                {
                    return true;
                }
                for (int i = 0; i < this.recentHashes.Length; i++)
                {
                    if (this.recentHashes[i] == objectHashCode)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private HashSet<int> seenHashes;

        private int[] recentHashes;

        private const int Capacity = 32000;

        private T[] buffer;

        private volatile int head;

        private volatile int tail;

        private volatile int count;
    }

    internal static class Daemonizer
    {
        [DllImport("libc", EntryPoint = "fork", SetLastError = true)]
        private static extern int Fork();

        [DllImport("libc", EntryPoint = "kill", SetLastError = true)]
        private static extern int Kill(int pid, int signal);

        /// <summary>
        /// Every path either throws, when the first fork fails, or ends the process, so callers
        /// never get control back.
        /// </summary>
        public static void Daemonize(string workingDirectory, ChildWorkDelegate childWork, object state)
        {
            shutdownRequested = true;
            // A parent id of 1 means the process already belongs to init or a service manager, so
            // it skips both forks instead of detaching again, and still runs the caller's work.
            bool detached = Syscall.getppid() == 1;
            int num = detached ? 0 : Daemonizer.Fork();
            if (num < 0)
            {
                throw new Exception(StringDecoder.GetString1164());
            }
            if (num > 0)
            {
                Stdlib.exit(0);
                return;
            }
            // setsid makes the child a session leader without a controlling terminal, and the
            // second fork leaves a grandchild that is not a session leader, so it can't acquire
            // one.
            Syscall.setsid();
            num = detached ? 0 : Daemonizer.Fork();
            if (num < 0)
            {
                Stdlib.exit(-1);
                return;
            }
            if (num > 0)
            {
                Stdlib.exit(0);
                return;
            }
            // Ignoring job-control and hangup signals keeps terminal I/O or a closed terminal from
            // stopping or killing the daemon.
            Stdlib.SetSignalAction(Signum.SIGTTOU, SignalAction.Ignore);
            Stdlib.SetSignalAction(Signum.SIGTTIN, SignalAction.Ignore);
            Stdlib.SetSignalAction(Signum.SIGTSTP, SignalAction.Ignore);
            Stdlib.SetSignalAction(Signum.SIGHUP, SignalAction.Ignore);
            // The descriptor is copied onto 0, 1 and 2, and it is closed only when it is above 2,
            // since closing one of those would undo the redirection.
            num = Syscall.open(StringDecoder.GetString1165(), OpenFlags.O_RDWR, (FilePermissions)0);
            if (num != -1)
            {
                Syscall.dup2(num, 0);
                Syscall.dup2(num, 1);
                Syscall.dup2(num, 2);
                if (num > 2)
                {
                    Syscall.close(num);
                }
            }
            int tableSize = Syscall.getdtablesize();
            for (int fd = 0; fd < tableSize; fd++)
            {
                if (fd != 0 && fd != 1 && fd != 2)
                {
                    Syscall.close(fd);
                }
            }
            if (!string.IsNullOrEmpty(workingDirectory) && Directory.Exists(workingDirectory))
            {
                Syscall.chdir(workingDirectory);
                Environment.CurrentDirectory = workingDirectory;
            }
            // With a zero umask, files the daemon creates get exactly the permissions it requests.
            Syscall.umask((FilePermissions)0);
            Daemonizer.shutdownRequested = false;
            try
            {
                // If the caller's work returns false, the process exits with 0, and if it throws,
                // with -1, before any signal watching starts.
                if (!childWork(state))
                {
                    Stdlib.exit(0);
                    return;
                }
            }
            catch
            {
                Stdlib.exit(-1);
                return;
            }
            UnixSignal unixSignal = new UnixSignal(Signum.SIGINT);
            UnixSignal unixSignal2 = new UnixSignal(Signum.SIGCHLD);
            UnixSignal unixSignal3 = new UnixSignal(Signum.SIGTERM);
            UnixSignal[] signals = new UnixSignal[]
            {
                unixSignal2,
                unixSignal3,
                unixSignal
            };
            while (!Daemonizer.shutdownRequested)
            {
                // Wakes on any of the three signals or after 5000 ms, so the flag set by
                // RequestShutdown is rechecked at least that often.
                UnixSignal.WaitAny(signals, 5000);
                if (unixSignal2.IsSet)
                {
                    unixSignal2.Reset();
                    int num2;
                    // WNOHANG reaps one exited child without blocking.
                    Syscall.waitpid(-1, out num2, WaitOptions.WNOHANG);
                }
                // SIGTERM or SIGINT ends the loop, and the process then exits with exitCode, which
                // stays 0 unless RequestShutdown set it.
                if (unixSignal3.IsSet || unixSignal.IsSet)
                {
                    if (unixSignal3.IsSet)
                    {
                        unixSignal3.Reset();
                    }
                    if (unixSignal.IsSet)
                    {
                        unixSignal.Reset();
                    }
                    break;
                }
            }
            Stdlib.exit(Daemonizer.exitCode);
        }

        public static void RequestShutdown(int code)
        {
            Daemonizer.exitCode = code;
            Daemonizer.shutdownRequested = true;
            // Signal 15 is SIGTERM, and sending it to this process wakes the wait in Daemonize at
            // once.
            Daemonizer.Kill(Syscall.getpid(), 15);
        }

        /// <summary>
        /// Any exception, for example an unknown user name or a failed seteuid, becomes false, and
        /// only the effective ids are changed.
        /// </summary>
        public static bool TrySwitchUser(string userName, bool switchGroup)
        {
            bool result;
            try
            {
                UnixUserInfo unixUserInfo = new UnixUserInfo(userName);
                if (switchGroup)
                {
                    // The group changes first, because once the effective user is no longer root
                    // the process may not be allowed to change it.
                    Syscall.setegid((uint)unixUserInfo.GroupId);
                }
                if (Syscall.seteuid((uint)unixUserInfo.UserId) < 0)
                {
                    throw new Exception(StringDecoder.GetString1166());
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        private static bool shutdownRequested;

        private static int exitCode;

        public delegate bool ChildWorkDelegate(object state);
    }
}
