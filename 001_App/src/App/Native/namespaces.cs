/*
 * Declares delegates and enums for native read outcomes, ranked configuration options, and a file
 * status record with its success code.
 */
namespace App.Native {
	public delegate void ReadHandler(int descriptor, bool success, uint mask, ushort size, bool pending);
	/// <summary>
	/// Neutral is 0, so an uninitialised IoResult reads as Neutral; Reverse is the only negative
	/// value.
	/// </summary>
	public enum IoResult {
		Low = 1,
		High = 2,
		Neutral = 0,
		Reverse = -1,
		Timeout = 3,
	}

	public delegate void IoCallback(IoResult result);
}

namespace App.Configuration {

	/// <summary>
	/// Each pair N takes 2N for Primary and 2N+1 for Secondary, e.g. Pair3Secondary = 7.
	/// </summary>
	public enum PairSlot : byte {
		Pair0Primary = 0,
		Pair0Secondary = 1,
		Pair1Primary = 2,
		Pair1Secondary = 3,
		Pair2Primary = 4,
		Pair2Secondary = 5,
		Pair3Primary = 6,
		Pair3Secondary = 7,
		Pair4Primary = 8,
		Pair4Secondary = 9,
		Pair5Primary = 10,
		Pair5Secondary = 11,
	}

	[System.Flags]
	public enum Toggles : byte {
		None = 0,
		Enabled = 1,
	}

	public enum Phase {
		Initial = 0,
		Intermediate = 1,
		Final = 2,
	}

	public enum Shift {
		Origin = 0,
		Before = -1,
		Behind = -2,
	}

	public enum Rank : ushort {
		First = 1,
		Second = 2,
		Third = 3,
	}

	public enum Sector : byte {
		Alpha = 0,
		Beta = 1,
		Gamma = 2,
		Delta = 3,
	}
}

namespace System.IO
{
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
