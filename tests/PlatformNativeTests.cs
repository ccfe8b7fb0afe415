using System.Collections.Specialized;
using System.Text;
using App.Native;
using Xunit;

namespace Tests
{
    // The HTTP-head scanners the request, proxy and FastCGI paths share, and the IPv4 rules
    // the accept path and the site filters rest on.
    public class PlatformNativeTests
    {
        private const string Head = "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nX-Tag:  a b \r\nX-Tag: c\r\n\r\n";

        private static byte[] Bytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        [Fact]
        public unsafe void EndOfHeadIsIndexPastBlankLineOrZero()
        {
            byte[] data = Bytes(Head + "body");
            Assert.Equal(Head.Length, PlatformNative.FindHeaderEnd(data, false));
            Assert.Equal(Head.Length, PlatformNative.FindHeaderEndFrom(data, Head.Length, false));
            // the blank line must lie wholly inside the limit
            Assert.Equal(0, PlatformNative.FindHeaderEndFrom(data, Head.Length - 1, false));
            Assert.Equal(0, PlatformNative.FindHeaderEnd(Bytes("GET / HTTP/1.1\r\nHost: a\r\n"), false));

            // LF LF ends a head only when asked
            byte[] bare = Bytes("GET / HTTP/1.0\nHost: a\n\nrest");
            Assert.Equal(0, PlatformNative.FindHeaderEnd(bare, false));
            Assert.Equal(24, PlatformNative.FindHeaderEnd(bare, true));

            // the pointer form counts from where it starts
            fixed (byte* p = data)
            {
                Assert.Equal(Head.Length - 10, PlatformNative.FindHeaderEndPtr(p + 10, data.Length - 10, false));
                Assert.Equal(0, PlatformNative.FindHeaderEndPtr(p + 10, Head.Length - 11, false));
            }
        }

        [Fact]
        public unsafe void HeaderValueIsFoundByWholeNameInAnyCase()
        {
            byte[] lines = Bytes("Hostname: x\r\nhOST:  example.org \r\nAccept: */*\r\n\r\n");
            fixed (byte* p = lines)
            {
                Assert.Equal("example.org", Encoding.ASCII.GetString(PlatformNative.FindHeaderValueBytes(p, Bytes("Host"), lines.Length)));
                Assert.Null(PlatformNative.FindHeaderValueBytes(p, Bytes("Cookie"), lines.Length));
                // a line past the given length is not seen
                Assert.Null(PlatformNative.FindHeaderValueBytes(p, Bytes("Accept"), 30));
            }

            byte[] data = Bytes(Head);
            Assert.Equal("text/html", PlatformNative.ExtractHeader(data, "content-type", 0, data.Length));
            Assert.Equal("a b", PlatformNative.ExtractHeader(data, "X-Tag", 0, data.Length));
            Assert.Null(PlatformNative.ExtractHeader(data, "Server", 0, data.Length));
        }

        [Fact]
        public unsafe void LinesAreFoundWithTheirBoundaries()
        {
            byte[] data = Bytes(Head);
            int start = 0, length = 0;
            Assert.True(PlatformNative.TryFindLine(data, "x-tag", 0, data.Length, ref start, ref length));
            Assert.Equal("X-Tag:  a b \r\n", Encoding.ASCII.GetString(data, start, length));
            Assert.False(PlatformNative.TryFindLine(data, "Server", 0, data.Length, ref start, ref length));
            Assert.False(PlatformNative.TryFindLine(data, "X-Tag", 0, 40, ref start, ref length));

            int next = 0;
            Assert.Equal("HTTP/1.1 200 OK", Encoding.ASCII.GetString(PlatformNative.ReadLineBytesAt(data, 0, data.Length, ref next)));
            Assert.Equal(17, next);
            Assert.Equal("Content-Type: text/html", Encoding.ASCII.GetString(PlatformNative.ReadLineBytesAt(data, next, data.Length, ref next)));
            Assert.Equal(42, next);
            // a line not ended by CR LF within the bound is no line
            Assert.Null(PlatformNative.ReadLineBytesAt(data, 0, 16, ref next));

            fixed (byte* p = data)
            {
                next = 0;
                Assert.Equal(15, PlatformNative.ReadLineBytes(p, data.Length, ref next).Length);
                Assert.Equal(17, next);
            }
        }

