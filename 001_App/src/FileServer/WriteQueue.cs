using System;
using System.Collections.Concurrent;
using System.Threading;

namespace FileServer
{
	/// <summary> Очередь записи в <see cref="IoChannel"/>. </summary>
	/// <remarks> Данные передаются по порядку, одна передача за раз. </remarks>
	internal sealed class WriteQueue
	{
		/// <summary> Запрошено завершение очереди. </summary>
		private int FlushRequested;
		/// <summary> Вызывается по завершению очереди. </summary>
		private Action<WriteQueue> CompletedCallback;
		/// <summary> Идёт передача. </summary>
		private int Sending;
		/// <summary> Завершение уже сообщено. </summary>
		private int CompletionNotified;
		/// <summary> Файл, в который идёт запись. </summary>
		private IoChannel Handle;
		/// <summary> Передача прервана. </summary>
		private bool Closed;
		/// <summary> Потокобезопасная очередь данных. </summary>
		private readonly ConcurrentQueue<PendingSegment> Segments = new ConcurrentQueue<PendingSegment> ();
		#region Constructor / Destructor

		/// <summary> Конструктор. </summary>
		public WriteQueue (IoChannel _0, Action<WriteQueue> _1)
		{
			SetChannel (_0);
			CompletedCallback = _1;
		}


		/// <summary> Деструктор. </summary>
		~WriteQueue ()
		{
			SetChannel (null);
			CompletedCallback = null;
		}
		#endregion

		#region Control member functions

		/// <summary> Поставить в очередь массив. </summary>
		public bool Enqueue (byte [] _0)
		{
			return Enqueue (_0, 0, _0.Length);
		}


		/// <summary> Поставить в очередь часть массива. </summary>
		public bool Enqueue (byte [] _0, int _1, int _2)
		{
			return Enqueue (_0, _1, _2, null, 0, 0);
		}


		/// <summary> Поставить в очередь данные из двух фрагментов. </summary>
		public bool Enqueue (byte [] _0, int _1, int _2, byte [] _3, int _4, int _5)
		{
			if (IsClosed () || Interlocked.CompareExchange (ref FlushRequested, 0, -1) == 1 || !Channel ().IsOpen ())
			{
				return false;
			}
			if (_0 != null && _2 > 0)
			{
				PendingSegment _offer = new PendingSegment ();
				_offer.Data = _0;
				_offer.Offset = _1;
				_offer.Length = _2;
				Segments.Enqueue (_offer);
			}
			if (_3 != null && _5 > 0)
			{
				PendingSegment _offer = new PendingSegment ();
				_offer.Data = _3;
				_offer.Offset = _4;
				_offer.Length = _5;
				Segments.Enqueue (_offer);
			}

			// Под той же блокировкой, что и сброс флага в OnSent: иначе фрагмент останется в очереди без передачи.
			lock (Segments)
			{
				if (Interlocked.CompareExchange (ref Sending, 1, 0) == 1)
				{
					return true;
				}
			}

			PendingSegment _packet1;
			if (!Segments.TryDequeue (out _packet1))
			{
				Interlocked.Exchange (ref Sending, 0);
				return true;
			}

			PendingSegment _packet2 = default (PendingSegment);
			Segments.TryDequeue (out _packet2);

			try
			{
				if (!SendExtensions.SendAsync (Channel (), _packet1.Data, _packet1.Offset, _packet1.Length, _packet2.Data, _packet2.Offset, _packet2.Length, null, new CompletionCallback (OnSent)))
				{
					throw (new Exception ());
				}
				return true;
			}
			catch
			{
				Interlocked.Exchange (ref Sending, 0);
				SetClosed (true);
				return false;
			}
		}


		/// <summary> Завершить очередь, передав оставшееся. </summary>
		public void Flush ()
		{
			if (Interlocked.CompareExchange (ref FlushRequested, 1, 0) == 1)
			{
				return;
			}

			if (Interlocked.CompareExchange (ref Sending, 1, 0) == 1)
			{
				return;
			}

			if (Channel () == null || !Channel ().IsOpen () || IsClosed () || Segments.Count < 1)
			{
				Interlocked.Exchange (ref Sending, 0);
				NotifyCompleted (true);
				return;
			}

			PendingSegment _packet1;
			if (!Segments.TryDequeue (out _packet1))
			{
				Interlocked.Exchange (ref Sending, 0);
				return;
			}

			try
			{
				if (!SendExtensions.SendAsync (Channel (), _packet1.Data, _packet1.Offset, _packet1.Length, null, new CompletionCallback (OnSent)))
				{
					throw (new Exception ());
				}
			}
			catch
			{
				SetClosed (true);
				Interlocked.Exchange (ref Sending, 0);
				NotifyCompleted (true);
			}
		}


		/// <summary> Идёт передача? </summary>
		public bool IsSending ()
		{
			return Interlocked.CompareExchange (ref Sending, 0, -1) == 1;
		}


		/// <summary> Файл, в который идёт запись. </summary>
		public IoChannel Channel ()
		{
			return Handle;
		}


		/// <summary> Файл, в который идёт запись. </summary>
		private void SetChannel (IoChannel _0)
		{
			Handle = _0;
		}


		/// <summary> Передача прервана? </summary>
		public bool IsClosed ()
		{
			return Closed;
		}


		/// <summary> Передача прервана. </summary>
		private void SetClosed (bool _0)
		{
			Closed = _0;
		}
		#endregion

		#region Action's member functions

		/// <summary> Сообщить о завершении очереди, однократно. </summary>
		private void NotifyCompleted (bool _Async)
		{
			if (Interlocked.CompareExchange (ref CompletionNotified, 1, 0) == 1)
			{
				return;
			}
			if (CompletedCallback == null)
			{
				return;
			}
			try
			{
				if (_Async)
				{
					CompletedCallback.BeginInvoke (this, null, null);
				}
				else
				{
					CompletedCallback (this);
				}
			}
			catch
			{
			}
		}


		/// <summary> Слот, вызываемый по завершению передачи. </summary>
		private void OnSent (IoChannel Channel, object Param, bool Error)
		{
			SetClosed (Error);
			if (!Channel.IsOpen () || Channel.Descriptor () < 3)
			{
				SetClosed (true);
			}
			PendingSegment _packet1;
			lock (Segments)
			{
				if (IsClosed () || !Segments.TryDequeue (out _packet1))
				{
					Interlocked.Exchange (ref Sending, 0);
					if (Interlocked.CompareExchange (ref FlushRequested, 0, -1) == 1 && CompletedCallback != null)
					{
						NotifyCompleted (false);
					}
					return;
				}
			}
			PendingSegment _packet2 = default (PendingSegment);
			Segments.TryDequeue (out _packet2);
			try
			{
				if (!SendExtensions.SendAsync (this.Channel (), _packet1.Data, _packet1.Offset, _packet1.Length, _packet2.Data, _packet2.Offset, _packet2.Length, null, new CompletionCallback (OnSent)))
				{
					throw (new Exception ());
				}
			}
			catch
			{
				Interlocked.Exchange (ref Sending, 0);
				SetClosed (true);
				if (Interlocked.CompareExchange (ref FlushRequested, 0, -1) == 1 && CompletedCallback != null)
				{
					NotifyCompleted (false);
				}
			}
		}
		#endregion

		/// <summary> Фрагмент данных в очереди. </summary>
		private struct PendingSegment
		{
			public byte [] Data;
			public int Offset;
			public int Length;
		}
	}
}
