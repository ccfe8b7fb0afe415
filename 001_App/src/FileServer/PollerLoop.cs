using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using Mono.Unix.Native;

using App.Native;
using App.Resources;

namespace FileServer
{
	/// <summary> I/O реактор на основе «epoll». </summary>
	/// <remarks>
	/// Рабочий поток ожидает событий от файловых дескрипторов. В случае, если событие произошло, ожидающий
	/// обработчик дескриптора отсылается на выполнение в пул потоков. Каждый обработчик вызывается однократно.
	/// </remarks>
	internal sealed class PollerLoop : PollerBase
	{
		/// <summary> Файл «epoll». </summary>
		private int epoll_h;

		/// <summary> Маска событий ожидания чтения. </summary>
		private const uint EventsRead = 3221233665u;

		/// <summary> Маска событий ожидания записи. </summary>
		private const uint EventsWrite = 3221233668u;

		/// <summary> Ожидающие обработчики, по номеру дескриптора. </summary>
		private readonly PendingSlot [] WaitTaskRead0;

		/// <summary> Число ожидающих обработчиков. </summary>
		private volatile int TaskCloseHandleLock;

		private static CreateCall deleg_1;
		private static ControlCall deleg_2;
		private static WaitCall deleg_3;

		static PollerLoop ()
		{
			Load ();
		}

		/// <summary> Последнее время проверки просроченных ожиданий. </summary>
		private long TaskTimeAtOld = Clock.Milliseconds;

		/// <summary> Список потоков, принимающих подключения. </summary>
		private readonly IList<DescriptorWatcher> WaitTaskRead = new List<DescriptorWatcher> ();

		/// <summary> Сроки ожидания дескрипторов. </summary>
		private readonly TimeWheel TaskCloseHandleBase = new TimeWheel ();

		/// <summary> Последняя проверка бездействия потоков. </summary>
		private long TaskTimeSpinOld = Clock.Seconds;

		#region Constructor

		/// <summary> Конструктор. </summary>
		/// <exception cref="Exception"> Создание экземпляра стало невозможным. </exception>
		/// <remarks> Создать «epoll» и запустить поток ожидания. </remarks>
		public PollerLoop ()
		{
			epoll_h = deleg_1.Invoke (5120);
			if (epoll_h < 1)
			{
				throw (new Exception (StringDecoder.EpollCreateFailed ()));
			}
			long nSlots = PlatformNative.GetMaxOpenFiles () + 10L;
			if (nSlots > 65535)
			{
				nSlots = 65535;
			}
			WaitTaskRead0 = new PendingSlot [nSlots];

			new Thread (thread) { IsBackground = true, Priority = ThreadPriority.Highest }.Start (0);
			Clock.AddTickCallback (new WaitCallback (TaskRunTimer));
			Clock.AddTickCallback (new WaitCallback (TaskCheckSpin));
		}
		#endregion
		#region Destructor

		/// <summary> Деструктор. </summary>
		~PollerLoop ()
		{
			try
			{
				Close ();
			}
			catch
			{
			}
		}
		#endregion

		#region thread

		/// <summary> Поток-задача. </summary>
		private unsafe void thread (object Param)
		{
			EpollEvent [] _avo = new EpollEvent [256];
			while (epoll_h != 0)
			{
				int status;
				fixed (EpollEvent* ptrevs = _avo)
				{
					lastPollReturn = 0;
					status = deleg_3.Invoke (epoll_h, ptrevs, 256, -1);
					lastPollReturn = Clock.Seconds;
				}
				if (status < 0)
				{
					if (epoll_h == 0)
					{
						break;
					}
					Errno _err = NativeLibrary.GetLastError ();
					if (Errno.EINTR == _err)
					{
						System.Threading.Thread.Sleep (1);
					}
					else if (Errno.EBADF == _err)
					{
						break;
					}
					else
					{
						System.Threading.Thread.Sleep (100);
					}
				}
				else if (status != 0)
				{
					for (int i = 0; i < status; i++)
					{
						EventFlags _ev = (EventFlags) _avo [i].Events;
						int _data = _avo [i].Data.Descriptor;

						switch (_ev)
						{
							case EventFlags.Readable:
							case EventFlags.Readable | EventFlags.OneShot:
								fn (_data, IoResult.Low);
								break;
							case EventFlags.Priority:
								fn (_data, IoResult.High);
								break;
							default:
								fn (_data, IoResult.Reverse);
								break;
						}
					}
				}
			}
		}
		#endregion

