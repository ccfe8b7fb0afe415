using System.Runtime.CompilerServices;

namespace jxHost
{
	// 定义方法给宿主类型接管的类
	public static class AspxFuncs
	{
		// 请求代理
		private static AspxRequestBroker _broker;
		
		// 本地回调的信道，宿主要监听 DLL 事件时
		public delegate void HostUnloadCallback(string siteName);
		public delegate void WriteSysLogCallback(string msg);

		static AspxFuncs()
		{
			
		}

		/// <summary>  
		/// 初始化请求代理
		/// </summary>  
		public static void InitRequestBorker(jxHost.HostUnloadCallback cbHostUnload, jxHost.WriteSysLogCallback cbWriteSyslog)
		{
			// Only the first call creates the broker; later calls return here and their callbacks
			// are ignored.
			if(_broker != null)
			{
				return;
			}

			_broker = new AspxRequestBroker(cbHostUnload, cbWriteSyslog, null);
		}

		/// <summary>  
		/// 注销 worker
		/// </summary>  
		public static void UnregWorker(int id)
		{
			// Every member below reads _broker, so InitRequestBorker must run first or the call
			// throws NullReferenceException.
			_broker.UnregisterWorker(id);
		}
		public static void UnregsterAllWorker()
		{
			_broker.UnregisterAllWorkers();
		}
		public static int RegWorker(BaseAspxWorker worker)
		{
			return _broker.RegisterWorker(worker);
		}
		
		/// <summary>  
		/// 已注册的 worker 数量
		/// </summary>  
		public static int WorkerCount { get { return _broker.CountWorkers(); } }

		/// <summary>  
		/// 创建网站的 Aspx 引擎
		/// </summary>  
		public static jxAspx.AspxEngine CreateAspxEngine(string siteName, string vPath, string pPath)
		{
			// The engine receives the same shared broker, so all sites share one worker registry.
			return jxAspx.Aspx.CreateAspxEngine(siteName, vPath, pPath, _broker);
		}

	}

	// 请求处理的
	public abstract class BaseAspxWorker
	{
		// 关闭此 worker
		public abstract void Close(bool isKeepAlive);

		// 写入网站日志
		public abstract void WriteSiteLog(string log);
		// 发送文件
		public abstract void X_SendFile(string path, int offset, int size, byte[] httpHandle, bool initKeep);

		// 添加数据到缓存区
		public abstract void AddCacheData(int cacheTime, byte[] sBytes);
	}

}
