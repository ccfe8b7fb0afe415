using System;
using System.Threading;

using App.Configuration;
using App.Native;
using App.Resources;

namespace FileServer
{
	/// <summary> Файловый дескриптор (сокет) с ожиданием событий ввода/вывода. </summary>
	public sealed class IoChannel
	{
		/// <summary> Ожидающий обработчик события ввода/вывода. </summary>
		private ReadCallback PendingWork;
		/// <summary> Объект, отсылаемый с обработчиком. </summary>
		private object Params;
		/// <summary> Слот, вызываемый по событию ввода/вывода. </summary>
		private IoCallback CompleteCallback;
		/// <summary> Регистрация в таблице дескрипторов. </summary>
		private int Registration;
		/// <summary> Файл действителен? </summary>
		private bool IsValid;
		/// <summary> Номер файлового дескриптора. </summary>
		private int DescriptorNumber;
		/// <summary> Сессия шифрования, если она есть. </summary>
		private IntPtr SslSession;
		/// <summary> Адрес удалённой стороны. </summary>
		private uint IpRemote;
		/// <summary> Адрес локальной стороны. </summary>
		private uint IpLocal;
		/// <summary> Порт удалённой стороны. </summary>
		private ushort PortRemote;
		/// <summary> Порт локальной стороны. </summary>
		private ushort PortLocal;
		#region File management member functions

		/// <summary> Файл действителен? </summary>
		public bool IsOpen ()
		{
			return IsValid;
		}


		/// <summary> Файл действителен. </summary>
		private void SetOpen (bool _Value)
		{
			IsValid = _Value;
		}


		/// <summary> Номер файлового дескриптора. </summary>
		public int Descriptor ()
		{
			return DescriptorNumber;
		}


		/// <summary> Номер файлового дескриптора. </summary>
		private void SetDescriptor (int _Value)
		{
			DescriptorNumber = _Value;
		}


		/// <summary> Сессия шифрования. </summary>
		public IntPtr Session ()
		{
			return SslSession;
		}


		/// <summary> Сессия шифрования. </summary>
		internal void SetSession (IntPtr _Value)
		{
			SslSession = _Value;
		}


		/// <summary> IP-адрес вызывающего. </summary>
		public uint RemoteAddress ()
		{
			return IpRemote;
		}


		/// <summary> IP-адрес вызывающего. </summary>
		private void SetRemoteAddress (uint _Value)
		{
			IpRemote = _Value;
		}


		/// <summary> Локальный IP-адрес. </summary>
		public uint LocalAddress ()
		{
			return IpLocal;
		}


		/// <summary> Локальный IP-адрес. </summary>
		private void SetLocalAddress (uint _Value)
		{
			IpLocal = _Value;
		}


		/// <summary> Порт вызывающего. </summary>
		public ushort RemotePort ()
		{
			return PortRemote;
		}


		/// <summary> Порт вызывающего. </summary>
		private void SetRemotePort (ushort _Value)
		{
			PortRemote = _Value;
		}


		/// <summary> Локальный порт. </summary>
		public ushort LocalPort ()
		{
			return PortLocal;
		}


		/// <summary> Локальный порт. </summary>
		private void SetLocalPort (ushort _Value)
		{
			PortLocal = _Value;
		}


		/// <summary> Конструктор. </summary>
		public IoChannel (int _Handle) : this (_Handle, IntPtr.Zero, 0, 0)
		{
		}

		private readonly object SyncTaskWork = new object ();

