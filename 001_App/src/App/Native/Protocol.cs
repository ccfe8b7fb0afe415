/*
 * Implements HTTP chunked transfer coding. On the encoding side, each chunk is a size line, CR LF,
 * the data and CR LF, and an empty input yields the fixed terminator in lastChunk. ChunkDecoder
 * works incrementally: DecodeBuffer prepends bytes left over from the previous call, peels off
 * whole chunks through DecodeChunk and returns their data joined together. The incomplete tail is
 * kept in pending. After the zero-size chunk or a malformed one, finished or failed is set, and
 * every further call returns null until Reset.
 */
namespace App.Native {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using App.Resources;
    internal static class Protocol {
        /// <summary>
        /// Returns the shared array itself, so writing into it changes the terminator for every
        /// later use.
        /// </summary>
        public static byte[] GetTerminator() {
            return Protocol.lastChunk;
        }
        /// <summary>
        /// Encoding.Default depends on the platform and runtime, so the same string can produce
        /// different bytes in different environments.
        /// </summary>
        public static byte[] EncodeText(string s) {
            return EncodeTextWith(s, System.Text.Encoding.Default);
        }
        public static byte[] EncodeTextWith(string s, System.Text.Encoding e) {
            byte[] b = e.GetBytes(s);
            return EncodeChunk(b, 0, b.Length);
        }
        /// <summary>
        /// The result holds the size text, CR LF, the data and CR LF, so its length is the size
        /// text length + data length + 4. For example, 26 data bytes with a two-character size text
        /// give 2 + 2 + 26 + 2 = 32 bytes. A null or empty buffer or a zero length returns the
        /// terminator instead, since a zero-size chunk ends the stream.
        /// </summary>
        public static byte[] EncodeChunk(byte[] buffer, int offset, int length) {
            if (buffer == null || buffer.Length < 1 || length == 0) {
                return Protocol.lastChunk;
            }
            string lengthText = length.ToString(StringDecoder.GetString14(), CultureInfo.InvariantCulture);
            int len = lengthText.Length + length + 4;
            var rslt = new byte[len];
            int i = WriteSizeLine(rslt, lengthText);
            // WriteSizeLine returns the index just past its CR LF, which is where the data begins.
            Buffer.BlockCopy(buffer, offset, rslt, i, length);
            rslt[len - 2] = 13;
            rslt[len - 1] = 10;
            return rslt;
        }
        /// <summary>
        /// Writes only the size line and its CR LF; the data and its closing CR LF are written
        /// separately.
        /// </summary>
        public static byte[] EncodeChunkSize(int size) {
            string str = size.ToString(StringDecoder.GetString14(), CultureInfo.InvariantCulture);
            int len = str.Length;
            var rslt = new byte[len + 2];
            for (int j = 0; j < len; j++) {
                rslt[j] = (byte)str[j];
            }
            rslt[len++] = 13;
            rslt[len] = 10;
            return rslt;
        }
        /// <summary>
        /// Accepts 0-9, A-F and a-f, building the value four bits per digit; any other byte,
        /// including a space, throws FormatException. For example, "1a" gives 1, then 1 * 16 + 10 =
        /// 26.
        /// </summary>
        private static int ParseHex(IEnumerable<byte> data) {
            if (data == null) {
                throw new ArgumentNullException(StringDecoder.GetString15());
            }
            int rslt = 0;
            foreach (byte digit in data) {
                // Rejecting any value above int.MaxValue >> 4 before the shift keeps the result
                // within int, so values up to int.MaxValue still parse.
                if (rslt > (int.MaxValue >> 4)) {
                    throw new FormatException();
                }

                if (digit > 47 && digit < 58) {
                    rslt = (rslt << 4) + (digit - 48);
                    continue;
                }

                if (digit > 64 && digit < 71) {
                    rslt = (rslt << 4) + (digit - 55);
                    continue;
                }

                if (digit > 96 && digit < 103) {
                    rslt = (rslt << 4) + (digit - 87);
                    continue;
                }
                
                throw new FormatException();
            }

            return rslt;
        }

