/*
 * Reads from an IoChannel into a managed array or into unmanaged memory and hands the outcome to a
 * callback as (channel, count, state). When the channel has an encryption session, a read is tried
 * at once, and any nonzero result is queued to the callback with BeginInvoke. Otherwise the
 * request is packed into a CallbackState and passed to BeginRead, and the readiness event arrives
 * in CallbackRead. CallbackRead reports 0 for Reverse and -1 for other non-Low events or a closed
 * channel. It waits again when a session read yields 0 and otherwise passes on the read result.
 */
using System;

using App.Configuration;
using App.Native;

namespace FileServer
{
	/// <summary> Методы расширения чтения для класса <see cref="IoChannel"/>. </summary>
	internal static class BufferSendExtensions
	{
		#region ReadWithCallback

		/// <summary> Чтение в массив. </summary>
		public static bool ReadWithCallback (this IoChannel channel, byte [] buffer, int offset, int length, object state, Action<IoChannel, int, object> callback)
		{
			CallbackState callbk = new CallbackState ();
			callbk.Buffer = buffer;
			callbk.Callback = callback;
			callbk.Offset = offset;
			callbk.Length = length;
			callbk.Target = channel;
			callbk.State = state;
			// Only a session gets an immediate attempt; a plain descriptor always waits for
			// readiness first.
			if (channel.Session () != IntPtr.Zero)
			{
				int count = PosixApi.Read (channel.Session (), callbk.Buffer, offset, length);
				// Zero means the session has no data yet, so fall through to waiting; any other
				// result, negative included, goes straight to the callback off the calling thread.
				if (count != 0)
				{
					callback.BeginInvoke (channel, count, state, null, null);
					return true;
				}
			}
			// CallbackState is a struct, so BeginRead receives a boxed copy, which CallbackRead
			// unboxes when the event fires.
			return channel.BeginRead (new ReadCallback (CallbackRead), callbk);
		}


		/// <summary> Чтение в неуправляемую память. </summary>
		public static unsafe bool ReadPointerWithCallback (this IoChannel channel, IntPtr pointer, int offset, int length, object state, Action<IoChannel, int, object> callback)
		{
			CallbackState callbk = new CallbackState ();
			callbk.Target = channel;
			callbk.Pointer = pointer;
			callbk.Offset = offset;
			callbk.Length = length;
			callbk.State = state;
			callbk.Callback = callback;
			if (channel.Session () != IntPtr.Zero)
			{
				int count = PosixApi.Read (channel.Session (), (byte*) (void*) callbk.Pointer, offset, length);
				if (count != 0)
				{
					callback.BeginInvoke (channel, count, state, null, null);
					return true;
				}
			}
			return channel.BeginRead (new ReadCallback (CallbackRead), callbk);
		}
		#endregion

		#region CallbackRead

		/// <summary> Чтение по готовности файла. </summary>
		private static unsafe void CallbackRead (IoChannel Channel, IoResult Event, object Param)
		{
			CallbackState callbk = (CallbackState) Param;

			// Reverse is reported to the callback as 0 bytes; with no callback the channel itself
			// is released.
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
			// Any event other than Low, or a channel already closed, is reported as -1.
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
			if (callbk.Target.Session () != IntPtr.Zero)
			{
				IntPtr ptr = callbk.Target.Session ();
				int status = 0;
				// A non-null Buffer selects the array overload, otherwise Pointer is used; this is
				// how both entry points share one handler.
				if (callbk.Buffer != null)
				{
					status = PosixApi.Read (ptr, callbk.Buffer, callbk.Offset, callbk.Length);
				}
				else
				{
					status = PosixApi.Read (ptr, (byte*) (void*) callbk.Pointer, callbk.Offset, callbk.Length);
				}
				// A session read of 0 means nothing is available yet, so the same state is
				// re-armed for the next event; if re-arming is refused, the callback gets -1.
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

			// junk receives an extra output of the descriptor read that this handler does not use.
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
			// Param() returns State, so the callback gets the same state object as on every other
			// path.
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
