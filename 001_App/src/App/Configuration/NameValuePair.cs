/*
 * Encodes and decodes FastCGI name-value blocks, in which each pair is a name length, a value
 * length, then the name bytes and the value bytes. A length below 128 takes one byte; a larger one
 * takes four bytes, big-endian, with the top bit of the first byte set. Text conversion uses one
 * static encoding, Encoding.Default unless SetEncoding replaces it, which then applies to every
 * later encode and decode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Resources;

namespace App.Configuration {
    internal struct NameValuePair {
        private string pairName;
        private string pairValue;
        private static Encoding encoding = Encoding.Default;
        public static readonly NameValuePair Empty = new NameValuePair(null, null);

        public NameValuePair(string name, string value) {
            pairName = name;
            pairValue = value;
        }

        /// <summary>
        /// Reads both lengths, then the name and value, leaving offset just past the pair. It
        /// throws if the declared lengths run beyond the array, so a truncated block fails rather
        /// than yielding a partial string.
        /// </summary>
        public NameValuePair(byte[] data, ref int offset) {
            if (data == null) {
                throw new ArgumentNullException(StringDecoder.GetBufferParamName());
            }
            int nameLength = ReadLength(data, ref offset);
            int valueLength = ReadLength(data, ref offset);
            if (offset + nameLength + valueLength > data.Length) {
                throw new ArgumentOutOfRangeException(StringDecoder.GetOffsetParamName());
            }
            // The shared encoding is read once so that name and value are decoded with the same
            // one.
            Encoding current = encoding;
            pairName = current.GetString(data, offset, nameLength);
            offset = offset + nameLength;
            pairValue = current.GetString(data, offset, valueLength);
            offset = offset + valueLength;
        }

        public string Name() {
            return pairName;
        }

        public string Value() {
            return pairValue;
        }

        public static Encoding GetEncoding() {
            return encoding;
        }

        public static void SetEncoding(Encoding value) {
            encoding = value == null ? Encoding.Default : value;
        }

        /// <summary>
        /// Reads pairs until offset reaches the end of the data. When a name repeats, the last
        /// value wins; malformed or truncated input throws from the pair constructor.
        /// </summary>
        public static IDictionary<string, string> DecodeDictionary(byte[] data) {
            if (data == null) {
                throw new ArgumentNullException(StringDecoder.GetBufferParamName());
            }
            var dic = new Dictionary<string, string>();
            int offset = 0;
            while (offset < data.Length) {
                var pair = new NameValuePair(data, ref offset);
                if (dic.ContainsKey(pair.Name())) {
                    dic[pair.Name()] = pair.Value();
                } else {
                    dic.Add(pair.Name(), pair.Value());
                }
            }
            return dic;
        }

        /// <summary>
        /// The first pass sizes the output exactly and rejects any null key or value before
        /// anything is written; the second pass fills the buffer. Example: key "A" with a 200-byte
        /// value needs 1 + 4 + 1 + 200 = 206 bytes.
        /// </summary>
        public static byte[] EncodeDictionary(IDictionary<string, string> entries) {
            if (entries == null) {
                throw new ArgumentNullException(StringDecoder.GetDictionaryParamName());
            }
            Encoding current = encoding;
            int total = 0;
            foreach (string str in entries.Keys) {
                string key = str;
                string value = entries[str];
                if (key == null || value == null) {
                    throw new ArgumentException(StringDecoder.GetNullEntryMessage(), StringDecoder.GetDictionaryParamName());
                }
                int keyLength = current.GetByteCount(key);
                int valueLength = current.GetByteCount(value);
                total += keyLength > 0x7f ? 4 : 1;
                total += valueLength > 0x7f ? 4 : 1;
                total += keyLength + valueLength;
            }
            var output = new byte[total];
            int offset = 0;
            foreach (string str in entries.Keys) {
                string key = str;
                string value = entries[str];
                int keyLength = current.GetByteCount(key);
                int valueLength = current.GetByteCount(value);
                WriteLength(output, ref offset, keyLength);
                WriteLength(output, ref offset, valueLength);
                offset += current.GetBytes(key, 0, key.Length, output, offset);
                offset += current.GetBytes(value, 0, value.Length, output, offset);
            }
            return output;
        }

        /// <summary>
        /// Example: bytes 0x80 0x00 0x01 0x00 give 0*0x1000000 + 0*0x10000 + 1*0x100 + 0 = 256, and
        /// offset advances by 4; byte 0x05 alone gives 5.
        /// </summary>
        private static int ReadLength(byte[] data, ref int offset) {
            if (offset < 0) {
                throw new ArgumentOutOfRangeException(StringDecoder.GetOffsetParamName());
            }
            if (offset >= data.Length) {
                throw new ArgumentOutOfRangeException(StringDecoder.GetOffsetParamName());
            }
            if (data[offset] < 0x80) {
                return data[offset++];
            }
            if (offset > data.Length - 4) {
                throw new ArgumentOutOfRangeException(StringDecoder.GetOffsetParamName());
            }
            return (127 & data[offset++]) * 0x1000000 + data[offset++] * 0x10000 +
                data[offset++] * 0x100 + data[offset++];
        }

        /// <summary>
        /// Example: 300 is written as 0x80 0x00 0x01 0x2C; 100 is written as the single byte 0x64.
        /// </summary>
        private static void WriteLength(byte[] data, ref int offset, int length) {
            if (length < 0) {
                throw new ArgumentException(StringDecoder.GetNegativeLengthMessage(), StringDecoder.GetLengthParamName());
            }
            // Checks there is room for the one or four bytes before writing any of them.
            if (offset < 0 || offset > data.Length - (length < 0x80 ? 1 : 4)) {
                throw new ArgumentOutOfRangeException(StringDecoder.GetOffsetParamName());
            }
            if (length < 0x80) {
                data[offset++] = (byte) length;
            } else {
                data[offset++] = (byte) ((length & 0x7f000000) >> 0x18 | 0x80);
                data[offset++] = (byte) ((length & 0xff0000) >> 0x10);
                data[offset++] = (byte) ((length & 0xff00) >> 8);
                data[offset++] = (byte) (length & 0xff);
            }
        }
    }
}