        /// <summary>
        /// Copies the size text at one char per byte and adds CR LF; the return value is the number
        /// of bytes written.
        /// </summary>
        private static int WriteSizeLine(byte[] buffer, string sizeText) {
            int position = sizeText.Length;
            for (int i = 0; i < position; i++) {
                buffer[i] = (byte)sizeText[i];
            }
            buffer[position++] = 13;
            buffer[position++] = 10;
            return position;
        }

        private static readonly byte[] lastChunk = new byte[] {
            48, 13, 10, 
            13, 10
        };

        /// <summary>
        /// Keeps state between calls, so one instance follows one chunked body; Reset prepares it
        /// for the next.
        /// </summary>
        public class ChunkDecoder {
            /// <summary>
            /// Bytes from earlier calls that did not yet form a whole chunk; they are prepended to
            /// the next input.
            /// </summary>
            private byte[] pending;
            private bool failed;
            private bool finished;

            public byte[] DecodeAll(byte[] buffer) {
                return this.DecodeBuffer(buffer, 0, buffer.Length);
            }

            public byte[] DecodeBuffer(byte[] buffer, int offset, int length) {
                if (this.IsFinished() || this.HasFailed()) {
                    return null;
                }

                // Fewer than five bytes cannot hold a size digit, its CR LF and a closing CR LF,
                // so they are only stored.
                if (length + (this.pending == null ? 0 : this.pending.Length) < 5) {
                    if (this.pending == null) {
                        this.pending = new byte[length];
                        Buffer.BlockCopy(buffer, offset, this.pending, 0, length);
                        return null;
                    }

                    var oldSize = this.pending.Length;
                    Array.Resize(ref this.pending, oldSize + length);
                    Buffer.BlockCopy(buffer, offset, this.pending, oldSize, length);
                    return null;
                }

                // When bytes are pending, a new buffer holds them followed by the input, and
                // offset and length are reset to cover it; otherwise the caller's array is read in
                // place.
                var buf = buffer;
                if (this.pending != null) {
                    buf = new byte[this.pending.Length + length];
                    Buffer.BlockCopy(this.pending, 0, buf, 0, this.pending.Length);
                    Buffer.BlockCopy(buffer, offset, buf, this.pending.Length, length);
                    this.pending = null;
                    offset = 0;
                    length = buf.Length;
                }

                byte[] result = null;
                // Each Ok result moves offset forward by the chunk's full encoded length. Complete
                // returns the data collected so far, which is null if the final chunk came alone.
                // Err returns null and drops chunks already decoded in this call. WaitNext leaves
                // the loop so the rest can be kept.
                while (true) {
                    var decRslt = this.DecodeChunk(buf, offset, length);
                    if (decRslt.Info == DecodeState.Ok) {
                        var newPos = decRslt.Data.Length;
                        if (result == null) {
                            result = new byte[newPos];
                            Buffer.BlockCopy(decRslt.Data, 0, result, 0, newPos);
                        }
                        else {
                            var oldPos = result.Length;
                            Array.Resize(ref result, oldPos + newPos);
                            Buffer.BlockCopy(decRslt.Data, 0, result, oldPos, newPos);
                        }

                        offset += decRslt.ChunkedLen;
                        length -= decRslt.ChunkedLen;
                        continue;
                    }

                    if (decRslt.Info == ChunkDecoder.DecodeState.Complete) {
                        return result;
                    }

                    if (decRslt.Info == ChunkDecoder.DecodeState.Err) {
                        return null;
                    }

                    if (decRslt.Info == ChunkDecoder.DecodeState.WaitNext) {
                        break;
                    }
                }

                // The unconsumed tail, possibly zero bytes, is held for the next call.
                this.pending = new byte[length];
                Buffer.BlockCopy(buf, offset, this.pending, 0, length);
                return result;
            }