        [Fact]
        public void MethodLengthIsZeroForUnknownMethods()
        {
            byte[] line = Bytes("GET / HTTP/1.1");
            Assert.Equal(3, PlatformNative.GetHttpMethodLength(ref line));
            line = Bytes("options * HTTP/1.1");
            Assert.Equal(7, PlatformNative.GetHttpMethodLength(ref line));
            foreach (string text in new[] { "GETS / HTTP/1.1", "TRACE / HTTP/1.1", "GET", "" })
            {
                line = Bytes(text);
                Assert.Equal(0, PlatformNative.GetHttpMethodLength(ref line));
            }
        }

        [Fact]
        public void HeadersSurviveParseAndSerialize()
        {
            byte[] data = Bytes(Head + "body");
            NameValueCollection headers = PlatformNative.ParseHeaderBytes(data);
            Assert.Equal(new[] { "Content-Type", "X-Tag" }, headers.AllKeys);
            Assert.Equal(new[] { "a b", "c" }, headers.GetValues("x-tag"));

            string expected = "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nX-Tag: a b\r\nX-Tag: c\r\n\r\n";
            Assert.Equal(expected, Encoding.ASCII.GetString(PlatformNative.SerializeHeaders(headers, Bytes("HTTP/1.1 200 OK"))));
            // a first line that brings its own CR LF does not get a second
            Assert.Equal(expected, Encoding.ASCII.GetString(PlatformNative.SerializeHeaders(headers, Bytes("HTTP/1.1 200 OK\r\n"))));
            Assert.Equal(expected.Substring(17), PlatformNative.SerializeHeadersToString(headers, ""));
            Assert.Equal("\r\n", PlatformNative.SerializeHeadersToString(new NameValueCollection(), ""));
        }

        [Fact]
        public void AddressesAreHostOrderNumbersAndRangesCoverTheirForms()
        {
            Assert.Equal("192.168.1.20", PlatformNative.UintToIPv4String(0xC0A80114));
            Assert.Equal(0xC0A80114L, PlatformNative.ParseIPv4ToLong("192.168.1.20"));
            Assert.True(PlatformNative.IsIpAddress("10.0.0.255"));
            foreach (string text in new[] { "10.0.0.256", "10.0.0", "10.0.0.1.2", "a.b.c.d", "::1" })
            {
                Assert.False(PlatformNative.IsIpAddress(text));
            }

            long start, end;
            Assert.True(PlatformNative.TryParseIpRange("10.1.2.3/16", out start, out end));
            Assert.Equal((0x0A010000L, 0x0A01FFFFL), (start, end));
            Assert.True(PlatformNative.TryParseIpRange("10.0.0.5-10.0.1.*", out start, out end));
            Assert.Equal((0x0A000005L, 0x0A0001FFL), (start, end));
            Assert.True(PlatformNative.TryParseIpRange("172.16.*", out start, out end));
            Assert.Equal((0xAC100000L, 0xAC10FFFFL), (start, end));
            Assert.True(PlatformNative.TryParseIpRange("*", out start, out end));
            Assert.Equal((0L, 0xFFFFFFFFL), (start, end));
            Assert.True(PlatformNative.TryParseIpRange(" 127.0.0.1 ", out start, out end));
            Assert.Equal((0x7F000001L, 0x7F000001L), (start, end));
            foreach (string text in new[] { "10.0.0.9-10.0.0.1", "10.0.0.0/33", "10.*.0.1", "", "x" })
            {
                Assert.False(PlatformNative.TryParseIpRange(text, out start, out end));
            }
        }
    }
}
