/*
 * Collects constants shared by the server: identity strings, a temporary directory, three buffer
 * sizes, the HTTP version text, and paths under one run directory for sockets and the pid file.
 * Since they are const, other assemblies compile the values into their own code. It also declares
 * two byte-backed enums and a small slot struct.
 */
namespace App.Native {
    using System;
    internal class ServerDefaults {
        public const string ServerName = "Quarino";
        public const string ServerVersion = "5.8.2.16";
        public const string TempDirectory = "/tmp/jws-asp-temp";
        public const int SmallBufferSize = 128;
        public const int LargeBufferSize = 5120;
        public const int MessageBufferSize = 2112;
        public const string HttpVersion = "HTTP/1.1";
        public const string RunDirectory = "/var/run/quarino/";
        public const string MessageSocketPath = "/var/run/quarino/jwsmsg_socket";
        public const string PhpSocketPath = "/var/run/quarino/phpsvr";
        public const string LogSocketPath = "/var/run/quarino/jwslog_socket";
        public const string PidFilePath = "/var/run/quarino/jws.pid";

        /// <summary>
        /// Each member is a separate bit, so members combine with |; the values 8, 16 and 32 have
        /// no member.
        /// </summary>
        [Flags]
        public enum ProcessFlags : byte {
            BitNone = 0,
            BitOne = 1,
            BitTwo = 2,
            BitFour = 4,
            BitSixtyFour = 64,
            BitOneTwentyEight = 128
        }

        public enum Mode : byte {
            ModeOne = 0x01,
            ModeTwo = 0x02
        }

        public struct RequestSlot {
            public int Id;
            public bool Secure;
        }
    }
}
