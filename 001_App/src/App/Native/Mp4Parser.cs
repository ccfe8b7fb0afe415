using System;
using System.IO;
using System.Text;

using App.Resources;

namespace App.Native {
    internal static class BigEndianReader {
        public static string ReadFourCc(byte[] buffer, int offset) {
            return Encoding.ASCII.GetString(buffer, offset, 4);
        }
        public static ushort ReadUInt16BigEndian(byte[] buffer, int offset) {
            byte[] swapped = new byte[ 2 ];
            Buffer.BlockCopy(buffer, offset, swapped, 0, 2);
            byte first = swapped[ 0 ];
            swapped[ 0 ] = swapped[ 1 ];
            swapped[ 1 ] = first;
            return BitConverter.ToUInt16(swapped, 0);
        }
        public static uint ReadUInt32BigEndian(byte[] buffer, int offset) {
            return (uint) ((((((uint) (buffer[ offset ] << 24)) + ((uint) (buffer[ offset + 1 ] << 16))) + (((uint) buffer[ offset + 2 ]) << 8)) + ((uint) buffer[ offset + 3 ])));
        }
        public static uint ReadUInt24BigEndian(byte[] buffer, int offset) {
            return (uint) (((((uint) (buffer[ offset ] << 16)) + ((uint) (buffer[ offset + 1 ] << 8))) + ((uint) buffer[ offset + 2 ])));
        }
        public static ulong ReadUInt64BigEndian(byte[] buffer, int offset) {
            return ((((ulong) ReadUInt32BigEndian(buffer, offset)) << 32) + ((ulong) ReadUInt32BigEndian(buffer, offset + 4)));
        }
    }

