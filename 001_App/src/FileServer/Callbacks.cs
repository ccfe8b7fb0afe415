/*
 * Defines callback signatures that hand back the channel and caller state.
 */
namespace FileServer {
	public delegate void ReadCallback(IoChannel channel, App.Native.IoResult result, object state);

	public delegate void CompletionCallback(IoChannel channel, object state, bool completed);
}
