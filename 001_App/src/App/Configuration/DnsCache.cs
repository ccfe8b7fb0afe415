using System.Collections.Generic;
using System.Net;
using App.Native;

namespace App.Configuration
{
	static class DnsCache
	{
		private static readonly Dictionary<string, CacheEntry> entries = new Dictionary<string, CacheEntry> (100);
		
        /// <summary>
        /// Remove stale items from the cache, and return Ip
        /// </summary>
		public static IPAddress Lookup (string ip)
		{
			lock (entries)
			{
				if (!entries.ContainsKey (ip))
				{
					return null;
				}
				var ipcache = entries [ip];
				
				
				if (Clock.Milliseconds - ipcache.Timestamp > 15000L)
				{
					entries.Remove (ip);
					return null;
				}

                return ipcache.Address;

			}
		}

        /// <summary>
        /// Cache IP Address
        /// </summary>
		public static void Store (string ip, IPAddress ipval)
		{
			lock (entries)
			{
                if (entries.ContainsKey(ip))
                {
                    return;
                }

                CacheEntry newIpCache = default(CacheEntry);
                newIpCache.Address = ipval;
                newIpCache.Timestamp = Clock.Milliseconds;
                entries[ip] = newIpCache;
			}
		}

		struct CacheEntry
		{
			public IPAddress Address;
			public long Timestamp;
		}
	}
}
