/*
 * Does the parent's part for one worker, in process: Mono's Process.Start closes inherited
 * descriptors and the environment names are hidden strings. It opens a plain IPv4 listener on
 * the loopback address for each port on its command line and a control socket pair, and runs
 * WorkerHost.Main with the slot list ("<fd>.<flag>" joined by '-') and the worker's end of the
 * pair. Its own end stays open for the life of the process; closing it would stop the worker.
 */
using System;
using System.Collections.Generic;
using Mono.Unix.Native;

namespace FileServer
{
    internal static class Launcher
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1) { Console.Error.WriteLine("usage: mono Launcher.exe <port> [<port> ...]"); return 2; }
            List<string> slots = new List<string>();
            foreach (string port in args)
            {
                int fd = Syscall.socket(UnixAddressFamily.AF_INET, UnixSocketType.SOCK_STREAM, 0);
                SockaddrIn address = new SockaddrIn { sin_family = UnixAddressFamily.AF_INET, sin_port = Syscall.htons(ushort.Parse(port)), sin_addr = new InAddr(127, 0, 0, 1) };
                if ((fd < 0) || (Syscall.setsockopt(fd, UnixSocketProtocol.SOL_SOCKET, UnixSocketOptionName.SO_REUSEADDR, 1) != 0) || (Syscall.bind(fd, address) != 0) || (Syscall.listen(fd, 128) != 0))
                {
                    Console.Error.WriteLine("port " + port + ": " + Stdlib.GetLastError());
                    return 1;
                }
                // Flag 0 marks a plain listener; the TLS flag is a hidden string.
                slots.Add(fd + ".0");
            }
            int parentEnd, workerEnd;
            if (Syscall.socketpair(UnixAddressFamily.AF_UNIX, UnixSocketType.SOCK_STREAM, 0, out parentEnd, out workerEnd) != 0)
            {
                Console.Error.WriteLine("socketpair: " + Stdlib.GetLastError());
                return 1;
            }
            WorkerHost.Main(new string[] { string.Join("-", slots), workerEnd.ToString() });
            return 0;
        }
    }
}
