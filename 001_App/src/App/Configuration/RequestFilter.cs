/*
 * Per-site request filter built from a SiteConfig. The constructor turns config text into redirect
 * rules, bypass prefixes, default documents, regex rewrite rules, address ranges and location
 * rules. At request time IsEngineMatch scores how well a port, host, path and address fit this
 * site, Rewrite applies regex rewrites, TryResolvePath maps the request path to a physical file
 * and memoizes it, and IsBlocked screens path, query and header text and memoizes the verdict. The
 * page engine is attached through Engine under a reader-writer lock, which also rebuilds the
 * page-extension list and the upload limit. The two shared caches are emptied wholesale once they
 * pass 50000 entries.
 */
using App.Native;
using App.Resources;
using FileServer;
using jxHost;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace App.Configuration
{
	internal sealed class RequestFilter
	{
		/// <summary>
		/// One source-to-target redirect parsed from a config alias line; the constructor keeps
		/// RedirectStatus at 301 or 302.
		/// </summary>
		public class RedirectRule
		{
			public string Source;

			public string Target;

			public int RedirectStatus = 301;
		}

		/// <summary>
		/// Native request entry point built from the engine's function pointer; cleared to null
		/// when Engine is set to null.
		/// </summary>
		public Action<long> ProcessRequest;

		/// <summary>
		/// Parallel arrays: entry i of rewritePatterns, rewriteTargets and rewriteIgnoreCase
		/// together form one rewrite rule. All three stay null when the config has no rewrite
		/// lines.
		/// </summary>
		private readonly string[] rewritePatterns;

		private readonly string[] rewriteTargets;

		private readonly bool[] rewriteIgnoreCase;

		/// <summary>
		/// Inclusive Start..End ranges built once by BuildRanges and read by IsOutsideRanges.
		/// </summary>
		private readonly ByteRange[] allowedRanges;

		/// <summary>
		/// Prefixes that IsBypassed tests case-insensitively; the constructor fills them from the
		/// site root and Config.RawEntries.
		/// </summary>
		private readonly ArrayList bypassPrefixes = new ArrayList();

		/// <summary>
		/// File names ResolveFile tries in order when a request maps to a directory; the first one
		/// that exists wins.
		/// </summary>
		private readonly string[] defaultDocuments;

		/// <summary>
		/// Searched in insertion order by FindLocationRule.
		/// </summary>
		private readonly List<LocationRule> locationRules = new List<LocationRule>();

		private IAspxEngine engine;

		/// <summary>
		/// Extensions handled by the page engine: PlatformNative.PageExtensions plus Config.Tags,
		/// extended by the engine's AspxExtFromWebconfig list while an engine is attached.
		/// </summary>
		private readonly List<string> aspxExtensions = new List<string>();

		/// <summary>
		/// Replaced in the constructor by a file path under the physical root; LoadCachedFile reads
		/// it.
		/// </summary>
		private readonly string cachedFilePath = StringDecoder.GetString3();

		/// <summary>
		/// The Engine setter changes engine, ProcessRequest, HostKey, the extension list and
		/// UploadLimit together under the write lock; the getter takes the read lock.
		/// </summary>
		private readonly ReaderWriterLockSlim engineLock = new ReaderWriterLockSlim();

		/// <summary>
		/// Extensions CheckBlocked lets through early, before the blocked-extension test, when its
		/// first argument equals one specific value.
		/// </summary>
		private static readonly string[] staticExtensions = new string[]
		{
			StringDecoder.CachedText677(),
			StringDecoder.CachedText679(),
			StringDecoder.CachedText675(),
			StringDecoder.CachedText686(),
			StringDecoder.CachedText549(),
			StringDecoder.CachedText547(),
			StringDecoder.CachedText654(),
			StringDecoder.CachedText700(),
			StringDecoder.CachedText658(),
			StringDecoder.CachedText580(),
			StringDecoder.CachedText623(),
			StringDecoder.CachedText625(),
			StringDecoder.CachedText559(),
			StringDecoder.CachedText609(),
			StringDecoder.CachedText565()
		};

		/// <summary>
		/// Extensions CheckBlocked rejects, compared exactly with PlatformNative.GetFileExtension
		/// of the lowercased path.
		/// </summary>
		private static readonly string[] blockedExtensions = new string[]
		{
			StringDecoder.GetString27(),
			StringDecoder.LookupString1046(),
			StringDecoder.GetString28(),
			StringDecoder.GetString67(),
			StringDecoder.GetString68(),
			StringDecoder.GetString69(),
			StringDecoder.GetString70()
		};

		/// <summary>
		/// Handles queued by AddPendingHandles and drained in one batch by TakePendingHandles; the
		/// list itself is the lock object.
		/// </summary>
		private readonly IList<IntPtr> pendingHandles = new List<IntPtr>();

		/// <summary>
		/// Created on the first usable alias line; stays null when no alias line splits into at
		/// least two parts.
		/// </summary>
		private readonly IList<RedirectRule> redirects;

		/// <summary>
		/// Results of TryResolvePath keyed by the request path; guarded by lock(this).
		/// </summary>
		private readonly Dictionary<string, CachedPath> pathCache = new Dictionary<string, CachedPath>();

		/// <summary>
		/// One resolution result; IsDirectory is the out flag ResolveFile sets when a default
		/// document exists but the directory path lacks its trailing separator.
		/// </summary>
		private struct CachedPath
		{
			public string VirtualPath;

			public string PhysicalPath;

			public string Suffix;

			public bool IsDirectory;
		}

		/// <summary>
		/// Clock.Milliseconds of the last disk read in LoadCachedFile; calls within 1000 ms of it
		/// reuse cachedFileBytes.
		/// </summary>
		private long cachedFileTime;

		private byte[] cachedFileBytes;

		/// <summary>
		/// CheckBlocked verdicts keyed by all four of its inputs; pre-sized to 20000 entries and
		/// cleared past 50000.
		/// </summary>
		private readonly Dictionary<string, bool> allowCache = new Dictionary<string, bool>(20000);

		private readonly ReaderWriterLockSlim allowCacheLock = new ReaderWriterLockSlim();

		private readonly object cachedFileLock = new object();

		/// <summary>
		/// Inclusive numeric range: both Start and End count as inside.
		/// </summary>
		private struct ByteRange
		{
			public long Start;

			public long End;
		}

		/// <summary>
		/// Copies and empties the queue in one locked step, so every handle is handed out once.
		/// Returns null rather than an empty list when nothing is queued, so callers must check for
		/// null.
		/// </summary>
		public IList<IntPtr> TakePendingHandles()
		{
			IList<IntPtr> result;
			lock (this.pendingHandles)
			{
				if (this.pendingHandles.Count < 1)
				{
					result = null;
				}
				else
				{
					List<IntPtr> list = this.pendingHandles.ToList<IntPtr>();
					this.pendingHandles.Clear();
					result = list;
				}
			}
			return result;
		}

		/// <summary>
		/// Null or empty lists return before the lock is taken.
		/// </summary>
		public void AddPendingHandles(List<IntPtr> l)
		{
			if (l == null || l.Count < 1)
			{
				return;
			}
			lock (this.pendingHandles)
			{
				foreach (var current in l)
				{
					this.pendingHandles.Add(current);
				}
			}
		}

		/// <summary>
		/// Setting null detaches the engine and zeroes HostKey; setting an engine wires up the
		/// native entry point, rebuilds the extension list, recomputes UploadLimit from
		/// MaxRequestLength and merges in the engine's own extensions.
		/// </summary>
		public IAspxEngine Engine
		{
			get
			{
				this.engineLock.EnterReadLock();
				IAspxEngine result;
				try
				{
					result = this.engine;
				}
				finally
				{
					this.engineLock.ExitReadLock();
				}
				return result;
			}
			set
			{
				this.engineLock.EnterWriteLock();
				try
				{
					if (value == null)
					{
						this.ProcessRequest = null;
						this.engine = null;
						this.HostKey = 0;
					}
					else
					{
						this.HostKey = value.HostKey;
						this.engine = value;
						this.ProcessRequest = (Action<long>)Marshal.GetDelegateForFunctionPointer(value.GetAspProcessFunction(), typeof(Action)).Clone();
						// RebuildExtensions resets the list, so the engine's extensions must be
						// merged after it, as below.
						this.RebuildExtensions();
						this.SetUploadLimit(this.engine.MaxRequestLength);
						ArrayList aspxExtFromWebconfig = value.AspxExtFromWebconfig;
						if (aspxExtFromWebconfig == null)
						{
							// The return still runs the finally block, so the write lock is
							// released.
							return;
						}
						foreach (string text in aspxExtFromWebconfig)
						{
							// Merged case-insensitively, unlike RebuildExtensions, which compares
							// case-sensitively.
							if (!this.aspxExtensions.Contains(text, StringComparer.InvariantCultureIgnoreCase))
							{
								this.aspxExtensions.Add(text);
							}
						}
					}
				}
				finally
				{
					this.engineLock.ExitWriteLock();
				}
			}
		}

		/// <summary>
		/// Copied from the attached engine; 0 while no engine is attached.
		/// </summary>
		public int HostKey { get; private set; }

		/// <summary>
		/// Byte count computed by SetUploadLimit; 0 until an engine is attached.
		/// </summary>
		public int UploadLimit { get; private set; }

		/// <summary>
		/// Clamps a kilobyte count to 4096..102400 and stores it in bytes: 2048 gives 4194304, 8192
		/// gives 8388608, 200000 gives 104857600. The upper clamp runs before the multiplication,
		/// so it cannot overflow.
		/// </summary>
		private void SetUploadLimit(int kilobytes)
		{
			if (kilobytes < 4096)
			{
				this.UploadLimit = 4194304;
				return;
			}
			if (kilobytes > 102400)
			{
				this.UploadLimit = 104857600;
				return;
			}
			this.UploadLimit = kilobytes * 1024;
		}

		/// <summary>
		/// Lowercases the extension first, so a null argument throws. True for a fixed set of
		/// extensions, for any extension once the engine list holds either of the two values
		/// IsEngineMatch treats as match-any hosts, or when the list holds this extension in any
		/// case.
		/// </summary>
		public bool IsProtectedName(string extension)
		{
			extension = extension.ToLower();
			if (extension == StringDecoder.GetString37() || extension == StringDecoder.GetString20() || extension == StringDecoder.GetString21() || extension == StringDecoder.GetString22() || extension == StringDecoder.GetString23())
			{
				return true;
			}
			if (this.aspxExtensions.Contains(StringDecoder.GetString347()) || this.aspxExtensions.Contains(StringDecoder.LookupString948()))
			{
				return true;
			}
			if (this.aspxExtensions.Contains(extension, StringComparer.InvariantCultureIgnoreCase))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first route in Config.Routes whose Patterns contain the extension; on false
		/// the route argument is left as it was.
		/// </summary>
		public bool TryFindMapping(string extension, ref SiteConfig.Route route)
		{
			if (string.IsNullOrEmpty(extension))
			{
				return false;
			}
			if (this.Config.Routes == null || this.Config.Routes.Count < 1)
			{
				return false;
			}
			foreach (SiteConfig.Route current in this.Config.Routes)
			{
				if (current.Patterns.Contains(extension))
				{
					route = current;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Config is assigned first because RebuildExtensions, called last, reads Config.Tags.
		/// </summary>
		public RequestFilter(SiteConfig l)
		{
			this.Config = l;
			this.AppNameValue = l.FileName;
			this.SiteRootValue = l.BasePath;
			this.PhysicalRootValue = l.RootDirectory;
			this.cachedFilePath = Path.Combine(this.PhysicalRootValue, StringDecoder.LookupString949());
			this.AllowCompression = l.AllowCompression;
			if (l.Aliases != null && l.Aliases.Count > 0)
			{
				foreach (string current in l.Aliases)
				{
					// Each alias line is source and target, optionally followed by a status, split
					// on commas or spaces. With 'a b 302' the status is 302; a missing or
					// unparsable status or any code other than 302 becomes 301. Lines with fewer
					// than two parts are skipped.
					string[] array = current.Split(new char[]
					{
						',',
						' '
					});
					if (array.Length > 1)
					{
						RedirectRule rule = new RedirectRule();
						rule.Source = array[0];
						rule.Target = array[1];
						int num = 301;
						if (array.Length > 2 && !int.TryParse(array[2], out num))
						{
							num = 301;
						}
						if (num != 301 && num != 302)
						{
							num = 301;
						}
						rule.RedirectStatus = num;
						if (this.redirects == null)
						{
							this.redirects = new List<RedirectRule>();
						}
						this.redirects.Add(rule);
					}
				}
			}
			// Drops one trailing '/' so the prefixes below are the root followed by a suffix.
			// BasePath must be non-empty or the index throws.
			string text = this.SiteRootValue;
			if (text[text.Length - 1] == '/')
			{
				text = text.Substring(0, text.Length - 1);
			}
			this.bypassPrefixes.Add(text + StringDecoder.LookupString950());
			this.bypassPrefixes.Add(text + StringDecoder.LookupString951());
			this.bypassPrefixes.Add(text + StringDecoder.LookupString952());
			this.bypassPrefixes.Add(text + StringDecoder.LookupString953());
			ArrayList list = l.RawEntries;
			if (list != null)
			{
				foreach (string current2 in list)
				{
					// Each raw entry is formatted under the root and gets the separator appended
					// when its last character is not '/'.
					string text2 = string.Format(StringDecoder.LookupString954(), text, current2);
					if (text2[text2.Length - 1] != '/')
					{
						text2 += StringDecoder.GetString16();
					}
					this.bypassPrefixes.Add(text2);
				}
			}
			// Without configured Includes a built-in list of twenty default document names is
			// used.
			if (l.Includes == null)
			{
				this.defaultDocuments = new string[]
				{
					StringDecoder.LookupString955(),
					StringDecoder.LookupString956(),
					StringDecoder.LookupString957(),
					StringDecoder.LookupString958(),
					StringDecoder.LookupString959(),
					StringDecoder.LookupString960(),
					StringDecoder.LookupString961(),
					StringDecoder.LookupString962(),
					StringDecoder.LookupString963(),
					StringDecoder.LookupString964(),
					StringDecoder.LookupString965(),
					StringDecoder.LookupString966(),
					StringDecoder.LookupString967(),
					StringDecoder.LookupString968(),
					StringDecoder.LookupString969(),
					StringDecoder.LookupString970(),
					StringDecoder.LookupString971(),
					StringDecoder.LookupString972(),
					StringDecoder.LookupString973(),
					StringDecoder.LookupString974()
				};
			}
			else
			{
				this.defaultDocuments = l.Includes;
			}
			if (l.ExtraHeaders != null && l.ExtraHeaders.Length != 0)
			{
				// Each rewrite line must split into exactly two space-separated tokens, pattern
				// then replacement. Any other count stores the GetString3 value in both slots for
				// that index.
				this.rewritePatterns = new string[l.ExtraHeaders.Length];
				this.rewriteTargets = new string[l.ExtraHeaders.Length];
				this.rewriteIgnoreCase = new bool[l.ExtraHeaders.Length];
				for (int i = 0; i < l.ExtraHeaders.Length; i++)
				{
					text = l.ExtraHeaders[i];
					string[] array2 = text.Split(new char[]
					{
						' '
					}, StringSplitOptions.RemoveEmptyEntries);
					if (array2.Length != 2)
					{
						this.rewriteTargets[i] = StringDecoder.GetString3();
						this.rewritePatterns[i] = StringDecoder.GetString3();
					}
					else
					{
						this.rewriteIgnoreCase[i] = false;
						// A pattern ending in a two-character marker is matched
						// case-insensitively, and the marker is cut off before the pattern is
						// stored.
						if (array2[0].EndsWith(StringDecoder.LookupString975()))
						{
							this.rewriteIgnoreCase[i] = true;
							array2[0] = array2[0].Substring(0, array2[0].Length - 2);
						}
						this.rewritePatterns[i] = array2[0];
						this.rewriteTargets[i] = array2[1];
					}
				}
			}
			// Ranges allowed by Config.Roots with Config.Ignores removed.
			this.allowedRanges = RequestFilter.BuildRanges(l.Roots, l.Ignores);
			if (l.Excludes != null)
			{
				foreach (string current3 in l.Excludes)
				{
					// Entries UpstreamParser returns null for are dropped.
					LocationRule rule = UpstreamParser.ParseUpstreamList(current3);
					if (rule != null)
					{
						this.locationRules.Add(rule);
					}
				}
			}
			// A certificate and key pair sets up a TLS server context. A failure is logged with
			// the site's file name, and construction continues.
			if (!string.IsNullOrEmpty(l.CertificateFile) && !string.IsNullOrEmpty(l.PrivateKeyFile))
			{
				try
				{
					OpenSslNative.CreateServerContext(l.CertificateFile, l.PrivateKeyFile, l.Protocols, l.Hosts, l.CipherList);
				}
				catch (Exception ex)
				{
					ServerHost.Log(StringDecoder.LookupString976() + l.FileName + StringDecoder.LookupString977() + ex.Message);
				}
			}
			this.RebuildExtensions();
		}

		/// <summary>
		/// Turns include specs l into inclusive ranges, then cuts exclusion specs m out of them.
		/// With no includes a single default spec is used, and specs TryParseIpRange rejects are
		/// skipped.
		/// </summary>
		private static ByteRange[] BuildRanges(string[] l, string[] m)
		{
			if (l == null || l.Length < 1)
			{
				l = new string[]
				{
					StringDecoder.GetString347()
				};
			}
			List<ByteRange> list = new List<ByteRange>();
			for (int i = 0; i < l.Length; i++)
			{
				long a = 0L;
				long a2 = 0L;
				if (PlatformNative.TryParseIpRange(l[i], out a, out a2))
				{
					// A new range strictly inside an existing one splits that range around it, and
					// the new range is still added. For example 1..100 then 40..60 gives 1..39,
					// 61..100 and 40..60. Only the first enclosing range is split.
					for (int j = 0; j < list.Count; j++)
					{
						if (a > list[j].Start && a2 < list[j].End)
						{
							long num = list[j].Start;
							long num2 = list[j].End;
							list.RemoveAt(j);
							list.Add(new ByteRange
							{
								Start = num,
								End = a - 1L
							});
							list.Add(new ByteRange
							{
								Start = a2 + 1L,
								End = num2
							});
							break;
						}
					}
					list.Add(new ByteRange
					{
						Start = a,
						End = a2
					});
				}
			}
			if (m == null || m.Length < 1)
			{
				return list.ToArray();
			}
			// Upper halves of split ranges are gathered here and appended after the loop, so the
			// inner loop never revisits them. Only exclusions strictly inside a range or equal to
			// a whole range change the list: excluding 40..60 from 1..100 leaves 1..39 and
			// 61..100.
			List<ByteRange> list2 = new List<ByteRange>();
			string[] array = m;
			for (int k = 0; k < array.Length; k++)
			{
				string value = array[k];
				long a = 0L;
				long a2 = 0L;
				if (PlatformNative.TryParseIpRange(value, out a, out a2))
				{
					for (int j = 0; j < list.Count; j++)
					{
						ByteRange range = list[j];
						if (a > range.Start && a2 < range.End)
						{
							ByteRange item = new ByteRange
							{
								Start = range.Start,
								End = a - 1L
							};
							list[j] = item;
							ByteRange item2 = new ByteRange
							{
								Start = a2 + 1L,
								End = range.End
							};
							list2.Add(item2);
						}
						else
						{
							if (a == range.Start && a2 == range.End)
							{
								list.RemoveAt(j);
								// Stepping back keeps j on the element that moved into the removed
								// slot.
								j--;
							}
						}
					}
				}
			}
			if (list2.Count > 0)
			{
				foreach (ByteRange current in list2)
				{
					list.Add(current);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Resets the extension list to the platform's page extensions followed by Config.Tags and
		/// skips exact duplicates.
		/// </summary>
		private void RebuildExtensions()
		{
			this.aspxExtensions.Clear();
			foreach (string current in PlatformNative.PageExtensions)
			{
				if (!this.aspxExtensions.Contains(current))
				{
					this.aspxExtensions.Add(current);
				}
			}
			if (this.Config.Tags != null)
			{
				foreach (string current2 in this.Config.Tags)
				{
					if (!this.aspxExtensions.Contains(current2))
					{
						this.aspxExtensions.Add(current2);
					}
				}
			}
		}

		/// <summary>
		/// With no prefixes nothing is bypassed, yet a null or empty path counts as bypassed.
		/// Backslashes become '/' before the case-insensitive prefix test.
		/// </summary>
		public bool IsBypassed(string path)
		{
			if (this.bypassPrefixes.Count < 1)
			{
				return false;
			}
			if (string.IsNullOrEmpty(path))
			{
				return true;
			}
			path = path.Replace('\\', '/');
			foreach (string text in this.bypassPrefixes)
			{
				if (path.StartsWith(text, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		public bool AllowCompression { get; private set; }

		public SiteConfig Config { get; private set; }

		public long Address
		{
			get
			{
				return this.Config.Address;
			}
		}

		public int IsEngineMatch(string hostName, string path, int port, long address)
		{
			if (this.Config.Port != port)
			{
				return 0;
			}
			// Strict sites match only on port 443.
			if (this.Config.Strict && port != 443)
			{
				return 0;
			}
			int num = 0;
			if (this.Config.Address != 0L)
			{
				if (address != this.Config.Address)
				{
					return 0;
				}
				num += 10000;
			}
			string[] array = this.Config.Hosts;
			if (array == null || array.Length == 0 || array.Contains(StringDecoder.GetString347()) || array.Contains(StringDecoder.LookupString948()))
			{
				num += 10;
			}
			else
			{
				int num2 = 0;
				if (string.IsNullOrEmpty(hostName))
				{
					// Without a host name, the address's IPv4 text, or a fixed value when the
					// address is below 1, is matched against the host patterns.
					hostName = ((address < 1L) ? StringDecoder.GetString341() : PlatformNative.UintToIPv4String((uint)address));
				}
				if ((num2 = this.MatchHostScore(hostName)) == 0)
				{
					return 0;
				}
				num += num2;
			}
			if (this.SiteRootValue == StringDecoder.GetString16())
			{
				return num;
			}
			// A blank path is replaced with the value tested next, which makes it fail for a
			// non-root site.
			if (string.IsNullOrEmpty(path) || path.Trim() == StringDecoder.GetString3())
			{
				path = StringDecoder.GetString16();
			}
			if (path == StringDecoder.GetString16())
			{
				return 0;
			}
			if (path[path.Length - 1] != '/')
			{
				path += StringDecoder.GetString16();
			}
			if (path.StartsWith(this.SiteRootValue, StringComparison.OrdinalIgnoreCase))
			{
				return num + this.SiteRootValue.Length;
			}
			return 0;
		}

		/// <summary>
		/// Best score over every configured host pattern; 0 means none matched.
		/// </summary>
		private int MatchHostScore(string hostName)
		{
			int num = 0;
			string[] array = this.Config.Hosts;
			for (int i = 0; i < array.Length; i++)
			{
				string pattern = array[i];
				int num2 = RequestFilter.MatchHost(pattern, hostName);
				if (num2 > num)
				{
					num = num2;
				}
			}
			return num;
		}

		/// <summary>
		/// A case-insensitive exact match scores 10000 plus the host length. A '*.' pattern of at
		/// least three characters scores 5000 plus twice the host length when the host is longer
		/// than the suffix and ends with it: '*.example.com' against 'a.example.com' gives 5000+26
		/// = 5026, while 'example.com' is shorter than the pattern and scores 0.
		/// </summary>
		private static int MatchHost(string pattern, string hostName)
		{
			if (string.IsNullOrEmpty(hostName) || pattern.Length > hostName.Length)
			{
				return 0;
			}
			if (pattern == StringDecoder.LookupString912())
			{
				pattern = StringDecoder.GetString341();
			}
			if (string.Equals(pattern, hostName, StringComparison.OrdinalIgnoreCase))
			{
				return 10000 + hostName.Length;
			}
			if (pattern.Length < 3 || pattern[0] != '*' || pattern[1] != '.')
			{
				return 0;
			}
			string text = pattern.Substring(1);
			if (text.Length < hostName.Length && hostName.EndsWith(text, StringComparison.OrdinalIgnoreCase))
			{
				return 5000 + hostName.Length * 2;
			}
			return 0;
		}

		/// <summary>
		/// Fills Path, PhysicalPath and PathInfo on the context and sets m from
		/// CachedPath.IsDirectory. Cached entries are used first; otherwise path-info splitting is
		/// tried before plain file and default-document resolution. Returns true only when a
		/// physical path was found. Lookup and store take the lock separately, so two threads may
		/// resolve the same path and the later store wins.
		/// </summary>
		public bool TryResolvePath(ref PooledContext l, ref bool m)
		{
			m = false;
			if (string.IsNullOrEmpty(l.RequestPath))
			{
				return false;
			}
			CachedPath j;
			bool cached;
			lock (this)
			{
				cached = this.pathCache.TryGetValue(l.RequestPath, out j);
			}
			if (cached)
			{
				m = j.IsDirectory;
				l.PhysicalPath = j.PhysicalPath;
				l.Path = j.VirtualPath;
				l.PathInfo = j.Suffix;
				return !string.IsNullOrEmpty(j.PhysicalPath);
			}
			j = default(CachedPath);
			if (this.TryResolvePathInfo(ref l))
			{
				j.VirtualPath = l.Path;
				j.PhysicalPath = l.PhysicalPath;
				j.IsDirectory = false;
				j.Suffix = l.PathInfo;
			}
			else
			{
				this.ResolveFile(l.RequestPath, out j.PhysicalPath, out j.VirtualPath, out j.IsDirectory);
				// Neither a file nor a directory: return without caching, so the lookup runs again
				// on the next request.
				if (string.IsNullOrEmpty(j.PhysicalPath) && !j.IsDirectory)
				{
					return false;
				}
			}
			lock (this)
			{
				// The cache is emptied wholesale rather than evicting entries once it holds more
				// than 50000.
				if (this.pathCache.Count > 50000)
				{
					this.pathCache.Clear();
				}
				this.pathCache[l.RequestPath] = j;
			}
			m = j.IsDirectory;
			l.PathInfo = j.Suffix;
			l.Path = j.VirtualPath;
			l.PhysicalPath = j.PhysicalPath;
			return !string.IsNullOrEmpty(j.PhysicalPath);
		}

		/// <summary>
		/// Removes the cached resolution for this request path so the next TryResolvePath goes back
		/// to disk.
		/// </summary>
		public void ForgetPath(PooledContext l)
		{
			lock (this)
			{
				if (this.pathCache.ContainsKey(l.RequestPath))
				{
					this.pathCache.Remove(l.RequestPath);
				}
			}
		}

		/// <summary>
		/// Splits paths such as '/a.x/b.y/c'. It runs only when a '/' follows the last '.', then
		/// walks dots from right to left and tries the prefix up to the next '/' as a file under
		/// the physical root: first '/a.x/b.y' with PathInfo '/c', then '/a.x' with PathInfo
		/// '/b.y/c'. The first existing file wins.
		/// </summary>
		private bool TryResolvePathInfo(ref PooledContext l)
		{
			int num = l.RequestPath.LastIndexOf('.');
			if (num < 0 || l.RequestPath.IndexOf('/', num) < 0)
			{
				return false;
			}
			bool flag = false;
			string text = l.RequestPath;
			if (text.IndexOf('%') != -1)
			{
				text = HttpUtility.UrlDecode(text, Encoding.UTF8);
			}
			string text2 = this.MapToDisk(text, ref flag);
			// If the whole decoded path is a directory, the decoded form is written back to
			// RequestPath, which TryResolvePath then uses as its cache key, and plain resolution
			// takes over.
			if (flag)
			{
				l.RequestPath = text;
				return false;
			}
			int num2 = text.LastIndexOf('.');
			while (num2 > 0)
			{
				int num3 = text.IndexOf('/', num2);
				if (num3 < 0)
				{
					break;
				}
				string text3 = text.Substring(0, num3);
				text2 = this.MapToDisk(text3, ref flag);
				if (flag)
				{
					return false;
				}
				// The StartsWith test keeps matches inside the physical root after GetFullPath has
				// collapsed any '..' segments.
				if (text2.StartsWith(this.PhysicalRootValue, StringComparison.Ordinal) && File.Exists(text2))
				{
					l.PhysicalPath = text2;
					l.Path = text3;
					l.PathInfo = text.Substring(num3);
					return true;
				}
				num2 = text.LastIndexOf('.', num2 - 1);
			}
			return false;
		}

		/// <summary>
		/// URL-decodes and normalizes l and maps it to disk. If the result leaves the physical
		/// root, all outputs keep their initial values. For a directory it tries defaultDocuments
		/// in order: when the physical path lacks a trailing separator it only sets w, otherwise it
		/// returns that document's physical and virtual paths. Otherwise an existing plain file is
		/// returned as is.
		/// </summary>
		private void ResolveFile(string l, out string m, out string q, out bool w)
		{
			q = StringDecoder.GetString3();
			m = StringDecoder.GetString3();
			w = false;
			bool flag = false;
			if (l.IndexOf('%') != -1)
			{
				l = HttpUtility.UrlDecode(l, Encoding.UTF8);
			}
			l = l.Replace(StringDecoder.LookupString812(), StringDecoder.GetString16());
			string text = this.MapToDisk(l, ref flag);
			if (!text.StartsWith(this.PhysicalRootValue))
			{
				return;
			}
			if (flag)
			{
				string[] array = this.defaultDocuments;
				for (int i = 0; i < array.Length; i++)
				{
					string path = array[i];
					string text2 = Path.Combine(text, path);
					if (File.Exists(text2))
					{
						if (text[text.Length - 1] != Path.DirectorySeparatorChar)
						{
							w = true;
						}
						else
						{
							m = text2;
							q = l + StringDecoder.GetString16() + path;
							q = q.Replace(StringDecoder.GetString13(), StringDecoder.GetString16());
						}
						return;
					}
				}
			}
			if (File.Exists(text))
			{
				q = l;
				m = text;
				w = false;
				return;
			}
		}

		/// <summary>
		/// Walks the rules in order. A path equal to a rule's Target returns false at once. A path
		/// equal to Source sets y to the rule's status and builds x. A target without one leading
		/// prefix first gets one of two prefixes chosen by w. Then m is appended, and q through a
		/// format string when non-empty.
		/// </summary>
		public bool TryRedirect(string l, string m, string q, bool w, ref string x, ref int y)
		{
			if (this.redirects == null || this.redirects.Count < 1)
			{
				return false;
			}
			foreach (RedirectRule current in this.redirects)
			{
				if (l == current.Target)
				{
					return false;
				}
				if (l == current.Source)
				{
					y = current.RedirectStatus;
					StringBuilder stringBuilder = new StringBuilder();
					if (!current.Target.StartsWith(StringDecoder.LookupString978(), StringComparison.OrdinalIgnoreCase))
					{
						if (w)
						{
							stringBuilder.Append(StringDecoder.LookupString979());
						}
						else
						{
							stringBuilder.Append(StringDecoder.LookupString808());
						}
					}
					stringBuilder.Append(current.Target);
					stringBuilder.Append(m);
					if (!string.IsNullOrEmpty(q))
					{
						stringBuilder.AppendFormat(StringDecoder.LookupString980(), q);
					}
					x = stringBuilder.ToString();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets m when the result is an existing directory. The site root, with or without its
		/// trailing character, maps directly to PhysicalRootValue. Otherwise the first
		/// SiteRootValue.Length characters are dropped by position, one leading '/' is removed, and
		/// the rest is combined with the physical root and normalized by Path.GetFullPath. l must
		/// be non-empty.
		/// </summary>
		public string MapToDisk(string l, ref bool m)
		{
			if (string.Compare(l, this.SiteRootValue, true) == 0)
			{
				m = true;
				return this.PhysicalRootValue;
			}
			if (l[l.Length - 1] != '/' && l.Length + 1 == this.SiteRootValue.Length && string.Compare(l + StringDecoder.GetString16(), this.SiteRootValue, true) == 0)
			{
				m = true;
				return this.PhysicalRootValue;
			}
			string str = StringDecoder.GetString3();
			int length = this.SiteRootValue.Length;
			if (length >= l.Length)
			{
				str = string.Empty;
			}
			else
			{
				str = l.Substring(length);
				if (str[0] == '/')
				{
					str = str.Substring(1);
				}
			}
			string text = string.Empty;
			try
			{
				text = Path.Combine(this.PhysicalRootValue, str);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			text = Path.GetFullPath(text);
			m = Directory.Exists(text);
			return text;
		}

		/// <summary>
		/// Path mirrors RequestPath unless a rewrite applies. On a rewrite the result is split at
		/// the first '?' when that index is above 0 into Path and QueryString, and RequestPath
		/// follows the new Path.
		/// </summary>
		public void Rewrite(ref PooledContext l)
		{
			string text = l.RequestPath;
			l.Path = l.RequestPath;
			if (!string.IsNullOrEmpty(l.QueryString))
			{
				text = text + StringDecoder.LookupString834() + l.QueryString;
			}
			string text2 = StringDecoder.GetString3();
			if (this.TryRewrite(text, out text2))
			{
				int num = text2.IndexOf('?');
				if (num > 0)
				{
					l.Path = text2.Substring(0, num);
					l.QueryString = text2.Substring(num + 1);
				}
				else
				{
					l.Path = text2;
					l.QueryString = StringDecoder.GetString3();
				}
				l.RequestPath = l.Path;
			}
		}

		/// <summary>
		/// Configured rules are tried in order, and the first match's replacement is returned. When
		/// none match, or none exist, two built-in regex rewrites are tried, but only if l contains
		/// a marker at index 1 or later.
		/// </summary>
		private bool TryRewrite(string l, out string m)
		{
			m = l;
			if (this.rewritePatterns == null || this.rewritePatterns.Length == 0)
			{
				if (l.IndexOf(StringDecoder.LookupString981()) <= 0)
				{
					return false;
				}
			}
			else
			{
				string text = StringDecoder.GetString3();
				string text2 = StringDecoder.GetString3();
				bool flag = false;
				for (int i = 0; i < this.rewritePatterns.Length; i++)
				{
					text = this.rewritePatterns[i];
					text2 = this.rewriteTargets[i];
					flag = this.rewriteIgnoreCase[i];
					if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(text2))
					{
						if (!flag)
						{
							if (Regex.IsMatch(l, text))
							{
								m = Regex.Replace(l, text, text2, RegexOptions.Compiled);
								return true;
							}
						}
						else
						{
							if (Regex.IsMatch(l, text, RegexOptions.IgnoreCase))
							{
								m = Regex.Replace(l, text, text2, RegexOptions.IgnoreCase | RegexOptions.Compiled);
								return true;
							}
						}
					}
				}
				if (l.IndexOf(StringDecoder.LookupString981()) < 1)
				{
					return false;
				}
			}
			if (Regex.IsMatch(l, StringDecoder.LookupString982()))
			{
				m = Regex.Replace(l, StringDecoder.LookupString982(), StringDecoder.LookupString983());
				return true;
			}
			if (Regex.IsMatch(l, StringDecoder.LookupString984()))
			{
				m = Regex.Replace(l, StringDecoder.LookupString984(), StringDecoder.LookupString985());
				return true;
			}
			return false;
		}

		public string ConfigPath
		{
			get
			{
				return this.Config.Label;
			}
		}

		/// <summary>
		/// Resolves Config.Label like a request path and returns the physical file it maps to, or
		/// the GetString3 value when Label is empty.
		/// </summary>
		public string GetConfigDirectory(string l)
		{
			string text = this.Config.Label;
			if (string.IsNullOrEmpty(text))
			{
				return StringDecoder.GetString3();
			}
			string virtualPath;
			string text2;
			bool flag;
			this.ResolveFile(text, out text2, out virtualPath, out flag);
			return text2;
		}

		public string AppNameValue { get; private set; }

		public string SiteRootValue { get; private set; }

		public string PhysicalRootValue { get; private set; }

		/// <summary>
		/// Picks the first rule whose Prefix starts l, or starts l with the separator appended when
		/// l lacks one, and whose Tags are set. Rules with null Tags are passed over. If any tag of
		/// the picked rule, trimmed and lowercased, equals one reserved value, null is returned
		/// instead of looking further.
		/// </summary>
		public LocationRule FindLocationRule(string l)
		{
			if (this.locationRules == null || this.locationRules.Count < 1)
			{
				return null;
			}
			bool flag = l.EndsWith(StringDecoder.GetString16());
			foreach (LocationRule current in this.locationRules)
			{
				if (l.StartsWith(current.Prefix) || (!flag && (l + StringDecoder.GetString16()).StartsWith(current.Prefix)))
				{
					if (current.Tags != null)
					{
						bool flag2 = false;
						string[] tags = current.Tags;
						for (int i = 0; i < tags.Length; i++)
						{
							string text = tags[i];
							if (text.Trim().ToLower() == StringDecoder.LookupString986())
							{
								flag2 = true;
								break;
							}
						}
						if (flag2)
						{
							return null;
						}
						return current;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Memoizes CheckBlocked for each combination of its four arguments. A hit needs only the
		/// read lock. On a miss the check runs without a lock, and if the write lock is not free
		/// within 200 ms the verdict is returned without being cached.
		/// </summary>
		public bool IsBlocked(string l, string m, string q, string w)
		{
			string key = string.Format(StringDecoder.LookupString987(), l, m, q, w);
			this.allowCacheLock.EnterReadLock();
			bool result;
			if (this.allowCache.TryGetValue(key, out result))
			{
				this.allowCacheLock.ExitReadLock();
				return result;
			}
			this.allowCacheLock.ExitReadLock();
			result = this.CheckBlocked(l, m, q, w);
			if (!this.allowCacheLock.TryEnterWriteLock(200))
			{
				return result;
			}
			// Another thread may have stored this key between the read and write locks.
			if (!this.allowCache.ContainsKey(key))
			{
				if (this.allowCache.Count > 50000)
				{
					this.allowCache.Clear();
				}
				this.allowCache[key] = result;
			}
			this.allowCacheLock.ExitWriteLock();
			return result;
		}

		/// <summary>
		/// Returns true to block. A leading '~' is dropped from m, which must be non-empty, and
		/// paths outside the site root are blocked. The rest is lowercased, URL-decoded and tested
		/// against fixed regexes, substrings, endings and blockedExtensions; staticExtensions let
		/// some extensions through early for one value of l. The header text w, and on Recursive
		/// sites a query of five or more characters, are screened last.
		/// </summary>
		private bool CheckBlocked(string l, string m, string q, string w)
		{
			string text = this.SiteRootValue;
			if (m[0] == '~')
			{
				m = m.Substring(1);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = StringDecoder.GetString16();
			}
			if (!m.StartsWith(text, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			// Starting one character before the root's end keeps its final character: '/app/x'
			// under root '/app/' becomes '/x'.
			m = m.Substring(text.Length - 1);
			if (m[0] != '/')
			{
				m = StringDecoder.GetString16() + m;
			}
			m = m.ToLower();
			if (m.IndexOf('%') != -1)
			{
				m = HttpUtility.UrlDecode(m);
			}
			if (Regex.IsMatch(m, StringDecoder.LookupString988(), RegexOptions.Compiled))
			{
				return true;
			}
			if (Regex.IsMatch(m, StringDecoder.LookupString989(), RegexOptions.IgnoreCase))
			{
				return true;
			}
			if (m.IndexOf(StringDecoder.LookupString990()) != -1)
			{
				return true;
			}
			if (m.IndexOf(StringDecoder.LookupString991()) != -1)
			{
				return true;
			}
			if (m.IndexOf(StringDecoder.LookupString992()) != -1)
			{
				return true;
			}
			if (m.IndexOf(StringDecoder.LookupString993()) != -1)
			{
				return true;
			}
			if (m.EndsWith(StringDecoder.LookupString994()))
			{
				return true;
			}
			if (m.EndsWith(StringDecoder.LookupString995()))
			{
				return true;
			}
			if (m.IndexOf(StringDecoder.LookupString996()) != -1)
			{
				return true;
			}
			string text2 = PlatformNative.GetFileExtension(m);
			if (l == StringDecoder.LookupString997())
			{
				string[] array = RequestFilter.staticExtensions;
				for (int i = 0; i < array.Length; i++)
				{
					string value = array[i];
					if (text2 == value)
					{
						return false;
					}
				}
			}
			string[] array2 = RequestFilter.blockedExtensions;
			for (int i = 0; i < array2.Length; i++)
			{
				string value2 = array2[i];
				if (text2 == value2)
				{
					return true;
				}
			}
			if (Regex.IsMatch(m, StringDecoder.LookupString998(), RegexOptions.Compiled))
			{
				return true;
			}
			if (!string.IsNullOrEmpty(w) && w.IndexOf(StringDecoder.LookupString778()) > 1)
			{
				return true;
			}
			if (!this.Config.Recursive)
			{
				return false;
			}
			if (string.IsNullOrEmpty(q) || q.Length < 5)
			{
				return false;
			}
			// The query is lowercased, URL-decoded and has two sequences replaced before being
			// scanned against the substring list and then the regex list.
			q = q.ToLower();
			q = HttpUtility.UrlDecode(q);
			q = q.Replace(StringDecoder.LookupString999(), StringDecoder.GetString11()).Replace(StringDecoder.LookupString1000(), StringDecoder.GetString11());
			string[] array3 = new string[]
			{
				StringDecoder.LookupString778(),
				StringDecoder.LookupString1001(),
				StringDecoder.LookupString1002(),
				StringDecoder.LookupString1003(),
				StringDecoder.LookupString1004(),
				StringDecoder.LookupString1005(),
				StringDecoder.LookupString1006(),
				StringDecoder.LookupString1007(),
				StringDecoder.LookupString1008(),
				StringDecoder.LookupString991(),
				StringDecoder.LookupString1009(),
				StringDecoder.LookupString1010(),
				StringDecoder.LookupString1011(),
				StringDecoder.LookupString1012(),
				StringDecoder.LookupString1013(),
				StringDecoder.LookupString1014(),
				StringDecoder.LookupString1015(),
				StringDecoder.LookupString1016(),
				StringDecoder.LookupString1017(),
				StringDecoder.LookupString1018(),
				StringDecoder.LookupString1019(),
				StringDecoder.LookupString990(),
				StringDecoder.LookupString1020(),
				StringDecoder.LookupString1021(),
				StringDecoder.LookupString1022(),
				StringDecoder.LookupString1023(),
				StringDecoder.LookupString1024(),
				StringDecoder.LookupString992(),
				StringDecoder.LookupString1025(),
				StringDecoder.LookupString1026(),
				StringDecoder.LookupString1027(),
				StringDecoder.LookupString1028(),
				StringDecoder.LookupString1029()
			};
			for (int i = 0; i < array3.Length; i++)
			{
				string value3 = array3[i];
				if (q.IndexOf(value3, StringComparison.OrdinalIgnoreCase) != -1)
				{
					return true;
				}
			}
			string[] array4 = new string[]
			{
				StringDecoder.LookupString1030(),
				StringDecoder.LookupString1031(),
				StringDecoder.LookupString1032(),
				StringDecoder.LookupString1033(),
				StringDecoder.LookupString1034(),
				StringDecoder.LookupString1035(),
				StringDecoder.LookupString1036(),
				StringDecoder.LookupString1037(),
				StringDecoder.LookupString1038(),
				StringDecoder.LookupString1039(),
				StringDecoder.LookupString1040(),
				StringDecoder.LookupString1041(),
				StringDecoder.LookupString1042(),
				StringDecoder.LookupString1043(),
				StringDecoder.LookupString1044(),
				StringDecoder.LookupString1045()
			};
			for (int i = 0; i < array4.Length; i++)
			{
				string pattern = array4[i];
				if (Regex.IsMatch(q, pattern, RegexOptions.IgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when l lies in none of the inclusive ranges; with an empty range array every value
		/// is outside.
		/// </summary>
		public bool IsOutsideRanges(long l)
		{
			ByteRange[] array = this.allowedRanges;
			for (int i = 0; i < array.Length; i++)
			{
				ByteRange range = array[i];
				if (l >= range.Start && l <= range.End)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Rereads the file at most once per second and returns its bytes, or null when it does not
		/// exist. The time stamp is updated before the read, so callers within that second get the
		/// previous bytes instead of waiting on the lock.
		/// </summary>
		public byte[] LoadCachedFile()
		{
			if (Clock.Milliseconds - this.cachedFileTime < 1000L)
			{
				return this.cachedFileBytes;
			}
			this.cachedFileTime = Clock.Milliseconds;
			lock (this.cachedFileLock)
			{
				this.cachedFileBytes = ((!File.Exists(this.cachedFilePath)) ? null : File.ReadAllBytes(this.cachedFilePath));
			}
			return this.cachedFileBytes;
		}
	}
}
