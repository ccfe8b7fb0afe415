using System;
using System.Runtime.InteropServices;
using System.Text;
using App.Resources;

namespace App.Configuration
{

    /// <summary>
    /// Matches request lines against known methods and versions
    /// </summary>
    internal static class HttpRequestParser
    {
        public const string MethodConnect = "CONNECT";
        public const string MethodDelete = "DELETE";
        public const string MethodGet = "GET";
        public const string MethodHead = "HEAD";
        public const string MethodPatch = "PATCH";
        public const string MethodPost = "POST";
        public const string MethodPut = "PUT";
        public const string MethodOptions = "OPTIONS";
        public const string MethodTrace = "TRACE";
        public const string Http10Version = "HTTP/1.0";
        public const string Http11Version = "HTTP/1.1";

        private static readonly long token0;
        private static readonly long token1;
        private static readonly long token2;
        private static readonly long token3;
        private static readonly long token4;
        private static readonly long token5;
        private static readonly long token6;
        private static readonly long token7;
        private static readonly long token8;
        private static readonly long token9;
        private static readonly long token10;

        private const int TableSize = 37;

        private static Tuple<long, string>[] table;
        private static readonly long[] lengthMasks;

        static HttpRequestParser()
        {
            token0 = ToKey(StringDecoder.LookupString1068());
            token1 = ToKey(StringDecoder.LookupString1069());
            token2 = ToKey(StringDecoder.LookupString1070());
            token3 = ToKey(StringDecoder.LookupString1071());
            token4 = ToKey(StringDecoder.LookupString1072());
            token5 = ToKey(StringDecoder.LookupString1073());
            token6 = ToKey(StringDecoder.LookupString1074());
            token7 = ToKey(StringDecoder.LookupString1075());
            token8 = ToKey(StringDecoder.LookupString1076());
            token9 = ToKey(StringDecoder.LookupString804());
            token10 = ToKey(StringDecoder.CachedText539());

            table = new Tuple<long, string>[TableSize];
            lengthMasks = new long[9];

            table[token0 % TableSize] = Tuple.Create(token0, StringDecoder.LookupString1077());
            table[token1 % TableSize] = Tuple.Create(token1, StringDecoder.LookupString1078());
            table[token2 % TableSize] = Tuple.Create(token2, StringDecoder.LookupString851());
            table[token3 % TableSize] = Tuple.Create(token3, StringDecoder.LookupString853());
            table[token4 % TableSize] = Tuple.Create(token4, StringDecoder.LookupString803());
            table[token5 % TableSize] = Tuple.Create(token5, StringDecoder.LookupString801());
            table[token6 % TableSize] = Tuple.Create(token6, StringDecoder.LookupString802());
            table[token7 % TableSize] = Tuple.Create(token7, StringDecoder.LookupString849());
            table[token8 % TableSize] = Tuple.Create(token8, StringDecoder.LookupString1079());
            table[token9 % TableSize] = Tuple.Create(token9, StringDecoder.LookupString804());
            table[token10 % TableSize] = Tuple.Create(token10, StringDecoder.CachedText539());

            lengthMasks[3] = 224L;
            lengthMasks[4] = 240L;
            lengthMasks[5] = 248L;
            lengthMasks[6] = 252L;
            lengthMasks[7] = 254L;
            lengthMasks[8] = 255L;
        }

        /// <summary>
        /// Reads the first eight bytes of a token as a key
        /// </summary>
        private static unsafe long ToKey(string text)
        {
            fixed (byte* bytes = Encoding.ASCII.GetBytes(text))
            {
                return *(long*)bytes;
            }
        }

        /// <summary>
        /// Splits a request line into method, path and version
        /// </summary>
        public static unsafe Tuple<string, byte[], string> TryParseRequestLine(byte* line, int length)
        {
            if (length < 14 || line[length - 9] != ' ')
            {
                return null;
            }

            long versionKey = *(long*)(line + length - 9);
            Tuple<long, string> version = table[versionKey % TableSize];
            if (version == null || version.Item1 != versionKey)
            {
                return null;
            }

            int space = 0;
            for (int index = 3; index < 8; index++)
            {
                if (line[index] == ' ')
                {
                    space = index;
                    break;
                }
            }

            if (space == 0)
            {
                return null;
            }

            long methodKey = *(long*)line & lengthMasks[space];
            Tuple<long, string> method = table[methodKey % TableSize];
            if (method == null || method.Item1 != methodKey)
            {
                return null;
            }

            int pathLength = length - space - 10;
            var path = new byte[pathLength];
            Marshal.Copy((IntPtr)(line + space + 1), path, 0, pathLength);

            return Tuple.Create(method.Item2, path, version.Item2);
        }
    }
}
