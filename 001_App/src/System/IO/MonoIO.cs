/*
 * Declares file, pipe, handle and lock operations on raw IntPtr handles, whose bodies the Mono
 * runtime supplies, as InternalCall marks, and the error code and file status record they use.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;

namespace System.IO
{
	internal sealed class MonoIO
	{
		/// <summary>
		/// Failure comes back through the MonoIOError out parameter rather than as an exception.
		/// Mono 6.8 binds this call for a char* name only (a string one throws MissingMethodException).
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public extern static unsafe IntPtr Open(char* filename, FileMode mode, FileAccess access, FileShare share, FileOptions options, out MonoIOError error);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public extern static bool Close(IntPtr handle, out MonoIOError error);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public extern static bool GetFileStat(string path, out MonoIOStat stat, out MonoIOError error);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public extern static bool CreatePipe(out IntPtr readHandle, out IntPtr writeHandle);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public extern static bool DuplicateHandle(IntPtr sourceProcessHandle, IntPtr sourceHandle, IntPtr targetProcessHandle, out IntPtr targetHandle, int access, int inherit, int options);

		/// <summary>
		/// Lock and Unlock cover length bytes starting at position, and report problems only
		/// through error.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public extern static void Lock(IntPtr handle, long position, long length, out MonoIOError error);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public extern static void Unlock(IntPtr handle, long position, long length, out MonoIOError error);
	}

	internal enum MonoIOError
	{
		/// <summary>
		/// Being zero, a default MonoIOError equals ERROR_SUCCESS.
		/// </summary>
		ERROR_SUCCESS = 0
	}
	internal struct MonoIOStat
	{
		public string Name;
		public FileAttributes Attributes;
		public long Length;
		public long CreationTime;
		public long LastAccessTime;
		public long LastWriteTime;
	}
}