            /// <summary>
            /// The CR LF is searched for only in the first seven bytes, so a size line may have at
            /// most six characters. Without a CR LF, under 8 bytes means wait for more input, while
            /// 8 or more, or a CR LF at position 0, counts as an error.
            /// </summary>
            private ChunkDecoder.DecodeResult DecodeChunk(byte[] buf, int offset, int length) {
                int lineEnd = -1;
                for (int n = 0; n < (length > 6 ? 7 : length) && n + 1 < length; n++) {
                    if (buf[offset + n] == 13 && buf[offset + n + 1] == 10) {
                        lineEnd = n;
                        break;
                    }
                }

                // Size line not yet whole: the buffer ends before its CRLF, or right after a whole chunk
                if (lineEnd < 0 && length < 8) {
                    return new ChunkDecoder.DecodeResult() {
                        Info = ChunkDecoder.DecodeState.WaitNext
                    };
                }

                // Err decode
                if (lineEnd < 1) {
                    var rErr = new ChunkDecoder.DecodeResult() {
                        Info = ChunkDecoder.DecodeState.Err
                    };
                    this.SetFailed(true);
                    return rErr;
                }

                // The size text before the CR LF is parsed as hexadecimal; a ParseHex exception
                // marks the decoder failed.
                var lenData = new byte[lineEnd];
                Buffer.BlockCopy(buf, offset, lenData, 0, lenData.Length);
                int count;
                try {
                    count = Protocol.ParseHex(lenData);
                }
                catch {
                    var rErr = new ChunkDecoder.DecodeResult() {
                        Info = ChunkDecoder.DecodeState.Err
                    };
                    this.SetFailed(true);
                    return rErr;
                }

                if (count < 0) {
                    var rErr = new ChunkDecoder.DecodeResult() {
                        Info = ChunkDecoder.DecodeState.Err
                    };
                    this.SetFailed(true);
                    return rErr;
                }

                // Complete
                if (count == 0) {
                    // The check looks at the final two bytes of all remaining input, not the bytes
                    // right after the size line; if they are not CR LF, decoding waits for more
                    // data.
                    if (buf[offset + length - 2] == 13 && buf[offset + length - 1] == 10) {
                        this.SetFinished(true);
                        return new ChunkDecoder.DecodeResult() {
                            Info = ChunkDecoder.DecodeState.Complete
                        };
                    }

                    return new ChunkDecoder.DecodeResult() {
                        Info = ChunkDecoder.DecodeState.WaitNext
                    };
                }

                // Buffer have no any data for reading, read next chunk
                if (count > length - lineEnd - 4) {
                    return new ChunkDecoder.DecodeResult() {
                        Info = ChunkDecoder.DecodeState.WaitNext
                    };
                }

                var pos = lineEnd + 2 + count + offset;
                // The data must be followed by CR LF; anything else there marks the stream failed.
                if (buf[pos] != 13 || buf[pos + 1] != 10) {
                    var rErr = new ChunkDecoder.DecodeResult();
                    this.SetFailed(true);
                    rErr.Info = ChunkDecoder.DecodeState.Err;
                    return rErr;
                }

                var rslt = new byte[count];
                Buffer.BlockCopy(buf, offset + lineEnd + 2, rslt, 0, rslt.Length);
                // ChunkedLen covers the size line, its CR LF, the data and the closing CR LF, so
                // the caller can skip the whole chunk.
                var newPos = lineEnd + 2 + count + 2;
                return new ChunkDecoder.DecodeResult() {
                    Info = ChunkDecoder.DecodeState.Ok,
                    Data = rslt,
                    ChunkedLen = newPos
                };
            }

            /// <summary>
            /// Clears pending and both flags, so the same instance can decode a new body.
            /// </summary>
            public void Reset() {
                this.pending = null;
                this.SetFinished(false);
                this.SetFailed(false);
            }

            public bool HasFailed() {
                return this.failed;
            }

            private void SetFailed(bool value) {
                this.failed = value;
            }

            public bool IsFinished() {
                return this.finished;
            }

            private void SetFinished(bool value) {
                this.finished = value;
            }

            /// <summary>
            /// Data and ChunkedLen are set only for Ok results.
            /// </summary>
            private struct DecodeResult {
                public ChunkDecoder.DecodeState Info;
                public byte[] Data;
                public int ChunkedLen;
            }

            private enum DecodeState {
                Ok,
                Err,
                WaitNext,
                Complete
            }
        }
    }
}
