using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using App.Native;

namespace FileServer
{
    /// <summary>
    /// The worker's own responses: status pages and the 200, 206 and 304 heads of static files.
    /// Heads follow FileResponder's header format: CRLF line ends, the Server line first, dates
    /// in RFC 1123 form (UTC), and a Connection line; where the caller gives the requests left on
    /// the connection, a Keep-Alive line names them. Status pages close the connection.
    /// </summary>
    internal static class ResponseFactory
    {
        public const string ServerHeader = "Server: " + ServerDefaults.ServerName + "/" + ServerDefaults.ServerVersion;

        public static string GetMimeType(string extension)
        {
            return MimeMapping.GetMimeMapping("file." + extension.TrimStart('.'));
        }

        public static byte[] CreateBadRequest(string message)
        {
            return Page("400 Bad Request", message, null, false);
        }

        public static byte[] CreateForbidden()
        {
            return Page("403 Forbidden", null, null, false);
        }

        public static byte[] CreateNotFound(string message)
        {
            return Page("404 Not Found", message, null, false);
        }

        public static byte[] CreateHeadNotFound(string path)
        {
            return Page("404 Not Found", path, null, true);
        }

        public static byte[] RangeNotSatisfiable()
        {
            return Page("416 Range Not Satisfiable", null, null, false);
        }

        public static byte[] CreateErrorResponse(string message = null)
        {
            return Page("500 Internal Server Error", message, null, false);
        }

        public static byte[] CreateServiceUnavailable(string message)
        {
            return Page("503 Service Unavailable", message, null, false);
        }

        public static byte[] CreateMovedPermanently(string location)
        {
            return Page("301 Moved Permanently", location, "Location: " + location + "\r\n", false);
        }

        public static byte[] CreateRedirect(string location)
        {
            return Page("302 Found", location, "Location: " + location + "\r\n", false);
        }

        public static byte[] CreateDefaultPage()
        {
            return Page("200 OK", ServerDefaults.ServerName + " " + ServerDefaults.ServerVersion, null, false);
        }

        public static byte[] CreateOptionsResponse(bool keepAlive)
        {
            return Encoding.ASCII.GetBytes(StatusLine("200 OK") + "Allow: GET, HEAD, POST, OPTIONS\r\nContent-Length: 0\r\n" + Connection(keepAlive, -1) + "\r\n");
        }

        public static byte[] CreateNotModified(string etag, DateTime lastModified, bool keepAlive, int keepAliveLeft)
        {
            return Encoding.ASCII.GetBytes(StatusLine("304 Not Modified") + Validators(etag, lastModified) + Connection(keepAlive, keepAliveLeft) + "\r\n");
        }

        public static byte[] CreateHeaders(string mime, long length, string etag, DateTime lastModified, bool keepAlive, bool gzip, List<string> extra)
        {
            return CreateHeaders(OkHead(mime, length, etag, lastModified, gzip), keepAlive, extra);
        }

        /// <summary>
        /// Completes a head made by OkHead (as the hot-file cache keeps it) with the Date,
        /// connection and extra lines, which change from one response to the next.
        /// </summary>
        public static byte[] CreateHeaders(string head, bool keepAlive, List<string> extra)
        {
            return Encoding.ASCII.GetBytes(head + "Date: " + DateTime.UtcNow.ToString("r") + "\r\n" + Connection(keepAlive, -1) + Lines(extra) + "\r\n");
        }

        public static string PartialContentHeader(string mime, long start, long end, long total, string etag, DateTime lastModified, bool keepAlive, int keepAliveLeft, List<string> extra)
        {
            return StatusLine("206 Partial Content") + "Accept-Ranges: bytes\r\nContent-Type: " + mime + "\r\nContent-Range: bytes " + start + "-" + end + "/" + total + "\r\nContent-Length: " + (end - start + 1L) + "\r\n"
                + Validators(etag, lastModified) + Connection(keepAlive, keepAliveLeft) + Lines(extra) + "\r\n";
        }

        /// <summary>
        /// The lines of a 200 head that stay the same for one file: all but Date, the connection
        /// lines and the extra lines.
        /// </summary>
        internal static string OkHead(string mime, long length, string etag, DateTime lastModified, bool gzip)
        {
            return "HTTP/1.1 200 OK\r\n" + ServerHeader + "\r\nAccept-Ranges: bytes\r\nContent-Type: " + mime + "\r\nContent-Length: " + length + "\r\n"
                + (gzip ? "Content-Encoding: gzip\r\n" : string.Empty) + Validators(etag, lastModified);
        }

        private static string StatusLine(string status)
        {
            return "HTTP/1.1 " + status + "\r\n" + ServerHeader + "\r\nDate: " + DateTime.UtcNow.ToString("r") + "\r\n";
        }

        private static string Validators(string etag, DateTime lastModified)
        {
            string lines = "Last-Modified: " + lastModified.ToUniversalTime().ToString("r") + "\r\n";
            return string.IsNullOrEmpty(etag) ? lines : "ETag: \"" + etag + "\"\r\n" + lines;
        }

        private static string Connection(bool keepAlive, int keepAliveLeft)
        {
            if (!keepAlive)
            {
                return "Connection: close\r\n";
            }

            return keepAliveLeft < 0 ? "Connection: keep-alive\r\n" : "Connection: keep-alive\r\nKeep-Alive: max=" + keepAliveLeft + "\r\n";
        }

        private static string Lines(List<string> extra)
        {
            StringBuilder lines = new StringBuilder();

            if (extra != null)
            {
                foreach (string line in extra)
                {
                    lines.Append(line.EndsWith("\n") ? line : line + "\r\n");
                }
            }

            return lines.ToString();
        }

        /// <summary>
        /// A small HTML page naming the status and, when given, the message (encoded); with
        /// headOnly the head alone, its Content-Length still that of the page.
        /// </summary>
        private static byte[] Page(string status, string message, string headers, bool headOnly)
        {
            string body = "<html><head><title>" + status + "</title></head><body><h1>" + status + "</h1>"
                + (string.IsNullOrEmpty(message) ? string.Empty : "<p>" + HttpUtility.HtmlEncode(message) + "</p>") + "</body></html>";
            string head = StatusLine(status) + headers + "Content-Type: text/html; charset=utf-8\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n";
            return Encoding.UTF8.GetBytes(headOnly ? head : head + body);
        }
    }
}
