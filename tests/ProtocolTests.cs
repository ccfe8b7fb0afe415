using System.Text;
using App.Native;
using Xunit;

namespace Tests
{
    // Protocol.ChunkDecoder fed a chunked body in pieces, as they come off a socket.
    public class ProtocolTests
    {
        private static string Decode(Protocol.ChunkDecoder decoder, string piece)
        {
            byte[] data = decoder.DecodeAll(Encoding.ASCII.GetBytes(piece));
            return data == null ? null : Encoding.ASCII.GetString(data);
        }

        [Fact]
        public void PiecesEndingAfterAChunkOrInsideASizeLineWaitForTheRest()
        {
            var decoder = new Protocol.ChunkDecoder();
            Assert.Equal("abc", Decode(decoder, "3\r\nabc\r\n"));
            Assert.Equal("de", Decode(decoder, "2\r\nde\r\n1"));
            Assert.Equal("f", Decode(decoder, "\r\nf\r\n0\r\n\r\n"));
            Assert.False(decoder.HasFailed());
            Assert.True(decoder.IsFinished());
        }
    }
}
