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
		private int EpollHandle;

		/// <summary> Маска событий ожидания чтения. </summary>
		private const uint EventsRead = 3221233665u;

		/// <summary> Маска событий ожидания записи. </summary>
		private const uint EventsWrite = 3221233668u;

		/// <summary> Ожидающие обработчики, по номеру дескриптора. </summary>
		private readonly PendingSlot [] PendingSlots;

		/// <summary> Число ожидающих обработчиков. </summary>
		private volatile int PendingCount;

		private static CreateCall EpollCreate;
		private static ControlCall EpollControl;
		private static WaitCall EpollWait;

		static PollerLoop ()
		{
			Load ();
		}

		/// <summary> Последнее время проверки просроченных ожиданий. </summary>
		private long LastTimeoutCheck = Clock.Milliseconds;

		/// <summary> Список потоков, принимающих подключения. </summary>
		private readonly IList<DescriptorWatcher> Watchers = new List<DescriptorWatcher> ();

		/// <summary> Сроки ожидания дескрипторов. </summary>
		private readonly TimeWheel Timeouts = new TimeWheel ();

		/// <summary> Последняя проверка бездействия потоков. </summary>
		private long LastBusyCheck = Clock.Seconds;

		#region Constructor

		/// <summary> Конструктор. </summary>
		/// <exception cref="Exception"> Создание экземпляра стало невозможным. </exception>
		/// <remarks> Создать «epoll» и запустить поток ожидания. </remarks>
		public PollerLoop ()
		{
			EpollHandle = EpollCreate.Invoke (5120);
			if (EpollHandle < 1)
			{
				throw (new Exception (StringDecoder.EpollCreateFailed ()));
			}
			long nSlots = PlatformNative.GetMaxOpenFiles () + 10L;
			if (nSlots > 65535)
			{
				nSlots = 65535;
			}
			PendingSlots = new PendingSlot [nSlots];

			new Thread (thread) { IsBackground = true, Priority = ThreadPriority.Highest }.Start (0);
			Clock.AddTickCallback (new WaitCallback (ExpireTimeouts));
			Clock.AddTickCallback (new WaitCallback (CheckBusyWatchers));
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
			while (EpollHandle != 0)
			{
				int status;
				fixed (EpollEvent* ptrevs = _avo)
				{
					lastPollReturn = 0;
					status = EpollWait.Invoke (EpollHandle, ptrevs, 256, -1);
					lastPollReturn = Clock.Seconds;
				}
				if (status < 0)
				{
					if (EpollHandle == 0)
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
								Dispatch (_data, IoResult.Low);
								break;
							case EventFlags.Priority:
								Dispatch (_data, IoResult.High);
								break;
							default:
								Dispatch (_data, IoResult.Reverse);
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
			Watchers.Add (_task);
		}

		/// <summary> Ждать однократного события дескриптора. </summary>
		/// <remarks> Слот снимается событием или, через 30 с, в <see cref="ExpireTimeouts"/>. </remarks>
		internal override unsafe bool Watch (int Handle, IoResult Event, IoCallback Callback)
		{
			if (Handle < 3 || Handle >= PendingSlots.Length)
			{
				return false;
			}
			PendingSlot _slot = new PendingSlot ();
			_slot.descriptor = Handle;
			_slot.callback = Callback;
			_slot.token = Timeouts.Schedule (Handle, 30);
			PendingSlots [Handle] = _slot;
			Interlocked.Increment (ref PendingCount);
			EpollEvent _ev = new EpollEvent ();
			_ev.Events = Event == IoResult.High ? EventsWrite : EventsRead;
			_ev.Data.Descriptor = Handle;
			if (EpollControl.Invoke (EpollHandle, ControlOp.Modify, Handle, &_ev) == 0 || EpollControl.Invoke (EpollHandle, ControlOp.Add, Handle, &_ev) == 0)
			{
				return true;
			}
			if (Interlocked.Exchange<PendingSlot> (ref PendingSlots [Handle], null) != null)
			{
				Timeouts.Cancel (_slot.token, Handle);
				Interlocked.Decrement (ref PendingCount);
			}
			return false;
		}

		/// <summary> Ручное освобождение ресурсов. </summary>
		internal override void Close ()
		{
			if (EpollHandle != 0)
			{
				Mono.Unix.Native.Syscall.close (EpollHandle);
				EpollHandle = 0;
			}
			DisposeWatchers ();
		}


		/// <summary> Остановить потоки приёма подключений. </summary>
		internal override void DisposeWatchers ()
		{
			if (Watchers.Count < 1)
			{
				return;
			}
			foreach (DescriptorWatcher _task in Watchers)
			{
				_task.Stop ();
				_task.Dispose ();
			}
			Watchers.Clear ();
		}
		#endregion
		#region ExpireTimeouts / CheckBusyWatchers

		/// <summary> Регулярные действия 1 раз в секунду. </summary>
		/// <remarks> Снять с ожидания дескрипторы, у которых истёк срок. </remarks>
		private unsafe void ExpireTimeouts (object Param)
		{
			if (PendingCount < 1)
			{
				return;
			}
			long _timenow = Clock.Milliseconds;
			if (_timenow - LastTimeoutCheck < 1000)
			{
				return;
			}
			LastTimeoutCheck = _timenow;

			foreach (int Handle in Timeouts.Tick ())
			{
				if (Handle >= 3)
				{
					EpollControl.Invoke (EpollHandle, ControlOp.Delete, Handle, null);
					Dispatch (Handle, IoResult.Timeout);
				}
			}
		}


		/// <summary> Регулярные действия 1 раз в 2 секунды. </summary>
		/// <remarks>
		/// Проверка потоков <see cref="DescriptorWatcher"/>, слишком долго занятых обработкой подключения.
		/// </remarks>
		private void CheckBusyWatchers (object Param)
		{
			if (Watchers.Count < 1)
			{
				return;
			}
			if (Clock.Seconds - LastBusyCheck < 2)
			{
				return;
			}
			LastBusyCheck = Clock.Seconds;

			foreach (DescriptorWatcher _task in Watchers)
			{
				if (_task != null && _task.IsStuck ())
				{
					WorkerHost.RequestStop ();
				}
			}
		}
		#endregion

		#region Callback

		/// <summary> Передать событие ожидающему обработчику дескриптора. </summary>
		private void Dispatch (int Handle, IoResult Event)
		{
			PendingSlot _callbk = Interlocked.Exchange<PendingSlot> (ref PendingSlots [Handle], null);
			if (_callbk == null)
			{
				return;
			}
			Timeouts.Cancel (_callbk.token, Handle);
			Interlocked.Decrement (ref PendingCount);
			_callbk.result = Event;
			NativeThreadPool.QueueWorkItem (new WaitCallback (RunSlot), _callbk);
		}
		/// <summary> Слот, выполняемый в потоке пула. </summary>
		private static void RunSlot (object Param)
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
			EpollCreate = NativeLibrary.LoadFunction<CreateCall> (StringDecoder.LibraryName (), StringDecoder.CreateFunctionName ());
			EpollControl = NativeLibrary.LoadFunction<ControlCall> (StringDecoder.LibraryName (), StringDecoder.ControlFunctionName ());
			EpollWait = NativeLibrary.LoadFunction<WaitCall> (StringDecoder.LibraryName (), StringDecoder.WaitFunctionName ());
			if (EpollWait == null || EpollControl == null || EpollCreate == null)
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
