using System;

using App.Configuration;
using App.Native;

namespace FileServer
{
	/// <summary> Методы расширения чтения для класса <see cref="IoChannel"/>. </summary>
	internal static class BufferSendExtensions
	{
		#region SendWithCallback

		/// <summary> Чтение в массив. </summary>
		public static bool SendWithCallback (this IoChannel _0, byte [] _1, int _2, int _3, object _4, Action<IoChannel, int, object> _5)
		{
			CallbackState callbk = new CallbackState ();
			callbk.Buffer = _1;
			callbk.Callback = _5;
			callbk.Offset = _2;
			callbk.Length = _3;
			callbk.Target = _0;
			callbk.State = _4;
			if (_0.Handle () != IntPtr.Zero)
			{
				int count = PosixApi.Read (_0.Handle (), callbk.Buffer, _2, _3);
				if (count != 0)
				{
					_5.BeginInvoke (_0, count, _4, null, null);
					return true;
				}
			}
			return _0.BeginRead (new ReadCallback (CallbackRead), callbk);
		}


		/// <summary> Чтение в неуправляемую память. </summary>
		public static unsafe bool SendPointerWithCallback (this IoChannel _0, IntPtr _1, int _2, int _3, object _4, Action<IoChannel, int, object> _5)
		{
			CallbackState callbk = new CallbackState ();
			callbk.Target = _0;
			callbk.Pointer = _1;
			callbk.Offset = _2;
			callbk.Length = _3;
			callbk.State = _4;
			callbk.Callback = _5;
			if (_0.Handle () != IntPtr.Zero)
			{
				int count = PosixApi.Read (_0.Handle (), (byte*) (void*) callbk.Pointer, _2, _3);
				if (count != 0)
				{
					_5.BeginInvoke (_0, count, _4, null, null);
					return true;
				}
			}
			return _0.BeginRead (new ReadCallback (CallbackRead), callbk);
		}
		#endregion

		#region CallbackRead

		/// <summary> Чтение по готовности файла. </summary>
		private static unsafe void CallbackRead (IoChannel Channel, IoResult Event, object Param)
		{
			CallbackState callbk = (CallbackState) Param;

			if (Event == IoResult.Reverse)
			{
				if (callbk.Callback != null)
				{
					callbk.Callback (callbk.Target, 0, callbk.State);
					return;
				}
				Channel.Release ();
				return;
			}
			if (Event != IoResult.Low || !Channel.IsOpen ())
			{
				if (callbk.Callback != null)
				{
					callbk.Callback (callbk.Target, -1, callbk.State);
					return;
				}
				Channel.Release ();
				return;
			}
			if (callbk.Target.Handle () != IntPtr.Zero)
			{
				IntPtr ptr = callbk.Target.Handle ();
				int status = 0;
				if (callbk.Buffer != null)
				{
					status = PosixApi.Read (ptr, callbk.Buffer, callbk.Offset, callbk.Length);
				}
				else
				{
					status = PosixApi.Read (ptr, (byte*) (void*) callbk.Pointer, callbk.Offset, callbk.Length);
				}
				if (status == 0)
				{
					if (!callbk.Target.BeginRead (new ReadCallback (CallbackRead), callbk))
					{
						callbk.Callback (callbk.Target, -1, callbk.State);
					}
					return;
				}
				callbk.Callback (callbk.Target, status, callbk.State);
				return;
			}

			int junk = 0;
			int count = 0;
			if (callbk.Buffer != null)
			{
				count = PosixApi.Read (callbk.Target.Descriptor (), callbk.Buffer, callbk.Offset, callbk.Length, ref junk);
			}
			else
			{
				count = PosixApi.Read (callbk.Target.Descriptor (), (byte*) (void*) callbk.Pointer, callbk.Offset, callbk.Length, ref junk);
			}
			callbk.Callback (callbk.Target, count, callbk.Param ());
		}
		#endregion

		/// <summary> Контейнер для пересылки данных. </summary>
		private struct CallbackState
		{
			public IoChannel Target;
			public Action<IoChannel, int, object> Callback;
			public byte [] Buffer;
			public IntPtr Pointer;
			public int Offset;
			public int Length;
			public object State;

			public object Param ()
			{
				return State;
			}
		}
	}
}
