using System.IO;
using App.Resources;
using Mono.Unix.Native;

namespace FileServer
{
    /// <summary>
    /// Removes the per-pid work directory that Program.Main creates, as Program's finally does.
    /// ServerHost.Shutdown runs it once the sites are gone, and WorkerHost runs it again as its
    /// last step, because Syscall._exit and Environment.Exit skip that finally.
    /// </summary>
    internal static class ProcessCleanup
    {
        internal static void Run()
        {
            string workDir = Path.Combine(StringDecoder.WorkRoot(), StringDecoder.WorkDirPrefix() + Syscall.getpid());
            if (Directory.Exists(workDir))
            {
                try { Directory.Delete(workDir, true); }
                catch { }
            }
        }
    }
}
