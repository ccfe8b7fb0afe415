/*
 * Sends up to two byte ranges and then a range of an open file to an IoChannel, through the
 * encryption session when there is one and through the raw descriptor otherwise. The short
 * overloads feed into the nine-argument two-part form, which writes small payloads at once as one
 * combined array and stores any rest in a SendState for BeginWrite. The file form always waits for
 * write readiness. Each readiness event reaches OnWriteReady, which drives ContinueSend: both
 * parts by one vector write, then the first part, then the second, then the file, re-arming after
 * every partial write. The callback's flag is true on failure and false once everything is sent.
 */
using System;
using System.Threading.Tasks;

using Mono.Unix.Native;

using App.Configuration;
using App.Native;

namespace FileServer
{
	/// <summary> Методы расширения передачи для <see cref="IoChannel"/>. </summary>
	internal static class SendExtensions
	{
		#region SendAsync

		/// <summary> Передать массив, затем часть файла. </summary>
		public static bool SendAsync (this IoChannel _0, byte [] _1, int _2, int _3, int _4, long _5, long _6, object _7, CompletionCallback _8)
		{
			SendState _task = new SendState ();
			_task.Target = _0;
			_task.Buffer = _1;
			_task.Remaining = _3;
			_task.Offset = _2;
			_task.FileDescriptor = _4;
			_task.FileOffset = _5;
			_task.FileRemaining = _6;
			_task.State = _7;
			_task.Callback = _8;
			// If the channel refuses the wait (closed, or another handler already pending), no
			// callback will run, so the file is closed here.
			if (!_0.BeginWrite (new ReadCallback (OnWriteReady), _task))
			{
				CloseFile (_4);
				return false;
			}
			return true;
		}


		/// <summary> Передать массив и ждать завершения. </summary>
		public static bool SendAsync (this IoChannel _0, byte [] _1)
		{
			// A null or empty array counts as sent.
			if (_1 == null || _1.Length < 1)
			{
				return true;
			}
			return SendAsync (_0, _1, 0, _1.Length);
		}


		/// <summary> Передать часть массива и ждать завершения. </summary>
		public static bool SendAsync (this IoChannel _0, byte [] _1, int _2, int _3)
		{
			// Blocking form: Signal completes the task with the error flag, and Wait holds the
			// calling thread until then; if the immediate write finishes everything, Signal runs
			// before Wait and Wait returns at once.
			SyncWaiter _wait = new SyncWaiter ();
			if (_3 < 1)
			{
				return true;
			}
			_wait.Completion = new TaskCompletionSource<bool> ();
			if (!SendAsync (_0, _1, _2, _3, null, 0, 0, null, new CompletionCallback (_wait.Signal)))
			{
				return false;
			}
			_wait.Completion.Task.Wait ();
			// The stored flag means error, so it is negated to return true on success.
			return !_wait.Completion.Task.Result;
		}


		/// <summary> Передать два массива. </summary>
		public static bool SendAsync (this IoChannel _0, byte [] _1, byte [] _2, object _3, CompletionCallback _4)
		{
			// Both arrays are read for Length, so neither may be null.
			return SendAsync (_0, _1, 0, _1.Length, _2, 0, _2.Length, _3, _4);
		}


		/// <summary> Передать массив. </summary>
		public static bool SendAsync (this IoChannel _0, byte [] _1, CompletionCallback _2)
		{
			return SendAsync (_0, _1, 0, _1.Length, null, 0, 0, null, _2);
		}


		/// <summary> Передать массив. </summary>
		public static bool SendAsync (this IoChannel _0, byte [] _1, object _2, CompletionCallback _3)
		{
			return SendAsync (_0, _1, 0, _1.Length, null, 0, 0, _2, _3);
		}


		/// <summary> Передать часть массива. </summary>
		public static bool SendAsync (this IoChannel _0, byte [] _1, int _2, int _3, object _4, CompletionCallback _5)
		{
			return SendAsync (_0, _1, _2, _3, null, 0, 0, _4, _5);
		}


