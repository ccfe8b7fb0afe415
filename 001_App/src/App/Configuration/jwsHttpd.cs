/*
 * Bridges client connections to backend services in two ways: ProxySession turns one parsed HTTP
 * request into a FastCGI exchange, and RelaySession passes raw bytes between a client and a TCP
 * backend. ProxySession builds a parameter dictionary from the request context, acquires a
 * FastCgiConnection, and sends the BeginRequest, Params and Stdin records. It then receives
 * records through HandleResponse and writes them to a ResponseStream. Its state field makes
 * teardown happen once, while a reusable request buffer may instead be handed to
 * ConnectionManager. Packet frames and parses records with 8-byte headers on a socket, and
 * RelaySession uses HandshakeRewriter to insert forwarding headers into client data and replace a
 * header line in backend replies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using App.Native;
using Mono.Unix.Native;
using FileServer;
using App.Configuration;
using App.Resources;
namespace App.Configuration
{
	/// <summary>
	/// Owns one proxied request from Initialize until Release or the handoff of its buffer. It
	/// holds the client channel, the request buffer and, once the first record arrives, the
	/// ResponseStream that writes back to the client.
	/// </summary>
	internal sealed class ProxySession
	{
		private IoChannel channel;

		private ResponseStream responseStream;

		/// <summary>
		/// Shared counter behind NextSessionId, guarded by sessionIdLock.
		/// </summary>
		private static ushort nextSessionId = 1;

		private static readonly object sessionIdLock = new object();

		private readonly ushort sessionId;

		/// <summary>
		/// Body bytes still to forward to the backend. Initialize sets it from the request's length
		/// value, and BuildRequest decreases it as Stdin data is sent.
		/// </summary>
		private int contentLength;

		/// <summary>
		/// Request buffer owned by this session. Release frees it, or OnQueueClosed passes it to
		/// ConnectionManager.ServeConnection when its released flag allows reuse; either way the
		/// field ends up null.
		/// </summary>
		private NativeBuffer buffer;

		private readonly string host;

		private readonly string socketPath;

		private readonly int port;

		/// <summary>
		/// Set on the first OnQueueClosed call, so later close notifications are ignored.
		/// </summary>
		private bool queueClosed;

		/// <summary>
		/// Holds 0 while the session is live and 1 once Release has run or the buffer has been
		/// handed on. Release only acts on the 0 to 1 transition, so teardown happens at most once.
		/// </summary>
		private int state;

		private string documentRoot = StringDecoder.GetString3();

		private string physicalPath = StringDecoder.GetString3();

		private string scriptName = StringDecoder.GetString3();

		private string queryString = StringDecoder.GetString3();

		private readonly string method = StringDecoder.LookupString851();

		private readonly string protocol = StringDecoder.CachedText539();

		private string pathInfo = StringDecoder.GetString3();

		public ProxySession(string host, int port, string method, string protocol)
		{
			this.host = host;
			this.port = port;
			this.method = method;
			this.protocol = protocol;
			sessionId = NextSessionId();
		}

		public ProxySession(string socketPath, string method, string protocol)
		{
			this.socketPath = socketPath;
			this.method = method;
			this.protocol = protocol;
			sessionId = NextSessionId();
		}

		/// <summary>
		/// The CompareExchange writes only when state is -1, so here it just reads state, and
		/// Release runs only if the session was never torn down. Exceptions are swallowed because
		/// one escaping a finalizer would end the process.
		/// </summary>
		~ProxySession()
		{
			if (Interlocked.CompareExchange(ref state, 0, -1) != 0)
			{
				return;
			}

			try
			{
				Release();
			}
			catch (Exception)
			{
			}
		}

		internal ushort GetSessionId()
		{
			return sessionId;
		}

		/// <summary>
		/// Handles one record received from the backend for this session. Records that arrive after
		/// Release (state 1) are dropped. The ResponseStream is created on the first record with
		/// OnQueueClosed as its close callback, so every later record writes through that same
		/// stream.
		/// </summary>
		internal void HandleResponse(FastCgiConnection connection, Packet packet)
		{
			if (Interlocked.CompareExchange(ref state, 0, -1) == 1)
			{
				return;
			}

			if (responseStream == null)
			{
				responseStream = new ResponseStream(channel, buffer, protocol, new Action<WriteQueue>(OnQueueClosed));
			}

			if (packet.GetKind() == RecordType.EndRequest)
			{
				byte[] payload = packet.GetPayload();

				int appStatus = 0;
				ErrorCode protocolStatus = default(ErrorCode);
				// The EndRequest body carries a 4-byte application status and a 1-byte protocol
				// status. A nonzero application status or any protocol status other than
				// RequestComplete counts as a failure.
				ParseEndRequest(payload, ref appStatus, ref protocolStatus);
				if (protocolStatus != ErrorCode.RequestComplete || appStatus != 0)
				{
					Log(string.Format(StringDecoder.LookupString1100(), appStatus, protocolStatus));
					// Clearing released keeps OnQueueClosed from passing this buffer on for reuse,
					// so a failed exchange ends with Release.
					bool flag2 = buffer != null;
					if (flag2)
					{
						buffer.released = false;
					}

					// An error response can only be written while nothing has gone to the client
					// yet. Once headers are parsed or the stream is finished, the stream is just
					// closed.
					if (!responseStream.IsHeadersParsed() && !responseStream.IsFinished())
					{
						responseStream.Write(ResponseFactory.CreateErrorResponse());
					}

					responseStream.Close();
					return;
				}

				// A zero-length body write ends the response before the stream is closed.
				responseStream.WriteBody(null, 0);
				responseStream.Close();
				return;
			}

			if (packet.GetKind() == RecordType.Stdout)
			{
				// An empty Stdout record marks the end of the backend's output and carries nothing
				// to write.
				if (packet.GetPayloadLength() < 1)
				{
					return;
				}

				WriteResult writeResult = responseStream.WriteBody(packet.GetPayload(), packet.GetPayloadLength());
				if (writeResult == WriteResult.Failed || writeResult == WriteResult.Aborted)
				{
					// On Aborted, the buffer is marked not reusable and the backend is asked to
					// abort this session id. If that send throws, the stream is closed instead.
					if (writeResult == WriteResult.Aborted)
					{
						buffer.released = false;
						try
						{
							connection.SendAbortRequest(sessionId);
						}
						catch (Exception)
						{
							if (responseStream != null)
							{
								responseStream.Close();
							}
						}
					}
				}

				return;
			}
			else
			{
				if (packet.GetKind() != RecordType.Stderr)
				{
					// Any record kind other than EndRequest, Stdout or Stderr is logged and
					// otherwise ignored.
					Log(string.Format(StringDecoder.LookupString1102(), packet.GetKind()));
					return;
				}

				if (packet.GetPayloadLength() <= 0)
				{
					return;
				}

				// Stderr text is decoded with the platform default encoding and only logged; it is
				// never written to the client.
				Log(string.Format(StringDecoder.LookupString1101(), Encoding.Default.GetString(packet.GetPayload())));
				return;
			}
		}

		/// <summary>
		/// Ends the session early and marks the buffer not reusable. With no response started,
		/// everything is released at once; otherwise the stream is finished with an empty body
		/// write and closed.
		/// </summary>
		public void Abort()
		{
			bool flag = buffer != null;
			if (flag)
			{
				buffer.released = false;
			}

			bool flag2 = responseStream == null;
			if (flag2)
			{
				Release();
				return;
			}

			responseStream.WriteBody(null, 0);
			responseStream.Close();
		}

		/// <summary>
		/// Prepares the request from the pooled context and drives the whole exchange. It derives
		/// the paths, checks the body length, sends the request through BuildRequest and then calls
		/// ReadResponses on the connection. Any exception is turned into an error response or a
		/// release rather than passed to the caller.
		/// </summary>
		internal unsafe void Initialize(IoChannel channel, NativeBuffer requestBuffer, PooledContext context, string root)
		{
			pathInfo = context.PathInfo;
			scriptName = context.RequestPath;
			buffer = requestBuffer;
			bool flag = !string.IsNullOrEmpty(pathInfo);
			if (flag)
			{
				// scriptName drops the trailing pathInfo. For example, RequestPath "/app.php/a/b"
				// with PathInfo "/a/b" gives "/app.php".
				scriptName = scriptName.Substring(0, scriptName.Length - pathInfo.Length);
			}

			this.channel = channel;
			documentRoot = root;
			physicalPath = context.PhysicalPath;
			queryString = context.QueryString;
			// Trailing slashes are trimmed, so "/srv/www/" becomes "/srv/www".
			documentRoot = documentRoot.TrimEnd(new char[]
			{
				'/'
			});
			// For these three methods a body length is read from the request buffer. A missing or
			// empty value leaves 0, and text that does not parse becomes -1. Any negative result
			// releases the session without contacting the backend.
			if (method == StringDecoder.LookupString801() || method == StringDecoder.LookupString802() || method == StringDecoder.LookupString803())
			{
				int length = 0;
				string lengthText = RecordBuffer.ReadNamedValue(requestBuffer.GetHandle(), StringDecoder.LookupString1054());
				if (!string.IsNullOrEmpty(lengthText) && !int.TryParse(lengthText, out length))
				{
					length = -1;
				}

				if (length < 0)
				{
					Release();
					return;
				}

				contentLength = length;
			}

			try
			{
				NameValueCollection nameValueCollection = RecordBuffer.ReadParams(requestBuffer.GetHandle());
				byte[] body = null;
				bool flag5 = contentLength > 0;
				if (flag5)
				{
					// Body bytes already in the request buffer are taken here; BuildRequest reads
					// the rest from the channel.
					body = RecordBuffer.ReadRemainder(requestBuffer.GetHandle());
					RecordBuffer.ClearHeader(requestBuffer.GetHandle());
				}

				FastCgiConnection connection = BuildRequest(nameValueCollection, body);
				if (connection != null)
				{
					connection.ReadResponses();
				}
			}
			catch (Exception exc)
			{
				// On failure the buffer is never reused. If no response has started, an error
				// response is sent asynchronously and OnSendCompleted releases the session, or
				// Release runs at once if the send could not start. Otherwise the open stream is
				// finished and closed.
				Log(string.Format(StringDecoder.LookupString1103(), context.Host, exc.Message));
				try
				{
					buffer.released = false;
					bool flag7 = responseStream == null;
					if (flag7)
					{
						if (!SendExtensions.SendAsync(channel, ResponseFactory.CreateErrorResponse(), null, new CompletionCallback(OnSendCompleted)))
						{
							Release();
						}
					}
					else
					{
						responseStream.WriteBody(null, 0);
						responseStream.Close();
					}
				}
				catch
				{
					// If the error path itself throws, the session is released directly.
					Release();
				}
			}
		}

		/// <summary>
		/// A non-empty socketPath selects a path-based connection; otherwise host and port are
		/// used. Either acquire call is passed this session.
		/// </summary>
		private FastCgiConnection CreateConnection()
		{
			bool flag = !string.IsNullOrEmpty(socketPath);
			FastCgiConnection result;
			if (flag)
			{
				result = FastCgiConnection.AcquireByPath(socketPath, this);
			}
			else
			{
				result = FastCgiConnection.AcquireByEndpoint(host, port, this);
			}

			return result;
		}

		/// <summary>
		/// Builds the parameter set from fixed server values, the request paths and the client
		/// headers. It then opens the request on a backend connection and sends the parameters and
		/// the request body. An abort is sent instead of data when encoding fails, the body is too
		/// large, the client stalls or a read fails. Every path returns the connection used.
		/// </summary>
		public FastCgiConnection BuildRequest(NameValueCollection headers, byte[] body)
		{
			// The header named by LookupString797 is removed before the headers are copied, so it
			// never reaches the backend.
			bool flag = !string.IsNullOrEmpty((headers == null) ? string.Empty : headers[StringDecoder.LookupString797()]);
			if (flag)
			{
				headers.Remove(StringDecoder.LookupString797());
			}

			// Entries added here win over any header that maps to the same key, because duplicate
			// Adds below are swallowed.
			Dictionary<string, string> dictionary = new Dictionary<string, string>(50);
			dictionary.Add(StringDecoder.LookupString1104(), StringDecoder.LookupString1105());
			dictionary.Add(StringDecoder.LookupString1106(), protocol);
			dictionary.Add(StringDecoder.LookupString1107(), channel.LocalPort().ToString());
			dictionary.Add(StringDecoder.LookupString1108(), PlatformNative.UintToIPv4String(channel.LocalAddress()));
			dictionary.Add(StringDecoder.LookupString1109(), StringDecoder.LookupString912());
			dictionary.Add(StringDecoder.LookupString1110(), StringDecoder.LookupString1111());
			dictionary.Add(StringDecoder.LookupString1112(), documentRoot);
			dictionary.Add(StringDecoder.LookupString1113(), scriptName);
			dictionary.Add(StringDecoder.LookupString1114(), physicalPath);
			dictionary.Add(StringDecoder.LookupString1115(), method);
			dictionary.Add(StringDecoder.LookupString1116(), method);
			// The URI is scriptName plus pathInfo, with a separator and the query appended only
			// when a query exists. For example, "/app.php", "/a" and "x=1" give "/app.php/a", then
			// the separator, then "x=1".
			dictionary.Add(StringDecoder.LookupString1117(), string.IsNullOrEmpty(queryString) ? (scriptName + pathInfo) : (scriptName + pathInfo + StringDecoder.LookupString834() + queryString));
			bool flag2 = !string.IsNullOrEmpty(queryString);
			if (flag2)
			{
				dictionary.Add(StringDecoder.LookupString1118(), queryString);
			}

			dictionary.Add(StringDecoder.LookupString1119(), PlatformNative.UintToIPv4String(channel.RemoteAddress()));
			dictionary.Add(StringDecoder.LookupString1120(), channel.RemotePort().ToString());
			bool flag3 = !string.IsNullOrEmpty(pathInfo);
			if (flag3)
			{
				dictionary.Add(StringDecoder.LookupString1121(), pathInfo);
			}

			dictionary.Add(StringDecoder.LookupString1122(), StringDecoder.GetString272());
			bool flag4 = headers != null && headers.Count > 0;
			if (flag4)
			{
				foreach (string text in headers.Keys)
				{
					bool flag5 = !string.IsNullOrEmpty(text);
					if (flag5)
					{
						// Each header name gets a prefix, dashes become underscores and the whole
						// key is uppercased. For example, "Content-Type" becomes the uppercased
						// prefix followed by "CONTENT_TYPE".
						string text2 = (StringDecoder.LookupString1123() + text).Replace('-', '_').ToUpper();
						try
						{
							// Dictionary.Add throws on a duplicate key, so a header that collides
							// with an existing entry is dropped and the earlier value is kept.
							dictionary.Add(text2, headers[text]);
						}
						catch
						{
						}
					}
				}
			}

			// Two entries are copied to other keys when present. SetParam skips empty values, so
			// an empty source leaves the target as it was.
			bool flag7 = dictionary.ContainsKey(StringDecoder.kQ());
			if (flag7)
			{
				SetParam(dictionary, StringDecoder.kq(), dictionary[StringDecoder.kQ()]);
			}

			bool flag8 = dictionary.ContainsKey(StringDecoder.kR());
			if (flag8)
			{
				SetParam(dictionary, StringDecoder.kr(), dictionary[StringDecoder.kR()]);
			}

			// When this entry is non-empty, the text before its first ':' is trimmed and replaces
			// the value stored earlier under LookupString1109. For example, "example.org:8080"
			// gives "example.org".
			bool flag9 = dictionary.ContainsKey(StringDecoder.kS());
			if (flag9)
			{
				string text3 = dictionary[StringDecoder.kS()];
				bool flag10 = !string.IsNullOrEmpty(text3);
				if (flag10)
				{
					text3 = text3.Split(new char[]
					{
						':'
					}, StringSplitOptions.RemoveEmptyEntries)[0];
					dictionary[StringDecoder.LookupString1109()] = text3.Trim();
				}
			}

			// The entry under ks is removed before encoding; Remove does nothing when the key is
			// absent.
			dictionary.Remove(StringDecoder.ks());
			FastCgiConnection connection = CreateConnection();
			// Makes up to 10 attempts to begin the request, and each failed send acquires a fresh
			// connection for the next attempt.
			for (int j = 0; j < 10; j++)
			{
				try
				{
					connection.SendBeginRequest(sessionId);
				}
				catch
				{
					connection = CreateConnection();
					continue;
				}

				break;
			}

			// If EncodeDictionary returns null, the request is aborted instead of sending
			// parameters.
			byte[] encodedParams = NameValuePair.EncodeDictionary(dictionary);
			FastCgiConnection result;
			if (encodedParams == null)
			{
				connection.SendAbortRequest(sessionId);
				result = connection;
			}
			else
			{
				// All parameters go in a single record, so the encoded set must stay within 65535
				// bytes or the Packet constructor throws, which Initialize catches. The empty
				// Params record that follows ends the parameter stream.
				Packet record = new Packet(1, RecordType.Params, sessionId, encodedParams);
				connection.SendRecord(record);
				record = new Packet(1, RecordType.Params, sessionId, new byte[0]);
				connection.SendRecord(record);
				bool flag12 = contentLength < 1;
				if (flag12)
				{
					result = connection;
				}
				else
				{
					// Bodies larger than 209715200 bytes (200 × 1024 × 1024) are not forwarded;
					// the request is aborted instead.
					bool flag13 = contentLength > 209715200;
					if (flag13)
					{
						connection.SendAbortRequest(sessionId);
						result = connection;
					}
					else
					{
						// Body bytes already taken from the request buffer are sent first. For
						// example, a length of 100000 with 30000 bytes buffered leaves 70000 to
						// read below, as chunks of 65535 and then 4465.
						bool flag14 = body != null && body.Length != 0;
						if (flag14)
						{
							connection.SendStdinData(sessionId, body);
							contentLength -= body.Length;
							body = null;
							bool flag15 = contentLength < 1;
							if (flag15)
							{
								connection.SendEndOfStdin(sessionId);
								return connection;
							}
						}

						byte[] chunk = new byte[65535];
						bool firstPass = true;
						while (contentLength > 0)
						{
							// Before each read, the descriptor must become readable within the
							// 9000 timeout passed to WaitReadable, or the request is aborted. Only
							// the first read on a channel with a session skips this wait.
							if (channel.Session() == IntPtr.Zero || !firstPass)
							{
								bool flag18 = PosixApi.WaitReadable(channel.Descriptor(), 9000) <= 0;
								if (flag18)
								{
									connection.SendAbortRequest(sessionId);
									result = connection;
									return result;
								}
							}

							firstPass = false;
							int error = 0;
							int read = 0;
							int toRead = Math.Min(contentLength, 65535);
							// Channels without a session are read straight from the descriptor;
							// otherwise the read goes through the session handle.
							bool flag19 = channel.Session() == IntPtr.Zero;
							if (flag19)
							{
								read = PosixApi.Read(channel.Descriptor(), chunk, 0, toRead, ref error);
							}
							else
							{
								read = PosixApi.Read(channel.Session(), chunk, 0, toRead);
							}

							// A negative read aborts the request. A zero read sends nothing and
							// loops back to the readiness wait.
							if (read < 0)
							{
								connection.SendAbortRequest(sessionId);
								result = connection;
								return result;
							}

							if (read > 0)
							{
								connection.SendStdinChunk(sessionId, chunk, 0, read);
								contentLength -= read;
							}
						}

						// Signals the end of the body to the backend once every byte has been
						// forwarded.
						connection.SendEndOfStdin(sessionId);
						result = connection;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Close callback of the ResponseStream; it acts only once and never after Release. If the
		/// buffer is still flagged released and the queue is not closed, the buffer passes to
		/// ConnectionManager.ServeConnection. State is set to 1 first, so Release and the finalizer
		/// do nothing afterwards. Otherwise the session is released.
		/// </summary>
		private void OnQueueClosed(WriteQueue queue)
		{
			bool flag = queueClosed || Interlocked.CompareExchange(ref state, 0, -1) == 1;
			if (!flag)
			{
				queueClosed = true;
				bool flag2 = buffer != null && buffer.released && !queue.IsClosed();
				if (flag2)
				{
					Interlocked.Exchange(ref state, 1);
					ConnectionManager.ServeConnection(buffer);
					buffer = null;
				}
				else
				{
					Release();
				}
			}
		}

		/// <summary>
		/// Only the caller that moves state from 0 to 1 releases the channel, closes the response
		/// stream and frees the buffer. Any later call returns immediately.
		/// </summary>
		internal void Release()
		{
			bool flag = Interlocked.CompareExchange(ref state, 1, 0) == 1;
			if (!flag)
			{
				bool flag2 = channel != null;
				if (flag2)
				{
					channel.Release();
					channel = null;
				}

				bool flag3 = responseStream != null;
				if (flag3)
				{
					responseStream.Close();
				}

				bool flag4 = buffer != null;
				if (flag4)
				{
					buffer.Free();
					buffer = null;
				}
			}
		}

		/// <summary>
		/// Reads the 4-byte big-endian application status and the protocol status byte that follows
		/// it, so payload must hold at least 5 bytes. For example, bytes 00 00 01 02 give appStatus
		/// 258.
		/// </summary>
		private static void ParseEndRequest(byte[] payload, ref int appStatus, ref ErrorCode protocolStatus)
		{
			appStatus = 0;
			appStatus += payload[0] << 24;
			appStatus += payload[1] << 16;
			appStatus += payload[2] << 8;
			appStatus += payload[3];
			protocolStatus = (ErrorCode) payload[4];
		}

		/// <summary>
		/// Adds or overwrites key with value, and does nothing when either is null or empty.
		/// </summary>
		private static void SetParam(IDictionary<string, string> parameters, string key, string value)
		{
			bool flag = string.IsNullOrEmpty(value) || string.IsNullOrEmpty(key);
			if (!flag)
			{
				bool flag2 = parameters.ContainsKey(key);
				if (flag2)
				{
					parameters[key] = value;
				}
				else
				{
					parameters.Add(key, value);
				}
			}
		}

		/// <summary>
		/// Returns ids in the range 1..65525 under a lock shared by all sessions. The counter is
		/// advanced before it is read, so the first id handed out is 2. After 65525 it wraps: 65525
		/// + 1 = 65526 is over the limit, so 1 is returned.
		/// </summary>
		private static ushort NextSessionId()
		{
			lock (sessionIdLock)
			{
				nextSessionId += 1;
				if (nextSessionId > 65525)
				{
					nextSessionId = 1;
				}

				return nextSessionId;
			}
		}

		private static void Log(string message)
		{
			ServerHost.Log(message);
		}

		/// <summary>
		/// Completion of the asynchronous error response; the session is released whether or not
		/// the send succeeded.
		/// </summary>
		private void OnSendCompleted(IoChannel sender, object userState, bool success)
		{
			Release();
		}
	}

	/// <summary>
	/// One FastCGI record: an 8-byte header plus a payload, held as an offset and length into a
	/// byte array. It can be read from, or written to, a blocking socket.
	/// </summary>
	public struct Packet
	{
		private byte version;
		private RecordType kind;
		private ushort sessionId;
		private byte[] payload;
		private int payloadOffset;
		private ushort payloadLength;
		/// <summary>
		/// Scratch space for discarding padding. Its size, 255, is the largest value the padding
		/// byte can hold, and its contents are never read.
		/// </summary>
		private static byte[] paddingBuffer = new byte[255];

		/// <summary>
		/// The largest record size: header, maximal payload and maximal padding.
		/// </summary>
		public const int MaxFrameSize = 8 + 65535 + 255;

		/// <summary>
		/// The constant size of the fastcgi header.
		/// </summary>
		public const int HeaderSize = 8;

		/// <summary>
		/// Initializes a new instance of <see cref="Packet"/>, reading a record from a socket.
		/// </summary>
		/// <param name="socket">
		/// A <see cref="Socket"/> from which to read a record.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="socket"/> is <see langword="null"/>.
		/// </exception>
		public Packet(Socket socket)
		{
			this = new Packet();
			if (socket == null)
			{
				throw new ArgumentNullException(StringDecoder.LookupString920());
			}

			byte[] header = new byte[HeaderSize];
			ReceiveExactly(socket, header, HeaderSize);
			// Header layout: byte 0 is the version and byte 1 the record kind. Bytes 2-3 hold the
			// session id and bytes 4-5 the payload length, both big-endian. Byte 6 is the padding
			// length, and byte 7 is not read.
			version = header[0];
			kind = (RecordType)header[1];
			sessionId = ReadUInt16(header, 2);
			payloadLength = ReadUInt16(header, 4);
			byte padding = header[6];
			if (payloadLength > 0)
			{
				payload = new byte[payloadLength];
				ReceiveExactly(socket, payload, payloadLength);
			}

			// Padding is consumed so that the next read starts at the following record's header.
			if (padding > 0)
			{
				ReceiveExactly(socket, Packet.paddingBuffer, padding);
			}
		}

		/// <summary>
		/// Uses all of data as the payload; a length of -1 means the rest of the array from the
		/// offset.
		/// </summary>
		public Packet(byte version, RecordType kind, ushort sessionId, byte[] data)
			: this(version, kind, sessionId, data, 0, -1)
		{
		}

		/// <summary>
		/// Wraps data without copying it. A negative length takes everything from offset to the end
		/// of the array. Payloads over 65535 bytes are rejected because the length field is 16
		/// bits.
		/// </summary>
		public Packet(byte version, RecordType kind, ushort sessionId, byte[] data, int offset, int length)
		{
			bool flag = data == null;
			if (flag)
			{
				throw new ArgumentNullException(StringDecoder.kT());
			}

			bool flag2 = offset < 0 || offset > data.Length;
			if (flag2)
			{
				throw new ArgumentOutOfRangeException(StringDecoder.kt());
			}

			bool flag3 = length < 0;
			if (flag3)
			{
				length = data.Length - offset;
			}

			bool flag4 = length > 65535;
			if (flag4)
			{
				throw new ArgumentException(StringDecoder.kU(), StringDecoder.kT());
			}

			this.version = version;
			this.kind = kind;
			this.sessionId = sessionId;
			payload = data;
			payloadOffset = offset;
			payloadLength = (ushort)length;
		}

		public byte GetVersion()
		{
			return version;
		}

		public RecordType GetKind()
		{
			return kind;
		}

		public ushort GetSessionId()
		{
			return sessionId;
		}

		public ushort GetPayloadLength()
		{
			return payloadLength;
		}

		public void CopyPayloadTo(byte[] destination, int index)
		{
			bool flag = destination == null;
			if (flag)
			{
				throw new ArgumentNullException(StringDecoder.ku());
			}

			bool flag2 = payloadLength > destination.Length - index;
			if (flag2)
			{
				throw new ArgumentOutOfRangeException(StringDecoder.kV());
			}

			Array.Copy(payload, payloadOffset, destination, index, payloadLength);
		}

		/// <summary>
		/// Returns a new array holding a copy of the payload, so callers may keep or change it.
		/// </summary>
		public byte[] GetPayload()
		{
			byte[] array = new byte[payloadLength];
			Array.Copy(payload, payloadOffset, array, 0, payloadLength);
			return array;
		}

		public void Send(Socket socket)
		{
			// Padding rounds the record up to a multiple of 8 bytes. A 13-byte payload gets (8 -
			// 5) % 8 = 3 padding bytes for a 24-byte record, while a 16-byte payload gets none.
			byte b = (byte) ((8 - payloadLength % 8) % 8);
			int num = 8 + payloadLength + b;
			byte[] array = new byte[num];
			array[0] = version;
			array[1] = (byte) kind;
			array[2] = (byte) (sessionId >> 8);
			array[3] = (byte) (sessionId & 255);
			array[4] = (byte) (payloadLength >> 8);
			array[5] = (byte) (payloadLength & 255);
			array[6] = b;
			Array.Copy(payload, payloadOffset, array, 8, payloadLength);
			int i;
			for (i = 0; i < b; i++)
			{
				array[8 + payloadLength + i] = 0;
			}

			SendExactly(socket, array, num);
		}

		internal static ushort ReadUInt16(byte[] data, int index)
		{
			// Big-endian: bytes 0x01 0x02 give 258.
			return (ushort) ((data[index] << 8) + data[index + 1]);
		}

		/// <summary>
		/// Loops until exactly count bytes have arrived. A zero-byte receive means the peer closed,
		/// which is reported as ConnectionReset.
		/// </summary>
		private static void ReceiveExactly(Socket socket, byte[] data, int count)
		{
			bool flag = count <= 0;
			if (!flag)
			{
				for (int l = 0; l < count; )
				{
					int received = socket.Receive(data, l, count - l, SocketFlags.None);
					if (received == 0)
					{
						throw new SocketException((int) SocketError.ConnectionReset);
					}

					l += received;
				}
			}
		}

		/// <summary>
		/// Keeps sending until Send has reported count bytes in total.
		/// </summary>
		private static void SendExactly(Socket socket, byte[] data, int count)
		{
			bool flag = count <= 0;
			if (!flag)
			{
				for (int l = 0; l < count; l += socket.Send(data, l, count - l, SocketFlags.None))
				{
				}
			}
		}
	}

	/// <summary>
	/// Byte-level helpers for RelaySession. They recognise backend reply starts by their first
	/// bytes, replace one header line, and insert extra bytes just before the end of a header
	/// block.
	/// </summary>
	internal class HandshakeRewriter
	{
		/// <summary>
		/// Signatures are the first 8 (or 4) ASCII bytes of decoded strings, read as integers in
		/// native byte order, so a prefix check is a single integer compare.
		/// </summary>
		public static readonly long altSignature = ReadInt64(StringDecoder.LookupString804());

		public static readonly long signature = ReadInt64(StringDecoder.CachedText539());

		private static readonly int statusSignature = ReadInt32(StringDecoder.kv());

		private static readonly byte[] serverHeader = Encoding.ASCII.GetBytes(StringDecoder.kW());

		private const string ServerHeaderText = "Server: Quarino/5.8.2.16\r\n";

		private static unsafe long ReadInt64(string text)
		{
			fixed (byte* ptr = Encoding.ASCII.GetBytes(text))
			{
				return *(long*) ptr;
			}
		}

		private static unsafe int ReadInt32(string text)
		{
			fixed (byte* ptr = Encoding.ASCII.GetBytes(text))
			{
				return *(int*) ptr;
			}
		}

		/// <summary>
		/// Returns true only when at least 12 bytes are present, the first 8 equal signature and
		/// the next 4 equal statusSignature.
		/// </summary>
		public static unsafe bool HasSignature(byte[] data, int count)
		{
			bool flag = count < 12;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				fixed (byte* ptr = data)
				{
					bool flag2 = *(long*) ptr != HandshakeRewriter.signature;
					if (flag2)
					{
						return false;
					}

					bool flag3 = *(int*) (ptr + 8) != HandshakeRewriter.statusSignature;
					if (flag3)
					{
						return false;
					}
				}

				result = true;
			}

			return result;
		}

		/// <summary>
		/// Replaces one header line at the start of a backend reply with serverHeader. Data comes
		/// back unchanged in four cases: fewer than 25 bytes, first 8 bytes matching neither
		/// signature, a header end within the first 512 bytes below 19, or no matching line of at
		/// least 9 bytes.
		/// </summary>
		public static unsafe Tuple<byte[], int> RewriteHeader(byte[] data, int count)
		{
			bool flag = count < 25;
			Tuple<byte[], int> result;
			if (flag)
			{
				result = Tuple.Create<byte[], int>(data, count);
			}
			else
			{
				int num = 0;
				fixed (byte* ptr = data)
				{
					long value = *(long*) ptr;
					bool flag2 = value != HandshakeRewriter.signature && value != HandshakeRewriter.altSignature;
					if (flag2)
					{
						return Tuple.Create<byte[], int>(data, count);
					}

					num = PlatformNative.FindHeaderEndPtr(ptr, Math.Min(512, count), false);
					bool flag3 = num < 19;
					if (flag3)
					{
						return Tuple.Create<byte[], int>(data, count);
					}
				}

				int num2 = 0;
				int num3 = 0;
				bool flag4 = !PlatformNative.TryFindLine(data, StringDecoder.LookupString918(), 0, num, ref num2, ref num3) || num3 < 9;
				if (flag4)
				{
					result = Tuple.Create<byte[], int>(data, count);
				}
				else
				{
					byte[] array = HandshakeRewriter.serverHeader;
					// The new array is the prefix, then serverHeader, then everything after the
					// replaced line. For example, count 200, a line at 17 of length 20 and a
					// 30-byte header give 17 + 30 + 163 = 210 bytes.
					byte[] array2 = new byte[num2 + array.Length + (count - num2 - num3)];
					Buffer.BlockCopy(data, 0, array2, 0, num2);
					Buffer.BlockCopy(array, 0, array2, num2, array.Length);
					Buffer.BlockCopy(data, num2 + num3, array2, num2 + array.Length, count - num3 - num2);
					result = Tuple.Create<byte[], int>(array2, array2.Length);
				}
			}

			return result;
		}

		/// <summary>
		/// Inserts extra two bytes before the header end that FindHeaderEndFrom finds within the
		/// first 4096 bytes, shifting the rest right. Returns null for null input, fewer than 15
		/// bytes, or a header end below 15. data is reused in place when count plus extra fits;
		/// otherwise a new array of exactly that size is made.
		/// </summary>
		public static Tuple<byte[], int> InjectBytes(byte[] data, int count, byte[] extra)
		{
			bool flag = data == null || count < 15 || extra == null;
			Tuple<byte[], int> result;
			if (flag)
			{
				result = null;
			}
			else
			{
				int num = PlatformNative.FindHeaderEndFrom(data, Math.Min(4096, count), false);
				bool flag2 = num < 15;
				if (flag2)
				{
					result = null;
				}
				else
				{
					byte[] array = null;
					bool flag3 = count + extra.Length <= data.Length;
					if (flag3)
					{
						array = data;
					}
					else
					{
						array = new byte[count + extra.Length];
						Buffer.BlockCopy(data, 0, array, 0, count);
					}

					// The tail from num - 2 is saved before extra overwrites it. For example,
					// count 100, num 60 and 40 extra bytes save 42 bytes from index 58, write
					// extra at 58..97, move the tail to 98..139 and report 140.
					byte[] array2 = new byte[count - num + 2];
					Buffer.BlockCopy(array, num - 2, array2, 0, array2.Length);
					Buffer.BlockCopy(extra, 0, array, num - 2, extra.Length);
					Buffer.BlockCopy(array2, 0, array, num - 2 + extra.Length, array2.Length);
					result = Tuple.Create<byte[], int>(array, count + extra.Length);
				}
			}

			return result;
		}
	}

	/// <summary>
	/// Relays a raw connection between a client and one of several backend ports. Each side has a
	/// read callback that re-arms itself after every chunk, plus a WriteQueue on a duplicated
	/// descriptor for output. Any error or idle timeout sets closed and flushes both queues.
	/// </summary>
	internal class RelaySession
	{
		private IoChannel clientChannel;

		private IoChannel backendChannel;

		private bool closed;

		private WriteQueue backendQueue;

		private WriteQueue clientQueue;

		/// <summary>
		/// Round-robin counter shared by all relay sessions.
		/// </summary>
		private static ulong connectionCounter;

		private byte[] forwardedHeaders;

		/// <summary>
		/// Set by each backend read, so the next client chunk gets forwardedHeaders inserted.
		/// </summary>
		private bool injectPending;

		/// <summary>
		/// Time in seconds of the last chunk moved in either direction. A zero-byte read after more
		/// than 120 seconds of quiet closes the relay.
		/// </summary>
		private long lastActivity = Clock.Seconds;

		/// <summary>
		/// Set by each client read, so the next backend chunk is checked and has its header
		/// rewritten.
		/// </summary>
		private bool awaitingResponse;

		/// <summary>
		/// Cleared once a backend chunk matches HasSignature; after that, neither header insertion
		/// nor rewriting happens for this session.
		/// </summary>
		private bool rewriteEnabled = true;

		private const int BackendBufferSize = 24576;

		private const int ClientBufferSize = 8192;

		/// <summary>
		/// Advances the counter before taking it modulo count. For example, with 3 ports, a counter
		/// moving to 4 gives index 1.
		/// </summary>
		private static int NextIndex(int count)
		{
			RelaySession.connectionCounter += 1UL;
			return (int) (RelaySession.connectionCounter % (ulong) count);
		}

		/// <summary>
		/// Tries each port once in round-robin order starting from NextIndex, with a 2000 connect
		/// timeout each. For example, start 1 of 3 tries ports[1], ports[2], then ports[0]. Nagle
		/// is disabled on the first connection that succeeds. Throws SocketException 11001 if none
		/// connects.
		/// </summary>
		public RelaySession(int[] ports)
		{
			int descriptor = 0;
			int index = RelaySession.NextIndex(ports.Length);
			for (int end = index + ports.Length; index < end; index++)
			{
				int port = ports[index % ports.Length];
				descriptor = PosixApi.ConnectWithTimeout(StringDecoder.GetString341(), port, 2000);
				if (descriptor >= 1)
				{
					PosixApi.SetNoDelay(descriptor, true);
					break;
				}
			}

			if (descriptor < 1)
			{
				throw new SocketException(11001);
			}

			backendChannel = new IoChannel(descriptor);
		}

		/// <summary>
		/// Sends the client's first bytes to the backend with forwarding headers inserted, then
		/// arms a read on both sides. Both descriptors are duplicated, so each WriteQueue owns a
		/// descriptor that its close callback releases, separate from the channel used for reading.
		/// </summary>
		public void Start(IoChannel client, byte[] data)
		{
			bool flag = backendChannel == null;
			if (flag)
			{
				throw new Exception();
			}

			clientChannel = client;
			string text = PlatformNative.UintToIPv4String(client.RemoteAddress());
			string text2 = text + StringDecoder.LookupString809() + client.RemotePort().ToString();
			string text3 = (client.Session() != IntPtr.Zero) ? StringDecoder.kw() : StringDecoder.LookupString978();
			StringBuilder stringBuilder = new StringBuilder();
			// Builds three forwarding header lines: the client address, the address with its port,
			// and a value chosen by whether the client channel has a session.
			stringBuilder.AppendFormat(StringDecoder.kX(), text);
			stringBuilder.AppendFormat(StringDecoder.kx(), text2);
			stringBuilder.AppendFormat(StringDecoder.kY(), text3);
			forwardedHeaders = Encoding.ASCII.GetBytes(stringBuilder.ToString());
			// count equals data.Length here, so any non-empty extra cannot fit in place, and
			// InjectBytes returns a new array of exact length. That is why Enqueue can send the
			// whole array. A null result keeps the original data.
			Tuple<byte[], int> tuple = HandshakeRewriter.InjectBytes(data, data.Length, forwardedHeaders);
			bool flag2 = tuple != null;
			if (flag2)
			{
				data = tuple.Item1;
			}

			// injectPending starts false because the headers were just inserted. awaitingResponse
			// makes the first backend chunk a rewrite candidate.
			injectPending = false;
			awaitingResponse = true;
			int backendDescriptor = Syscall.dup(backendChannel.Descriptor());
			if (backendDescriptor == -1)
			{
				throw new Exception();
			}

			IoChannel backendDup = new IoChannel(backendDescriptor);
			int clientDescriptor = Syscall.dup(clientChannel.Descriptor());
			if (clientDescriptor == -1)
			{
				throw new Exception();
			}

			IoChannel clientDup = new IoChannel(clientDescriptor, clientChannel.Session(), clientChannel.RemoteAddress(), clientChannel.RemotePort());
			backendQueue = new WriteQueue(backendDup, new Action<WriteQueue>(OnBackendQueueClosed));
			clientQueue = new WriteQueue(clientDup, new Action<WriteQueue>(OnClientQueueClosed));
			// If the backend refuses the first write, the relay ends before any read is armed.
			bool flag5 = !backendQueue.Enqueue(data);
			if (flag5)
			{
				closed = true;
				clientQueue.Flush();
				backendQueue.Flush();
				throw new Exception(StringDecoder.ky());
			}

			// The same array is passed as both the buffer and the callback state, so the callback
			// can reach the bytes that were read.
			byte[] buffer = new byte[24576];
			bool flag6 = !BufferSendExtensions.ReadWithCallback(backendChannel, buffer, 0, 24576, buffer, new Action<IoChannel, int, object>(OnBackendRead));
			if (flag6)
			{
				closed = true;
				backendQueue.Flush();
				clientQueue.Flush();
			}
			else
			{
				buffer = new byte[8192];
				bool flag7 = !BufferSendExtensions.ReadWithCallback(clientChannel, buffer, 0, 8192, buffer, new Action<IoChannel, int, object>(OnClientRead));
				if (flag7)
				{
					closed = true;
					backendQueue.Flush();
					clientQueue.Flush();
				}
			}
		}

		/// <summary>
		/// Client read callback. A count of -1, a closed relay, a released channel or an idle zero
		/// read closes both sides; any other zero read re-arms with the same buffer. Data goes to
		/// the backend queue, with forwardedHeaders inserted if a backend reply has arrived since
		/// the last insertion. A new 8192-byte buffer is then armed, since the filled one was
		/// passed to the queue.
		/// </summary>
		private void OnClientRead(IoChannel channel, int count, object state)
		{
			awaitingResponse = true;
			bool flag = count == -1 || closed || backendChannel == null || clientChannel == null || (count == 0 && Clock.Seconds - lastActivity > 120L);
			if (flag)
			{
				closed = true;
				backendQueue.Flush();
				clientQueue.Flush();
			}
			else
			{
				byte[] array = state as byte[];
				bool flag2 = count == 0;
				if (flag2)
				{
					int offset = 0;
					int num = array.Length;
					object userState = array;
					bool flag3 = !BufferSendExtensions.ReadWithCallback(channel, array, offset, num, userState, new Action<IoChannel, int, object>(OnClientRead));
					if (flag3)
					{
						closed = true;
						backendQueue.Flush();
						clientQueue.Flush();
					}
				}
				else
				{
					lastActivity = Clock.Seconds;
					bool flag4 = injectPending && rewriteEnabled;
					if (flag4)
					{
						injectPending = false;
						Tuple<byte[], int> tuple = HandshakeRewriter.InjectBytes(array, count, forwardedHeaders);
						bool flag5 = tuple != null;
						if (flag5)
						{
							array = tuple.Item1;
							count = tuple.Item2;
						}
					}

					bool flag6 = !backendQueue.Enqueue(array, 0, count);
					if (flag6)
					{
						closed = true;
						backendQueue.Flush();
						clientQueue.Flush();
					}
					else
					{
						byte[] array2 = new byte[8192];
						bool flag7 = !BufferSendExtensions.ReadWithCallback(channel, array2, 0, 8192, array2, new Action<IoChannel, int, object>(OnClientRead));
						if (flag7)
						{
							closed = true;
							backendQueue.Flush();
							clientQueue.Flush();
						}
					}
				}
			}
		}

		/// <summary>
		/// Backend read callback, mirroring OnClientRead. The first chunk after client data is
		/// checked: a HasSignature match turns rewriting off for the rest of the session, but that
		/// chunk still goes through RewriteHeader before it is queued to the client. Each new read
		/// uses a fresh 24576-byte buffer.
		/// </summary>
		private void OnBackendRead(IoChannel channel, int count, object state)
		{
			injectPending = true;
			bool flag = count == -1 || clientChannel == null || backendChannel == null || closed || (count == 0 && Clock.Seconds - lastActivity > 120L);
			if (flag)
			{
				closed = true;
				clientQueue.Flush();
				backendQueue.Flush();
			}
			else
			{
				byte[] array = state as byte[];
				bool flag2 = count == 0;
				if (flag2)
				{
					int offset = 0;
					int num = array.Length;
					object userState = array;
					bool flag3 = !BufferSendExtensions.ReadWithCallback(channel, array, offset, num, userState, new Action<IoChannel, int, object>(OnBackendRead));
					if (flag3)
					{
						closed = true;
						backendQueue.Flush();
						clientQueue.Flush();
					}
				}
				else
				{
					lastActivity = Clock.Seconds;
					bool flag4 = awaitingResponse && rewriteEnabled;
					if (flag4)
					{
						awaitingResponse = false;
						bool flag5 = HandshakeRewriter.HasSignature(array, count);
						if (flag5)
						{
							rewriteEnabled = false;
						}

						Tuple<byte[], int> tuple = HandshakeRewriter.RewriteHeader(array, count);
						array = tuple.Item1;
						count = tuple.Item2;
					}

					bool flag6 = !clientQueue.Enqueue(array, 0, count);
					if (flag6)
					{
						closed = true;
						clientQueue.Flush();
						backendQueue.Flush();
					}
					else
					{
						byte[] array2 = new byte[24576];
						bool flag7 = !BufferSendExtensions.ReadWithCallback(channel, array2, 0, 24576, array2, new Action<IoChannel, int, object>(OnBackendRead));
						if (flag7)
						{
							closed = true;
							clientQueue.Flush();
							backendQueue.Flush();
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only when the queue reports closed or the relay is already closed. A closed queue
		/// marks the relay closed, and then the backend channel and the queue's duplicate are
		/// released.
		/// </summary>
		private void OnBackendQueueClosed(WriteQueue queue)
		{
			bool flag = queue.IsClosed();
			bool flag2 = flag || closed;
			if (flag2)
			{
				if (flag)
				{
					closed = true;
				}

				bool flag3 = backendChannel != null;
				if (flag3)
				{
					backendChannel.Release();
					backendChannel = null;
				}

				queue.Channel().Release();
			}
		}

		/// <summary>
		/// Client counterpart of OnBackendQueueClosed, releasing the client channel and then the
		/// queue's duplicate.
		/// </summary>
		private void OnClientQueueClosed(WriteQueue queue)
		{
			bool flag = queue.IsClosed() || closed;
			if (flag)
			{
				bool flag2 = !closed;
				if (flag2)
				{
					closed = true;
				}

				bool flag3 = clientChannel != null;
				if (flag3)
				{
					clientChannel.Release();
					clientChannel = null;
					// The client's release freed the TLS session that the duplicate shares.
					queue.Channel().SetSession(IntPtr.Zero);
				}

				queue.Channel().Release();
			}
		}
	}
}