		#region Work (...)

		/// <summary> Запустить поток приёма подключений. </summary>
		internal override void AddWatch (int Handle, bool Event)
		{
			DescriptorWatcher _task = new DescriptorWatcher (Handle, Event);
			_task.Start (handler);
			WaitTaskRead.Add (_task);
		}

		/// <summary> Ждать однократного события дескриптора. </summary>
		/// <remarks> Слот снимается событием или, через 30 с, в <see cref="TaskRunTimer"/>. </remarks>
		internal override unsafe bool Watch (int Handle, IoResult Event, IoCallback Callback)
		{
			if (Handle < 3 || Handle >= WaitTaskRead0.Length)
			{
				return false;
			}
			PendingSlot _slot = new PendingSlot ();
			_slot.descriptor = Handle;
			_slot.callback = Callback;
			_slot.token = TaskCloseHandleBase.Schedule (Handle, 30);
			WaitTaskRead0 [Handle] = _slot;
			Interlocked.Increment (ref TaskCloseHandleLock);
			EpollEvent _ev = new EpollEvent ();
			_ev.Events = Event == IoResult.High ? EventsWrite : EventsRead;
			_ev.Data.Descriptor = Handle;
			if (deleg_2.Invoke (epoll_h, ControlOp.Modify, Handle, &_ev) == 0 || deleg_2.Invoke (epoll_h, ControlOp.Add, Handle, &_ev) == 0)
			{
				return true;
			}
			if (Interlocked.Exchange<PendingSlot> (ref WaitTaskRead0 [Handle], null) != null)
			{
				TaskCloseHandleBase.Cancel (_slot.token, Handle);
				Interlocked.Decrement (ref TaskCloseHandleLock);
			}
			return false;
		}

		/// <summary> Ручное освобождение ресурсов. </summary>
		internal override void Close ()
		{
			if (epoll_h != 0)
			{
				Mono.Unix.Native.Syscall.close (epoll_h);
				epoll_h = 0;
			}
			DisposeWatchers ();
		}


		/// <summary> Остановить потоки приёма подключений. </summary>
		internal override void DisposeWatchers ()
		{
			if (WaitTaskRead.Count < 1)
			{
				return;
			}
			foreach (DescriptorWatcher _task in WaitTaskRead)
			{
				_task.Stop ();
				_task.Dispose ();
			}
			WaitTaskRead.Clear ();
		}
		#endregion
		#region TaskRunTimer / TaskCheckSpin

		/// <summary> Регулярные действия 1 раз в секунду. </summary>
		/// <remarks> Снять с ожидания дескрипторы, у которых истёк срок. </remarks>
		private unsafe void TaskRunTimer (object Param)
		{
			if (TaskCloseHandleLock < 1)
			{
				return;
			}
			long _timenow = Clock.Milliseconds;
			if (_timenow - TaskTimeAtOld < 1000)
			{
				return;
			}
			TaskTimeAtOld = _timenow;

			foreach (int Handle in TaskCloseHandleBase.Tick ())
			{
				if (Handle >= 3)
				{
					deleg_2.Invoke (epoll_h, ControlOp.Delete, Handle, null);
					fn (Handle, IoResult.Timeout);
				}
			}
		}


		/// <summary> Регулярные действия 1 раз в 2 секунды. </summary>
		/// <remarks>
		/// Проверка потоков <see cref="DescriptorWatcher"/>, слишком долго занятых обработкой подключения.
		/// </remarks>
		private void TaskCheckSpin (object Param)
		{
			if (WaitTaskRead.Count < 1)
			{
				return;
			}
			if (Clock.Seconds - TaskTimeSpinOld < 2)
			{
				return;
			}
			TaskTimeSpinOld = Clock.Seconds;

			foreach (DescriptorWatcher _task in WaitTaskRead)
			{
				if (_task != null && _task.IsIdle ())
				{
					WorkerHost.RequestStop ();
				}
			}
		}
		#endregion

