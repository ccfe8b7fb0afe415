using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using jxHost;

namespace jxAspx
{
	public static class Aspx
	{
		private static int lastHostKey;

		// Creates the site's application domain and the engine that hands it request records.
		public static AspxEngine CreateAspxEngine(string siteName, string virtualPath, string physicalPath, IAspxRequestBroker broker)
		{
			return new AspxEngine(siteName, virtualPath, physicalPath, broker, Interlocked.Increment(ref lastHostKey));
		}
	}

	// Lives in the server's domain: RequestFilter turns the pointer back into the Action<long> it
	// was made from, which Mono does only in the domain that made it.
	public class AspxEngine : IAspxEngine
	{
		private readonly AspxHost host;
		private readonly Action<long> process;
		private readonly IntPtr processPointer;
		private long timeAddress;
		private string banner;

		public int HostKey { get; private set; }
		public ArrayList AspxExtFromWebconfig { get; private set; }
		public int MaxRequestLength { get; private set; }

		internal AspxEngine(string siteName, string virtualPath, string physicalPath, IAspxRequestBroker broker, int hostKey)
		{
			HostKey = hostKey;
			MaxRequestLength = 4096;
			AspxExtFromWebconfig = new ArrayList();
			ReadWebConfig(Path.Combine(physicalPath, "web.config"));

			// The site's domain loads the host type's assembly (this one) from the site's bin folder.
			string own = typeof(AspxHost).Assembly.Location;
			string copy = Path.Combine(physicalPath, "bin", Path.GetFileName(own));
			if(!File.Exists(copy) || File.GetLastWriteTimeUtc(copy) < File.GetLastWriteTimeUtc(own))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(own, copy, true);
			}
			host = (AspxHost)ApplicationHost.CreateApplicationHost(typeof(AspxHost), virtualPath, physicalPath);
			host.Init(siteName, hostKey, broker);

			process = new Action<long>(Process);
			processPointer = Marshal.GetFunctionPointerForDelegate(process);
		}

		// maxRequestLength (KB) and the extensions of the "*.ext" handler paths, lower case and
		// without the dot, the form RequestFilter compares file extensions in.
		private void ReadWebConfig(string path)
		{
			if(!File.Exists(path))
			{
				return;
			}
			XmlDocument config = new XmlDocument();
			config.Load(path);
			XmlElement runtime = config.SelectSingleNode("/configuration/system.web/httpRuntime") as XmlElement;
			if(runtime != null && runtime.HasAttribute("maxRequestLength"))
			{
				MaxRequestLength = int.Parse(runtime.GetAttribute("maxRequestLength"));
			}
			foreach(XmlElement handler in config.SelectNodes("/configuration/system.web/httpHandlers/add"))
			{
				string handlerPath = handler.GetAttribute("path").ToLower();
				if(handlerPath.StartsWith("*.") && !AspxExtFromWebconfig.Contains(handlerPath.Substring(2)))
				{
					AspxExtFromWebconfig.Add(handlerPath.Substring(2));
				}
			}
		}

		private void Process(long record)
		{
			host.Process(record);
		}

		public IntPtr GetAspProcessFunction()
		{
			return processPointer;
		}

		// The site's domain unloads on its own; its DomainUnload calls the broker's HostUnloadCallback.
		public void UnloadAspxHost()
		{
			host.Unload();
		}

		public void SetTimeAddress(long address)
		{
			timeAddress = address;
		}

		public void OwinInit(string banner)
		{
			this.banner = banner;
		}
	}

	// Lives in the site's domain, made there by ApplicationHost.CreateApplicationHost.
	public class AspxHost : MarshalByRefObject
	{
		private string siteName;
		private int hostKey;
		private IAspxRequestBroker broker;
		// Records handed in and not yet ended: they go back through HostUnload if the domain unloads first.
		private readonly List<IntPtr> pending = new List<IntPtr>();
		// Set once the unload has handed the pending records back: later records are refused.
		private bool unloading;

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Init(string siteName, int hostKey, IAspxRequestBroker broker)
		{
			this.siteName = siteName;
			this.hostKey = hostKey;
			this.broker = broker;
			AppDomain.CurrentDomain.DomainUnload += OnDomainUnload;
		}

		public void Process(long record)
		{
			RecordWorkerRequest request = new RecordWorkerRequest(this, record);
			lock(pending)
			{
				if(unloading)
				{
					throw new AppDomainUnloadedException();
				}
				pending.Add((IntPtr)record);
			}
			try
			{
				HttpRuntime.ProcessRequest(request);
			}
			catch(Exception error)
			{
				lock(pending)
				{
					pending.Remove((IntPtr)record);
				}
				broker.WriteSiteLog(request.Token, error.ToString());
				throw;
			}
		}

		// False once the unload has handed the record back: the server serves it again, so this
		// domain neither answers on it nor closes it.
		internal bool Owns(long record)
		{
			lock(pending)
			{
				return pending.Contains((IntPtr)record);
			}
		}

		// A cacheable response, handed on before its request ends.
		internal void AddCacheData(int token, int seconds, byte[] data)
		{
			broker.AddCacheData(token, seconds, data);
		}

		// EndOfRequest of a record's request: the record is the server's again.
		internal void End(long record, int token, bool keepAlive)
		{
			lock(pending)
			{
				if(!pending.Remove((IntPtr)record))
				{
					return;
				}
			}
			broker.Close(token, keepAlive);
		}

		public void Unload()
		{
			HttpRuntime.UnloadAppDomain();
		}

		private void OnDomainUnload(object sender, EventArgs e)
		{
			List<IntPtr> handles;
			lock(pending)
			{
				unloading = true;
				handles = new List<IntPtr>(pending);
				pending.Clear();
			}
			try
			{
				broker.HostUnload(siteName, hostKey, handles);
			}
			catch(Exception error)
			{
				broker.WriteSysLog(error.ToString());
			}
		}
	}
}