    internal class Mp4Parser {
        private ParseResult result;
        private FileStream stream;
        public Mp4Parser(string path) {
            if(!File.Exists(path)) {
                throw new IOException(StringDecoder.CachedText430());
            }
            stream = File.Open(path, FileMode.Open, FileAccess.Read);
        }
        public ParseResult Result() {
            return result;
        }
        public void Parse() {
            int position = 0;
            int size = 0;
            byte[] header = new byte[ 8 ];
            for(int index = 0; index < 3; index++) {
                stream.Seek(position, SeekOrigin.Begin);
                if(stream.Read(header, 0, 8) < 8) {
                    break;
                }
                size = ((int) BigEndianReader.ReadUInt32BigEndian(header, 0));
                if(size < 8 || size > stream.Length - position) {
                    break;
                }
                if(BigEndianReader.ReadFourCc(header, 4) == StringDecoder.CachedText431()) {
                    byte[] atom = new byte[ size ];
                    stream.Seek(position, SeekOrigin.Begin);
                    stream.Read(atom, 0, size);
                    if(result == null) {
                        result = new ParseResult();
                    }
                    this.ParseMovie(atom);
                    break;
                }
                position = (position + size);
                if(position >= stream.Length) {
                    break;
                }
            }
            stream.Close();
            stream.Dispose();
            stream = null;
        }
        private static int ReadBoxSize(byte[] data, int position, int end) {
            if(position < 0 || end > data.Length || end - position < 8) {
                return -1;
            }
            uint size = BigEndianReader.ReadUInt32BigEndian(data, position);
            if(size < 8 || size > (uint) (end - position)) {
                return -1;
            }
            return (int) size;
        }
        private void ParseMovie(byte[] data) {
            int position = 8;
            int end = data.Length;
            int size = 0;
            for(int index = 0; index < 5; index++) {
                size = ReadBoxSize(data, position, end);
                if(size < 0) {
                    break;
                }
                string type = BigEndianReader.ReadFourCc(data, (position + 4));
                if(type == StringDecoder.CachedText432()) {
                    this.ParseMovieHeader(data, position, size);
                }
                if(type == StringDecoder.CachedText433()) {
                    this.ParseTrack(data, position, size);
                }
                if((result.Offsets != null) && result.IsComplete) {
                    break;
                }
                position = (position + size);
                if(position >= data.Length) {
                    break;
                }
            }
        }
        private void ParseMovieHeader(byte[] data, int offset, int size) {
            if(size < 28) {
                return;
            }
            int position = offset + 8;
            byte version = data[ position ];
            position = position + 4;
            position = position + 4;
            position = position + 4;
            uint timeScale = BigEndianReader.ReadUInt32BigEndian(data, position);
            position = position + 4;
            uint duration = BigEndianReader.ReadUInt32BigEndian(data, position);
            position = (offset + size - 4);
            uint nextTrackId = BigEndianReader.ReadUInt32BigEndian(data, position);
        }
        private void ParseTrack(byte[] data, int offset, int size) {
            int end = offset + size;
            int childSize = 0;
            int position = offset + 8;
            for(int index = 0; index < 5; index++) {
                childSize = ReadBoxSize(data, position, end);
                if(childSize < 0) {
                    break;
                }
                string type = BigEndianReader.ReadFourCc(data, (position + 4));
                if(type == StringDecoder.CachedText434()) {
                    this.ParseTrackHeader(data, position, childSize);
                }
                if(type == StringDecoder.CachedText435()) {
                    this.ParseMedia(data, position, childSize);
                }
                position = (position + childSize);
                if(position >= end) {
                    break;
                }
            }
        }
        private void ParseTrackHeader(byte[] data, int offset, int size) {
            if(size < 90) {
                return;
            }
            int position = offset + 8;
            position = position + 4;
            position = position + 4;
            position = position + 4;
            uint trackId = BigEndianReader.ReadUInt32BigEndian(data, position);
            position = position + 4;
            position = position + 4;
            uint duration = BigEndianReader.ReadUInt32BigEndian(data, position);
            position = position + 4;
            position = position + 8;
            position = position + 2;
            position = position + 2;
            ushort volume = BigEndianReader.ReadUInt16BigEndian(data, position);
            position = position + 2;
            position = position + 2;
            position = position + 36;
            ushort width = BigEndianReader.ReadUInt16BigEndian(data, position);
            position = (position + 4);
            ushort height = BigEndianReader.ReadUInt16BigEndian(data, position);
        }
        private void ParseMedia(byte[] data, int offset, int size) {
            int end = offset + size;
            int childSize = 0;
            int position = offset + 8;
            for(int index = 0; index < 5; index++) {
                childSize = ReadBoxSize(data, position, end);
                if(childSize < 0) {
                    break;
                }
                string type = BigEndianReader.ReadFourCc(data, (position + 4));
                if(type == StringDecoder.CachedText436()) {
                    this.ParseMediaHeader(data, position, childSize);
                }
                if(type == StringDecoder.CachedText437()) {
                    this.ParseHandler(data, position, childSize);
                }
                if(type == StringDecoder.CachedText438()) {
                    this.ParseMediaInformation(data, position, childSize);
                }
                position = (position + childSize);
                if(position >= end) {
                    break;
                }
            }
        }
        private void ParseMediaHeader(byte[] data, int offset, int size) {
            if(size < 28) {
                return;
            }
            // version 1 has 64-bit creation, modification and duration fields
            bool wide = data[ offset + 8 ] == 1;
            if(wide && size < 40) {
                return;
            }
            int position = (offset + 12);
            position = (position + (wide ? 8 : 4));
            position = (position + (wide ? 8 : 4));
            int timeScale = ((int) BigEndianReader.ReadUInt32BigEndian(data, position));
            position = (position + 4);
            long duration = wide ? ((long) BigEndianReader.ReadUInt64BigEndian(data, position)) : BigEndianReader.ReadUInt32BigEndian(data, position);
            result.DurationMs = ((int) (((float) duration / ((float) timeScale)) * 1000f));
        }
        private void ParseHandler(byte[] data, int offset, int size) {
            if(size < 20) {
                return;
            }
            if(BigEndianReader.ReadFourCc(data, (offset + 16)) == StringDecoder.CachedText439()) {
                result.IsComplete = true;
            }
        }
        private void ParseMediaInformation(byte[] data, int offset, int size) {
            int end = offset + size;
            string type = StringDecoder.GetString3();
            int childSize = 0;
            int position = offset + 8;
            for(int index = 0; index < 5; index++) {
                childSize = ReadBoxSize(data, position, end);
                if(childSize < 0) {
                    break;
                }
                type = BigEndianReader.ReadFourCc(data, (position + 4));
                Console.WriteLine(StringDecoder.CachedText440(), type, childSize);
                if(type == StringDecoder.CachedText441()) {
                    this.ParseSampleTable(data, position, childSize);
                }
                position = (position + childSize);
                if(position >= end) {
                    break;
                }
            }
        }
        private void ParseSampleTable(byte[] data, int offset, int size) {
            int end = offset + size;
            string type = StringDecoder.GetString3();
            int childSize = 0;
            int position = offset + 8;
            for(int index = 0; index < 8; index++) {
                childSize = ReadBoxSize(data, position, end);
                if(childSize < 0) {
                    break;
                }
                type = BigEndianReader.ReadFourCc(data, (position + 4));
                Console.WriteLine(StringDecoder.CachedText442(), type, childSize);
                if(type == StringDecoder.CachedText443()) {
                    this.ParseChunkOffsets(data, position, childSize);
                }
                if(type == StringDecoder.CachedText444()) {
                    this.ParseChunkOffsets64(data, position, childSize);
                }
                position = (position + childSize);
                if(position >= end) {
                    break;
                }
            }
        }
        private void ParseChunkOffsets(byte[] data, int offset, int size) {
            if(size < 16) {
                return;
            }
            int end = offset + size;
            int position = offset + 8;
            byte version = data[ position ];
            position = position + 4;
            int count = ((int) BigEndianReader.ReadUInt32BigEndian(data, position));
            Console.WriteLine(StringDecoder.CachedText445(), count);
            position = position + 4;
            if(count < 0 || count > (end - position) / 4) {
                count = (end - position) / 4;
            }
            result.Offsets = new long[ count ];
            for(int index = 0; index < count; index++) {
                uint chunkOffset = BigEndianReader.ReadUInt32BigEndian(data, position);
                result.Offsets[ index ] = chunkOffset;
                position = position + 4;
                if(position >= end) {
                    break;
                }
            }
        }
        private void ParseChunkOffsets64(byte[] data, int offset, int size) {
            if(size < 16) {
                return;
            }
            int end = offset + size;
            int position = offset + 8;
            byte version = data[ position ];
            position = position + 4;
            int count = ((int) BigEndianReader.ReadUInt32BigEndian(data, position));
            Console.WriteLine(StringDecoder.CachedText445(), count);
            position = position + 4;
            if(count < 0 || count > (end - position) / 8) {
                count = (end - position) / 8;
            }
            result.Offsets = new long[ count ];
            for(int index = 0; index < count; index++) {
                ulong chunkOffset = BigEndianReader.ReadUInt64BigEndian(data, position);
                Console.WriteLine(chunkOffset);
                result.Offsets[ index ] = ((long) chunkOffset);
                position = position + 8;
                if(position >= end) {
                    break;
                }
            }
        }
        public class ParseResult {
            public byte[] Payload;
            public bool IsComplete;
            public long DurationMs;
            public long[] Offsets;
            public ParseResult() {
            }
        }
    }
}