		/// <summary> Конструктор. </summary>
		public IoChannel (int _Handle, IntPtr _Session, uint _IpAddress, ushort _Port)
		{
			Prepare (_Handle, _Session, _IpAddress, _Port);
			Registration = HandleTable.Register (RemoteAddress ());
		}
		private void Prepare (int _0, IntPtr _1, uint _IpAddr, ushort _Port)
		{
			uint ip_temp = 0;
			ushort pt_temp = 0;
			uint ip_local = 0;
			ushort pt_local = 0;
			int err_temp = 0;
			if (!PosixApi.GetLocalEndpoint (_0, ref ip_local, ref pt_local, ref err_temp))
			{
				throw (new System.IO.IOException (StringDecoder.LocalAddressFailed () + err_temp));
			}
			if (_IpAddr == 0)
			{
				if (!PosixApi.GetPeerEndpoint (_0, ref ip_temp, ref pt_temp, ref err_temp))
				{
					throw (new System.IO.IOException (StringDecoder.PeerAddressFailed () + err_temp));
				}
			}
			else
			{
				ip_temp = _IpAddr;
				pt_temp = _Port;
			}
			SetRemoteAddress (ip_temp);
			SetLocalAddress (ip_local);
			SetRemotePort (pt_temp);
			SetLocalPort (pt_local);
			SetDescriptor (_0);
			SetSession (_1);
			CompleteCallback = new IoCallback (OnCompleted);
			SetOpen (true);
		}
		~IoChannel ()
		{
			if (Descriptor () != 0)
			{
				try
				{
					Dispose ();
				}
				catch (Exception)
				{}
			}
			if (Registration != 0)
			{
				try
				{
					HandleTable.Unregister (Registration);
				}
				catch
				{}
				Registration = 0;
			}
			PendingWork = null;
			Params = null;
		}


		/// <summary> Сравнение </summary>
		public override bool Equals (object obj)
		{
			if (obj == null)
			{
				return false;
			}
			IoChannel h = obj as IoChannel;
			if (h == null)
			{
				return false;
			}
			if (h.Descriptor () == Descriptor () && Descriptor () != 0)
			{
				return true;
			}
			return false;
		}


		/// <summary> Контрольная сумма. </summary>
		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}
		#endregion

		#region Action management member functions

		/// <summary> Освободить данные, присвоеные к файлу. </summary>
		private void Dispose ()
		{
			lock (this)
			{
				SetOpen (false);
				if (Descriptor () == 0)
				{
					return;
				}
				if (Session () != IntPtr.Zero)
				{
					OpenSslNative.FreeSession (Session ());
				}
				SetSession (IntPtr.Zero);
				SyscallHandles.CloseDescriptor (Descriptor ());
				SetDescriptor (0);
			}
		}


		/// <summary> Освободить данные, присвоеные к файлу. </summary>
		public void Release ()
		{
			try
			{
				Dispose ();
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort ();
			}
			catch
			{
			}
			finally
			{
				if (Registration != 0)
				{
					HandleTable.Unregister (Registration);
				}
				Registration = 0;
				if (Descriptor () != 0)
				{
					SyscallHandles.CloseDescriptor (Descriptor ());
				}
				SetDescriptor (0);
			}
		}


		/// <summary> Подключить действие на готовность к чтению. </summary>
		public bool BeginRead (ReadCallback _0, object _1)
		{
			if (_0 == null)
			{
				throw (new ArgumentNullException (StringDecoder.CallbackArgumentName ()));
			}
			lock (SyncTaskWork)
			{
				if (!IsOpen () || Descriptor () == 0)
				{
					return false;
				}
				if (PendingWork != null)
				{
					return false;
				}
				PendingWork = _0;
				Params = _1;
				try
				{
					return Clock.WatchRead (Descriptor (), CompleteCallback);
				}
				catch
				{
					PendingWork = null;
					throw;
				}
			}
		}
		/// <summary> Подключить действие на готовность к записи. </summary>
		public bool BeginWrite (ReadCallback _0, object _1)
		{
			if (_0 == null)
			{
				throw (new ArgumentNullException (StringDecoder.CallbackArgumentName ()));
			}
			lock (SyncTaskWork)
			{
				if (!IsOpen () || Descriptor () == 0)
				{
					return false;
				}
				if (PendingWork != null)
				{
					return false;
				}
				PendingWork = _0;
				Params = _1;
				try
				{
					return Clock.WatchWrite (Descriptor (), CompleteCallback);
				}
				catch (Exception _err)
				{
					PendingWork = null;
					throw (_err);
				}
			}
		}
		/// <summary> Обработка события ввода/вывода. </summary>
		private void OnCompleted (IoResult _Event)
		{
			if (_Event == IoResult.Reverse)
			{
				SetOpen (false);
			}
			if (!IsOpen ())
			{
				_Event = IoResult.Reverse;
			}
			ReadCallback _callbk = PendingWork;
			object _params = Params;
			lock (SyncTaskWork)
			{
				PendingWork = null;
				Params = null;
			}
			if (_callbk == null || Descriptor () == 0)
			{
				return;
			}
			_callbk (this, _Event, _params);
		}
		#endregion
	}
}