		/// <summary> Передать, состоящую из двух частей. </summary>
		/// <remarks> Небольшие данные сводятся в один массив и сначала пишутся сразу. </remarks>
		public static bool SendAsync (this IoChannel _0, byte [] _1, int _2, int _3, byte [] _4, int _5, int _6, object _7, CompletionCallback _8)
		{
			if (_0 == null || !_0.IsOpen ())
			{
				return false;
			}
			// A zero total succeeds without calling the callback.
			if (_3 + _6 < 1)
			{
				return true;
			}
			// Example: 100 + 200 bytes become one 300-byte array; if the write takes 120, sending
			// resumes from offset 120 with 180 bytes left.
			if (_3 + _6 <= 65536)
			{
				byte [] combined = new byte [_3 + _6];
				if (_3 > 0)
				{
					Buffer.BlockCopy (_1, _2, combined, 0, _3);
				}
				if (_6 > 0)
				{
					Buffer.BlockCopy (_4, _5, combined, _3, _6);
				}
				// The second part is cleared because its bytes now live in the combined array.
				_4 = null;
				_5 = 0;
				_6 = 0;
				int written = SendAction (_0, combined, 0, combined.Length);
				// A write error returns false without calling the callback.
				if (written < 0)
				{
					return false;
				}
				if (written >= combined.Length)
				{
					// Everything went out on the first try, so the callback runs synchronously on
					// the caller's thread.
					_8 (_0, _7, false);
					return true;
				}
				_1 = combined;
				_2 = written;
				_3 = _1.Length - written;
			}

			SendState _task = new SendState ();
			_task.Target = _0;
			_task.Buffer = _1;
			_task.Remaining = _3;
			_task.Offset = _2;
			_task.SecondBuffer = _4;
			_task.SecondOffset = _5;
			_task.SecondRemaining = _6;
			_task.State = _7;
			_task.Callback = _8;
			// Payloads above 65536 bytes skip the immediate write and wait for readiness with both
			// parts stored.
			return _0.BeginWrite (new ReadCallback (OnWriteReady), _task);
		}
		#endregion

		/// <summary> Передать в запись. </summary>
		private static int SendAction (IoChannel _0, byte [] _1, int _2, int _3)
		{
			if (_0.Session () == IntPtr.Zero)
			{
				return PosixApi.Write (_0.Descriptor (), _1, _2, _3);
			}
			return PosixApi.Write (_0.Session (), _1, _2, _3);
		}


		/// <summary> Обработчик готовности файла к записи. </summary>
		private static void OnWriteReady (IoChannel Channel, IoResult Event, object Param)
		{
			SendState _task = (SendState) Param;
			// Only High, meaning write readiness, continues the transfer; otherwise the file is
			// closed and the error reported, or the channel released if there is no callback.
			if (Event != IoResult.High || !Channel.IsOpen ())
			{
				CloseFile (_task.FileDescriptor);
				if (_task.Callback != null)
				{
					_task.Callback (_task.Target, _task.State, true);
					return;
				}
				if (Channel != null)
				{
					Channel.Release ();
				}
				return;
			}
			ContinueSend (_task);
		}


		/// <summary> Продолжить передачу: первая часть, вторая часть, затем файл. </summary>
		private static void ContinueSend (SendState _0)
		{
			if (_0.Remaining > 0 && _0.SecondRemaining > 0)
			{
				SendBothParts (_0);
				return;
			}

			if (_0.Remaining > 0)
			{
				int count = 0;
				if (_0.Target.Session () == IntPtr.Zero)
				{
					count = PosixApi.Write (_0.Target.Descriptor (), _0.Buffer, _0.Offset, _0.Remaining);
				}
				else
				{
					count = PosixApi.Write (_0.Target.Session (), _0.Buffer, _0.Offset, _0.Remaining);
				}
				if (count < 0)
				{
					CloseFile (_0.FileDescriptor);
					_0.Callback (_0.Target, _0.State, true);
					return;
				}
				_0.Remaining -= count;
				_0.Offset += count;

				// SendState is a struct, so this boxes the updated copy; the next OnWriteReady
				// resumes from the new offset.
				if (_0.Remaining > 0)
				{
					if (!_0.Target.BeginWrite (new ReadCallback (OnWriteReady), _0))
					{
						CloseFile (_0.FileDescriptor);
						_0.Callback (_0.Target, _0.State, true);
					}
					return;
				}
				_0.Buffer = null;
			}

			// The second part moves into the first-part fields and the recursion sends it by the
			// same code.
			if (_0.SecondRemaining > 0)
			{
				_0.Buffer = _0.SecondBuffer;
				_0.Remaining = _0.SecondRemaining;
				_0.Offset = _0.SecondOffset;
				_0.SecondBuffer = null;
				_0.SecondRemaining = 0;
				_0.SecondOffset = 0;

				ContinueSend (_0);
				return;
			}

			// SendFile advances FileOffset through ref; for example, 10000 remaining with 4096
			// sent leaves 5904 and re-arms.
			if (_0.FileDescriptor > 0 || _0.FileRemaining > 0)
			{
				int sent = 0;
				if (_0.Target.Session () != IntPtr.Zero)
				{
					sent = PosixApi.SendFile (_0.Target.Session (), _0.FileDescriptor, ref _0.FileOffset, _0.FileRemaining);
				}
				else
				{
					sent = PosixApi.SendFile (_0.Target.Descriptor (), _0.FileDescriptor, ref _0.FileOffset, _0.FileRemaining);
				}
				if (sent == -1)
				{
					CloseFile (_0.FileDescriptor);
					_0.Callback (_0.Target, _0.State, true);
					return;
				}
				_0.FileRemaining -= sent;

				if (_0.FileRemaining > 0)
				{
					if (!_0.Target.BeginWrite (new ReadCallback (OnWriteReady), _0))
					{
						CloseFile (_0.FileDescriptor);
						_0.Callback (_0.Target, _0.State, true);
					}
					return;
				}
				// The file is closed only once all of it has been sent.
				CloseFile (_0.FileDescriptor);
				_0.FileDescriptor = 0;
				_0.FileRemaining = 0;
			}
			_0.Callback (_0.Target, _0.State, false);
		}


