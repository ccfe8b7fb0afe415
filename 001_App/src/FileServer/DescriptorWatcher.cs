using System;
using System.Threading;

using Mono.Unix.Native;

using App.Configuration;
using App.Native;
using App.Resources;

namespace FileServer
{
	/// <summary> Поток приёма подключений на прослушивающем сокете. </summary>
	internal sealed class DescriptorWatcher : IDisposable
	{
		/// <summary> Файл сокета, если он действителен. </summary>
		private int Handle;
		/// <summary> Признак, передаваемый обработчику подключения. </summary>
		private readonly bool Secure;
		/// <summary> Поток приёма подключений. </summary>
		private System.Threading.Thread Thread;
		/// <summary> Признак работы потока. </summary>
		private bool Running;
		/// <summary> Этот файл - сокет? </summary>
		private readonly bool Socket;
		/// <summary> Число попыток при исчерпании файловых дескрипторов. </summary>
		private int AcceptRetries;
		/// <summary> Обработчик принятого подключения. </summary>
		private ReadHandler EventWait;
		/// <summary> Время начала обработки текущего подключения. </summary>
		private long BusySince;
		/// <summary> Выполнено уничтожение? </summary>
		private bool Disposed;
		#region HandleWrap

		/// <summary> Буфер адреса подключившегося. </summary>
		/// <remarks> Освобождает его поток приёма по выходе, а если поток не запускался - Dispose. </remarks>
		private readonly IntPtr AddressBuffer = IntPtr.Zero;
		/// <summary> Размер буфера адреса. </summary>
		private int AddressLength = PosixApi.GetSockaddrSize ();
		#endregion

		#region Constructor

		/// <summary> Конструктор. </summary>
		public DescriptorWatcher (int _0, bool _1)
		{
			AddressBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal (AddressLength);
			Handle = _0;
			Secure = _1;
			Errno _err;
			do
			{
				if (PosixApi.SetBlocking (_0, true) >= 0)
				{
					break;
				}
				_err = Mono.Unix.Native.Stdlib.GetLastError ();
			}
			while (Errno.EAGAIN == _err || Errno.EINTR == _err || Errno.EWOULDBLOCK == _err);
			Clock.ReservedDescriptors.Add (_0);
			Socket = PosixApi.GetSocketOption (Handle, 3) > 0;
		}
		#endregion

		#region Thread

		/// <summary> Поток задачи. </summary>
		private unsafe void Run ()
		{
			while (Running)
			{
				int s_acpt = AddressLength;
				*(long*) (void*) AddressBuffer = 0;
				int status = PosixApi.Accept (Handle, (void*) AddressBuffer, &s_acpt);

				if (status < 0)
				{
					Errno _er = Mono.Unix.Native.Stdlib.GetLastError ();
					if (Errno.EAGAIN == _er || Errno.EINTR == _er || Errno.EWOULDBLOCK == _er)
					{
						continue;
					}
					if (Errno.EMFILE == _er)
					{
						if (AcceptRetries++ < 60)
						{
							System.Threading.Thread.Sleep (50);
							continue;
						}
						ServerHost.Log (StringDecoder.TooManyOpenFiles ());
						ServerHost.Log (StringDecoder.OpenFilesLabel () + Clock.ActiveHandles.ToString ());
						ServerHost.Flush ();
						AcceptRetries = 0;
						break;
					}
					ServerHost.Flush ();
					break;
				}

				try
				{
					do
					{}
					while (PosixApi.SetBlocking (status, false) == -1 & Mono.Unix.Native.Stdlib.GetLastError () == Errno.EINTR);

					byte* pAddr = (byte*) (void*) AddressBuffer;
					ushort nPort = *(ushort*) (pAddr + 0x02);
					nPort = PosixApi.NetworkToHostShort (nPort);
					uint nAddr = *(uint*) (pAddr + 0x04);
					nAddr = PosixApi.NetworkToHostLong (nAddr);

					System.Threading.Interlocked.Exchange (ref BusySince, Clock.Seconds);

					EventWait (status, Secure, nAddr, nPort, Socket);
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort ();
					break;
				}
				catch
				{
					PosixApi.Shutdown (status, 2);
					PosixApi.Close (status);
					continue;
				}
				finally
				{
					System.Threading.Interlocked.Exchange (ref BusySince, 0);
					AcceptRetries = 0;
				}
			}
			BusySince = Clock.Seconds;
			System.Runtime.InteropServices.Marshal.FreeHGlobal (AddressBuffer);
		}
		#endregion

		#region User management functions

		/// <summary> Запустить задачу. </summary>
		public void Start (ReadHandler _0)
		{
			if (Handle < 1)
			{
				throw (new System.Net.Sockets.SocketException (10038));
			}
			if (Running)
			{
				throw (new Exception (StringDecoder.AlreadyStarted ()));
			}
			Running = true;
			EventWait = _0;
			System.Threading.Thread _thd = new System.Threading.Thread (Run) { IsBackground = true, Priority = ThreadPriority.Highest };
			_thd.Start ();
			Thread = _thd;
		}


		/// <summary> Задача выполняется длительное время, возможно, засела. </summary>
		public bool IsStuck ()
		{
			long _timdif = Clock.Seconds - System.Threading.Interlocked.Read (ref BusySince);
			if (_timdif > 15 && _timdif < 864000)
			{
				return true;
			}
			return false;
		}


		/// <summary> Остановить задачу. </summary>
		public void Stop ()
		{
			Running = false;
			BusySince = 0;
			lock (this)
			{
				if (Thread == null)
				{
					return;
				}
				if (Handle < 3)
				{
					return;
				}

				for (int i = 0; i < 0x03; i++)
				{
					if (PosixApi.Close (Handle) >= 0 || Mono.Unix.Native.Stdlib.GetLastError () != Errno.EINTR)
					{
						break;
					}
				}
				Thread = null;
				Handle = 0;
			}
		}


		/// <summary> Уничтожить. </summary>
		~DescriptorWatcher ()
		{
			Dispose (false);
		}


		/// <summary> Выполнить уничтожение. </summary>
		private void Dispose (bool _)
		{
			if (Disposed)
			{
				return;
			}
			Disposed = true;
			if (Handle != 0)
			{
				Stop ();
			}
			if (EventWait == null)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal (AddressBuffer);
			}
		}


		/// <summary> Выполнить уничтожение. </summary>
		public void Dispose ()
		{
			Dispose (true);
			System.GC.SuppressFinalize (this);
		}
		#endregion
	}
}
