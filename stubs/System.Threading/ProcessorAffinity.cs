// Stand-in for Thread.SetProcessorAffinity of the Xbox 360's .NET Compact Framework, which pins a thread to one
// of the Xbox's six hardware threads. This machine's threads have no such call: it does nothing here, and the
// operating system places the game's threads. It is an extension method in the global namespace, so that every
// caller of Thread.CurrentThread.SetProcessorAffinity(...) finds it.
using System.Threading;

public static class ProcessorAffinity
{
    public static void SetProcessorAffinity(this Thread Thread, params int[] HardwareThreads)
    {
        // The Xbox hardware thread numbers (0-5) mean nothing on this machine.
    }
}
