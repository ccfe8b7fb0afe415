/*
 * Declares the delegates and the enum for native read outcomes.
 */
namespace App.Native {
	public delegate void ReadHandler(int descriptor, bool secure, uint address, ushort port, bool isSocket);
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
