using System;
using System.Collections;
using System.Collections.Generic;

namespace jxHost
{
	// Called when a site's application domain unloads; handles are the request records it had not served.
	public delegate void HostUnloadCallback(string site, int hostKey, List<IntPtr> handles);
	public delegate void WriteSysLogCallback(string msg);

	// A site's engine as the server holds it (it lives in the server's own domain).
	public interface IAspxEngine
	{
		int HostKey { get; }
		// Native pointer to a void (long record) function that serves one request record.
		IntPtr GetAspProcessFunction();
		// Page extensions the site's web.config maps to handlers ("ext": lower case, no dot).
		ArrayList AspxExtFromWebconfig { get; }
		// httpRuntime maxRequestLength of the site's web.config, in KB.
		int MaxRequestLength { get; }
		void UnloadAspxHost();
		void SetTimeAddress(long address);
		void OwinInit(string banner);
	}

	// The handle forms of BaseAspxWorker's members, on the request token of the record.
	public interface IAspxHelper
	{
		void Close(int token, bool keepAlive);
		void WriteSiteLog(int token, string log);
		void AddCacheData(int token, int seconds, byte[] data);
	}

	// What a site's domain calls back in the server's domain.
	public interface IAspxRequestBroker
	{
		void Close(int token, bool keepAlive);
		void WriteSiteLog(int token, string log);
		void AddCacheData(int token, int seconds, byte[] data);
		void HostUnload(string site, int hostKey, List<IntPtr> handles);
		void WriteSysLog(string msg);
	}

	// Lives in the server's domain; the sites' domains reach it through a proxy.
	public class AspxRequestBroker : MarshalByRefObject, IAspxRequestBroker
	{
		private readonly HostUnloadCallback hostUnload;
		private readonly WriteSysLogCallback writeSysLog;
		// Null when the broker was made by AspxFuncs: tokens are then ids of registered workers.
		private readonly IAspxHelper helper;
		private readonly Dictionary<int, BaseAspxWorker> workers = new Dictionary<int, BaseAspxWorker>();
		private int lastWorkerId;

		public AspxRequestBroker(HostUnloadCallback hostUnload, WriteSysLogCallback writeSysLog, IAspxHelper helper)
		{
			this.hostUnload = hostUnload;
			this.writeSysLog = writeSysLog;
			this.helper = helper;
		}

		// The proxies the sites hold must not expire.
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Close(int token, bool keepAlive)
		{
			if(helper != null)
			{
				helper.Close(token, keepAlive);
				return;
			}
			BaseAspxWorker worker = Worker(token);
			if(worker != null)
			{
				worker.Close(keepAlive);
			}
		}

		public void WriteSiteLog(int token, string log)
		{
			if(helper != null)
			{
				helper.WriteSiteLog(token, log);
				return;
			}
			BaseAspxWorker worker = Worker(token);
			if(worker != null)
			{
				worker.WriteSiteLog(log);
			}
		}

		public void AddCacheData(int token, int seconds, byte[] data)
		{
			if(helper != null)
			{
				helper.AddCacheData(token, seconds, data);
				return;
			}
			BaseAspxWorker worker = Worker(token);
			if(worker != null)
			{
				worker.AddCacheData(seconds, data);
			}
		}

		public void HostUnload(string site, int hostKey, List<IntPtr> handles)
		{
			if(hostUnload != null)
			{
				hostUnload(site, hostKey, handles);
			}
		}

		public void WriteSysLog(string msg)
		{
			if(writeSysLog != null)
			{
				writeSysLog(msg);
			}
		}

		private BaseAspxWorker Worker(int id)
		{
			BaseAspxWorker worker;
			lock(workers)
			{
				workers.TryGetValue(id, out worker);
			}
			return worker;
		}

		// Registers a worker and returns its id.
		public int RegisterWorker(BaseAspxWorker worker)
		{
			lock(workers)
			{
				lastWorkerId++;
				workers[lastWorkerId] = worker;
				return lastWorkerId;
			}
		}

		// Unregisters one worker.
		public void UnregisterWorker(int id)
		{
			lock(workers)
			{
				workers.Remove(id);
			}
		}

		// Unregisters every worker.
		public void UnregisterAllWorkers()
		{
			lock(workers)
			{
				workers.Clear();
			}
		}

		// Count of registered workers.
		public int CountWorkers()
		{
			lock(workers)
			{
				return workers.Count;
			}
		}
	}
}
