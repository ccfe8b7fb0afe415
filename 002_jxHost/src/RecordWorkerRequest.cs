using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Mono.Unix.Native;

namespace jxAspx
{
	// One request record as System.Web's worker request, answered on the record's descriptor, or
	// through its TLS session when it has one (the session stays the server's: it is neither shut
	// down nor freed here).
	// The record (the server's RecordBuffer): shorts at 0/2/4 = length of the data, length of its
	// request line, length of its header lines; at 512 the token, descriptor, TLS session, local
	// and remote address (host order), local and remote port, keep-alive requests left and the
	// keep-alive flag; at 640 a short length and the request line as the server rewrote it; the
	// data (request line, header lines, start of the body) from 2048.
	internal sealed unsafe class RecordWorkerRequest : SimpleWorkerRequest
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		// What System.Web sends for <%@ OutputCache Duration="N" %>: the server may cache the response N seconds.
		private static readonly Regex PublicMaxAge = new Regex(@"^public,\s*max-age=(\d+)$", RegexOptions.IgnoreCase);

		// Debian's soname: the server's dllmap for "libssl" covers its own assembly, not this one in a site's domain.
		[DllImport("libssl.so.3")]
		private static extern int SSL_read(IntPtr ssl, byte* buffer, int count);

		[DllImport("libssl.so.3")]
		private static extern int SSL_write(IntPtr ssl, byte* buffer, int count);

		[DllImport("libssl.so.3")]
		private static extern int SSL_get_error(IntPtr ssl, int result);

		private readonly AspxHost host;
		private readonly long record;
		internal readonly int Token;
		private readonly int descriptor;
		private readonly IntPtr session;
		private readonly uint localAddress;
		private readonly uint remoteAddress;
		private readonly int localPort;
		private readonly int remotePort;
		private bool keepAlive;
		private readonly string[] line;
		private readonly string[] known = new string[RequestHeaderMaximum];
		private readonly List<string[]> unknown = new List<string[]>();
		private readonly byte[] preloaded;

		private readonly StringBuilder head = new StringBuilder();
		private readonly MemoryStream output = new MemoryStream();
		private bool headSent;
		private bool ended;
		// Seconds of a cacheable response, and its bytes (head and body) as they went out.
		private int cacheSeconds;
		private MemoryStream cached;

		internal RecordWorkerRequest(AspxHost host, long record) : this(host, record, RequestLine((byte*)record))
		{
		}

		private RecordWorkerRequest(AspxHost host, long record, string[] line) : base(Page(line[1]), Query(line[1]), null)
		{
			this.host = host;
			this.record = record;
			this.line = line;
			byte* data = (byte*)record;
			byte* meta = data + 512;
			Token = *(int*)meta;
			descriptor = *(int*)(meta + 4);
			session = (IntPtr)(*(long*)(meta + 8));
			localAddress = *(uint*)(meta + 16);
			remoteAddress = *(uint*)(meta + 20);
			localPort = *(int*)(meta + 24);
			remotePort = *(int*)(meta + 28);
			keepAlive = *(int*)(meta + 36) == 1;

			int length = *(short*)data;
			int lineLength = *(short*)(data + 2);
			int headerLength = *(short*)(data + 4);
			foreach(string header in Latin1.GetString(data + 2048 + lineLength, headerLength).Split('\n'))
			{
				int colon = header.IndexOf(':');
				if(colon < 1)
				{
					continue;
				}
				string name = header.Substring(0, colon).Trim();
				string value = header.Substring(colon + 1).Trim();
				int index = GetKnownRequestHeaderIndex(name);
				if(index >= 0)
				{
					known[index] = value;
				}
				else
				{
					unknown.Add(new string[] { name, value });
				}
			}
			preloaded = new byte[Math.Max(0, length - lineLength - headerLength)];
			Marshal.Copy((IntPtr)(data + 2048 + lineLength + headerLength), preloaded, 0, preloaded.Length);
		}

		// Method, target and version: the rewritten line at 640 if the server wrote one, else the data's first line.
		private static string[] RequestLine(byte* data)
		{
			int rewritten = *(short*)(data + 640);
			string text = rewritten > 0 ? Encoding.ASCII.GetString(data + 642, rewritten) : Encoding.ASCII.GetString(data + 2048, *(short*)(data + 2));
			string[] parts = text.Trim().Split(' ');
			if(parts.Length != 3)
			{
				throw new HttpException(400, "Bad request line");
			}
			return parts;
		}

		// The target's path under the application's virtual path, decoded.
		private static string Page(string target)
		{
			int query = target.IndexOf('?');
			string path = Uri.UnescapeDataString(query < 0 ? target : target.Substring(0, query));
			string appPath = HttpRuntime.AppDomainAppVirtualPath;
			if(path.StartsWith(appPath, StringComparison.OrdinalIgnoreCase))
			{
				path = path.Substring(appPath.Length);
			}
			return path.TrimStart('/');
		}

		private static string Query(string target)
		{
			int query = target.IndexOf('?');
			return query < 0 ? "" : target.Substring(query + 1);
		}

		private static string Address(uint address)
		{
			return string.Format("{0}.{1}.{2}.{3}", address >> 24, (address >> 16) & 255, (address >> 8) & 255, address & 255);
		}

		public override string GetHttpVerbName() { return line[0]; }
		public override string GetHttpVersion() { return line[2]; }
		public override string GetRawUrl() { return line[1]; }
		public override string GetPathInfo() { return ""; }
		public override string GetLocalAddress() { return Address(localAddress); }
		public override int GetLocalPort() { return localPort; }
		public override string GetRemoteAddress() { return Address(remoteAddress); }
		public override int GetRemotePort() { return remotePort; }
		public override string GetKnownRequestHeader(int index) { return known[index]; }
		public override bool IsSecure() { return session != IntPtr.Zero; }

