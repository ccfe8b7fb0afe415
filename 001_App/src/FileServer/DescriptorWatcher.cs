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
		private readonly bool CheckErrno;
		/// <summary> Поток приёма подключений. </summary>
		private System.Threading.Thread Thread;
		/// <summary> Признак работы потока. </summary>
		private bool ThreadValid;
		/// <summary> Этот файл - сокет? </summary>
		private readonly bool Socket;
		/// <summary> Число попыток при исчерпании файловых дескрипторов. </summary>
		private int t_wait;
		/// <summary> Обработчик принятого подключения. </summary>
		private ReadHandler EventWait;
		/// <summary> Время начала обработки текущего подключения. </summary>
		private long UsageSpin;
		/// <summary> Выполнено уничтожение? </summary>
		private bool ManualDone;
		#region HandleWrap

		/// <summary> Буфер адреса подключившегося. </summary>
		/// <remarks> Освобождает его поток приёма по выходе, а если поток не запускался - Dispose. </remarks>
		private readonly IntPtr TheBlockPtr = IntPtr.Zero;
		/// <summary> Размер буфера адреса. </summary>
		private int TheBlockLen = PosixApi.GetSockaddrSize ();
		#endregion

		#region Constructor

		/// <summary> Конструктор. </summary>
		public DescriptorWatcher (int _0, bool _1)
		{
			TheBlockPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal (TheBlockLen);
			Handle = _0;
			CheckErrno = _1;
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
			while (ThreadValid)
			{
				int s_acpt = TheBlockLen;
				*(long*) (void*) TheBlockPtr = 0;
				int status = PosixApi.Accept (Handle, (void*) TheBlockPtr, &s_acpt);

				if (status < 0)
				{
					Errno _er = Mono.Unix.Native.Stdlib.GetLastError ();
					if (Errno.EAGAIN == _er || Errno.EINTR == _er || Errno.EWOULDBLOCK == _er)
					{
						continue;
					}
					if (Errno.EMFILE == _er)
					{
						if (t_wait++ < 60)
						{
							System.Threading.Thread.Sleep (50);
							continue;
						}
						ServerHost.Log (StringDecoder.TooManyOpenFiles ());
						ServerHost.Log (StringDecoder.OpenFilesLabel () + Clock.ActiveHandles.ToString ());
						ServerHost.Flush ();
						t_wait = 0;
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

					byte* pAddr = (byte*) (void*) TheBlockPtr;
					ushort nPort = *(ushort*) (pAddr + 0x02);
					nPort = PosixApi.NetworkToHostShort (nPort);
					uint nAddr = *(uint*) (pAddr + 0x04);
					nAddr = PosixApi.NetworkToHostLong (nAddr);

					System.Threading.Interlocked.Exchange (ref UsageSpin, Clock.Seconds);

					EventWait (status, CheckErrno, nAddr, nPort, Socket);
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
					System.Threading.Interlocked.Exchange (ref UsageSpin, 0);
					t_wait = 0;
				}
			}
			UsageSpin = Clock.Seconds;
			System.Runtime.InteropServices.Marshal.FreeHGlobal (TheBlockPtr);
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
			if (ThreadValid)
			{
				throw (new Exception (StringDecoder.AlreadyStarted ()));
			}
			ThreadValid = true;
			EventWait = _0;
			System.Threading.Thread _thd = new System.Threading.Thread (Run) { IsBackground = true, Priority = ThreadPriority.Highest };
			_thd.Start ();
			Thread = _thd;
		}


		/// <summary> Задача выполняется длительное время, возможно, засела. </summary>
		public bool IsIdle ()
		{
			long _timdif = Clock.Seconds - System.Threading.Interlocked.Read (ref UsageSpin);
			if (_timdif > 15 && _timdif < 864000)
			{
				return true;
			}
			return false;
		}


		/// <summary> Остановить задачу. </summary>
		public void Stop ()
		{
			ThreadValid = false;
			UsageSpin = 0;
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
			if (ManualDone)
			{
				return;
			}
			ManualDone = true;
			if (Handle != 0)
			{
				Stop ();
			}
			if (EventWait == null)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal (TheBlockPtr);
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