		#region Callback

		/// <summary> Передать событие ожидающему обработчику дескриптора. </summary>
		private void fn (int Handle, IoResult Event)
		{
			PendingSlot _callbk = Interlocked.Exchange<PendingSlot> (ref WaitTaskRead0 [Handle], null);
			if (_callbk == null)
			{
				return;
			}
			TaskCloseHandleBase.Cancel (_callbk.token, Handle);
			Interlocked.Decrement (ref TaskCloseHandleLock);
			_callbk.result = Event;
			NativeThreadPool.QueueWorkItem (new WaitCallback (_call), _callbk);
		}
		/// <summary> Слот, выполняемый в потоке пула. </summary>
		private static void _call (object Param)
		{
			PendingSlot c = Param as PendingSlot;
			if (c == null)
			{
				return;
			}
			try
			{
				c.callback (c.result);
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort ();
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region Function init

		/// <summary> Загрузка внешних функций. </summary>
		private static void Load ()
		{
			deleg_1 = NativeLibrary.LoadFunction<CreateCall> (StringDecoder.LibraryName (), StringDecoder.CreateFunctionName ());
			deleg_2 = NativeLibrary.LoadFunction<ControlCall> (StringDecoder.LibraryName (), StringDecoder.ControlFunctionName ());
			deleg_3 = NativeLibrary.LoadFunction<WaitCall> (StringDecoder.LibraryName (), StringDecoder.WaitFunctionName ());
			if (deleg_3 == null || deleg_2 == null || deleg_1 == null)
			{
				throw (new Exception (StringDecoder.LoadFailed ()));
			}
		}
		#endregion

		#region Types

		/// <summary> Ожидающий обработчик дескриптора. </summary>
		private sealed class PendingSlot
		{
			public int descriptor;
			public IoCallback callback;
			public int token;
			public IoResult result = IoResult.Reverse;
		}

		/// <summary> Событие, с точки зрения библиотеки «epoll». </summary>
		[StructLayout (LayoutKind.Explicit)]
		private struct EpollEvent
		{
			/// <summary> Маска событий. </summary>
			[FieldOffset (0x00)] public uint Events;
			/// <summary> Данные пользователя. </summary>
			[FieldOffset (0x04)] public EventData Data;
		}

		/// <summary> Команда управления «epoll». </summary>
		private enum ControlOp : int
		{
			Add = 1,
			Modify = 2,
			Delete = 3,
		}

		private unsafe delegate int ControlCall (int Handle, ControlOp Command, int Descriptor, EpollEvent* Event);

		/// <summary> Данные пользователя, как их видит библиотека С. </summary>
		[StructLayout (LayoutKind.Explicit, Pack = 1, Size = 0x08)]
		private struct EventData
		{
			[FieldOffset (0x00)] public IntPtr Pointer;
			[FieldOffset (0x00)] public int Descriptor;
			[FieldOffset (0x00)] public uint Value32;
			[FieldOffset (0x00)] public ulong RawUnsigned;
			[FieldOffset (0x00)] public long RawSigned;
		}

		/// <summary> Флаги событий. </summary>
		[Flags]
		private enum EventFlags : uint
		{
			Readable = 1u,
			Writable = 2u,
			Priority = 4u,
			ReadNormal = 64u,
			ReadBand = 128u,
			WriteNormal = 256u,
			WriteBand = 512u,
			ErrorCondition = 1024u,
			Hangup = 8u,
			ReadHangup = 16u,
			OneShot = 8192u,
			EdgeTriggered = 1073741824u,
			Wakeup = 2147483648u,
		}

		private delegate int CreateCall (int Size);

		private unsafe delegate int WaitCall (int Handle, EpollEvent* Events, int MaxEvents, int Timeout);

		#endregion
	}
}