		/// <summary> Передать обе части одним вызовом. </summary>
		private static void SendBothParts (SendState _0)
		{
			// WriteVector advances both offsets and remaining counts through ref, so a partial
			// write leaves the state ready to resume.
			int total = _0.Remaining + _0.SecondRemaining;
			if (total == 0)
			{
				if (_0.FileRemaining == 0)
				{
					_0.Callback (_0.Target, _0.State, false);
					return;
				}
				ContinueSend (_0);
				return;
			}

			int count = 0;
			if (_0.Target.Session () != IntPtr.Zero)
			{
				count = PosixApi.WriteVector (_0.Target.Session (), _0.Buffer, ref _0.Offset, ref _0.Remaining, _0.SecondBuffer, ref _0.SecondOffset, ref _0.SecondRemaining);
			}
			else
			{
				count = PosixApi.WriteVector (_0.Target.Descriptor (), _0.Buffer, ref _0.Offset, ref _0.Remaining, _0.SecondBuffer, ref _0.SecondOffset, ref _0.SecondRemaining);
			}
			if (count == -1)
			{
				_0.Callback (_0.Target, _0.State, true);
				return;
			}
			// Completion requires every byte written and no file left; otherwise re-arming lets
			// ContinueSend finish the leftover parts or the file.
			if (count == total && _0.FileRemaining < 1)
			{
				_0.Callback (_0.Target, _0.State, false);
				return;
			}
			if (!_0.Target.BeginWrite (new ReadCallback (OnWriteReady), _0))
			{
				_0.Callback (_0.Target, _0.State, true);
			}
		}


		/// <summary> Закрыть переданный файл. </summary>
		private static void CloseFile (int _0)
		{
			// Descriptors below 3, including 0 for no file, are never closed.
			if (_0 < 3)
			{
				return;
			}
			// Close is retried only while it is interrupted (EINTR), at most 1000 times.
			for (int i = 0; i < 1000; i++)
			{
				if (Mono.Unix.Native.Syscall.close (_0) != -1 || Mono.Unix.Native.Stdlib.GetLastError () != Errno.EINTR)
				{
					break;
				}
			}
		}


		/// <summary> Ожидание завершения передачи. </summary>
		private sealed class SyncWaiter
		{
			public TaskCompletionSource<bool> Completion;

			internal void Signal (IoChannel _0, object _1, bool _2)
			{
				Completion.SetResult (_2);
			}
		}


		/// <summary> Контейнер для пересылки данных. </summary>
		private struct SendState
		{
			public IoChannel Target;
			public byte [] Buffer;
			public int Remaining;
			public int Offset;
			public byte [] SecondBuffer;
			public int SecondRemaining;
			public int SecondOffset;
			public int FileDescriptor;
			public long FileRemaining;
			public long FileOffset;
			public CompletionCallback Callback;
			public object State;
		}
	}
}
