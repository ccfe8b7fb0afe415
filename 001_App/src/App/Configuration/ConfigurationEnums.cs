/*
 * Declares enums for ranked configuration options.
 */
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