		// Request.Url's host: the Host header's name without its port, else the local address.
		public override string GetServerName()
		{
			string name = known[HeaderHost];
			if(string.IsNullOrEmpty(name))
			{
				return GetLocalAddress();
			}
			int colon = name.LastIndexOf(':');
			return colon > name.LastIndexOf(']') ? name.Substring(0, colon) : name;
		}

		public override string GetUnknownRequestHeader(string name)
		{
			foreach(string[] header in unknown)
			{
				if(string.Equals(header[0], name, StringComparison.OrdinalIgnoreCase))
				{
					return header[1];
				}
			}
			return null;
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			return unknown.ToArray();
		}

		public override byte[] GetPreloadedEntityBody()
		{
			return preloaded;
		}

		public override bool IsEntireEntityBodyIsPreloaded()
		{
			int contentLength;
			return !int.TryParse(known[HeaderContentLength], out contentLength) || preloaded.Length >= contentLength;
		}

		// The rest of the body, read from the descriptor.
		public override int ReadEntityBody(byte[] buffer, int size)
		{
			fixed(byte* p = buffer)
			{
				while(true)
				{
					long count = session != IntPtr.Zero ? SSL_read(session, p, size) : Syscall.recv(descriptor, p, (ulong)size, 0);
					if(count > 0 || !Wait(count, PollEvents.POLLIN))
					{
						return (int)Math.Max(count, 0);
					}
				}
			}
		}

		public override void SendStatus(int statusCode, string statusDescription)
		{
			head.Insert(0, string.Format("{0} {1} {2}\r\n", line[2], statusCode, statusDescription));
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			Match maxAge = string.Equals(name, "Cache-Control", StringComparison.OrdinalIgnoreCase) ? PublicMaxAge.Match(value) : Match.Empty;
			if(maxAge.Success)
			{
				cacheSeconds = int.Parse(maxAge.Groups[1].Value);
				cached = new MemoryStream();
			}
			head.Append(name).Append(": ").Append(value).Append("\r\n");
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			output.Write(data, 0, length);
		}

		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			using(FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				SendResponseFromStream(file, offset, length);
			}
		}

		public override void SendResponseFromFile(IntPtr handle, long offset, long length)
		{
			using(FileStream file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
			{
				SendResponseFromStream(file, offset, length);
			}
		}

		private void SendResponseFromStream(Stream file, long offset, long length)
		{
			file.Seek(offset, SeekOrigin.Begin);
			byte[] buffer = new byte[65536];
			for(int count; length > 0 && (count = file.Read(buffer, 0, (int)Math.Min(length, buffer.Length))) > 0; length -= count)
			{
				output.Write(buffer, 0, count);
			}
		}

		// The head goes out with the first flush, before any body bytes.
		public override void FlushResponse(bool finalFlush)
		{
			if(!host.Owns(record))
			{
				return;
			}
			if(!headSent)
			{
				headSent = true;
				byte[] headBytes = Latin1.GetBytes(head.Append("\r\n").ToString());
				Send(headBytes, headBytes.Length);
				if(cached != null)
				{
					cached.Write(headBytes, 0, headBytes.Length);
				}
			}
			Send(output.GetBuffer(), (int)output.Length);
			if(cached != null)
			{
				output.WriteTo(cached);
			}
			output.SetLength(0);
		}

		public override void CloseConnection()
		{
			keepAlive = false;
		}

		public override void EndOfRequest()
		{
			if(ended)
			{
				return;
			}
			ended = true;
			FlushResponse(true);
			if(host.Owns(record))
			{
				// The body is taken: a zeroed header (its first 64 bytes) keeps the server from
				// reading it as the start of the next request on a kept connection.
				for(int i = 0; i < 8; i++)
				{
					((long*)record)[i] = 0;
				}
				if(cached != null)
				{
					host.AddCacheData(Token, cacheSeconds, cached.ToArray());
				}
			}
			host.End(record, Token, keepAlive);
		}

		private void Send(byte[] data, int length)
		{
			fixed(byte* p = data)
			{
				for(int sent = 0; sent < length;)
				{
					long count = session != IntPtr.Zero ? SSL_write(session, p + sent, length - sent) : Syscall.send(descriptor, p + sent, (ulong)(length - sent), MessageFlags.MSG_NOSIGNAL);
					if(count > 0)
					{
						sent += (int)count;
					}
					else if(!Wait(count, PollEvents.POLLOUT))
					{
						// The peer is gone: the connection is not kept.
						keepAlive = false;
						return;
					}
				}
			}
		}

		// The descriptor may be non-blocking: after a failed call that would block (EAGAIN; on TLS,
		// SSL_get_error's want read 2 or want write 3) wait up to 30 s for it, and the caller retries
		// with the same pointer and length; false on an end or any other error.
		private bool Wait(long result, PollEvents events)
		{
			if(session != IntPtr.Zero)
			{
				int error = SSL_get_error(session, (int)result);
				if(error != 2 && error != 3)
				{
					return false;
				}
				events = error == 2 ? PollEvents.POLLIN : PollEvents.POLLOUT;
			}
			else
			{
				Errno error = Stdlib.GetLastError();
				if(result == 0 || (error != Errno.EAGAIN && error != Errno.EINTR))
				{
					return false;
				}
			}
			Pollfd[] wait = { new Pollfd { fd = descriptor, events = events } };
			int ready;
			// A signal (the runtime's own, for its collector) ends poll with EINTR: wait again.
			while((ready = Syscall.poll(wait, 30000)) < 0 && Stdlib.GetLastError() == Errno.EINTR)
			{
			}
			return ready > 0;
		}
	}
}
