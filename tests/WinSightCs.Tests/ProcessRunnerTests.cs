using System.ComponentModel;
using WinSightCs.Helpers;

namespace WinSightCs.Tests;

public class ProcessRunnerTests
{
    [Fact]
    public async Task RunToCallback_HandsEachLineToTheCallbackInOrder()
    {
        var lines = new List<string>();

        // Runs through sh, so these tests need a POSIX shell on the path.
        await ProcessRunner.RunToCallback(lines.Add, "sh", "-c \"echo one; echo two; echo three\"");

        Assert.Equal(new[] { "one", "two", "three" }, lines);
    }

    [Fact]
    public async Task RunToCallback_CallsBackOnTheCallersSynchronizationContext()
    {
        var context = new PostingContext();
        var seen = new List<SynchronizationContext?>();
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(context);
        Task run;
        try
        {
            // Started while PostingContext is current so the call can capture it. The previous
            // context is restored before the await, so only the callbacks go through it.
            run = ProcessRunner.RunToCallback(_ => seen.Add(SynchronizationContext.Current), "sh", "-c \"echo one; sleep 0.2; echo two\"");
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        await run;

        Assert.Equal(2, seen.Count);
        Assert.All(seen, current => Assert.Same(context, current));
    }

    [Fact]
    public async Task RunCaptureAsync_ReturnsTheExitCodeAndTheOutput()
    {
        // The stderr line must not appear in the output.
        var (exitCode, output) = await ProcessRunner.RunCaptureAsync("sh", "-c \"echo '[]'; echo ignored >&2; exit 3\"");

        Assert.Equal(3, exitCode);
        Assert.Equal("[]", output.Trim());
    }

    [Fact]
    public async Task RunToCallback_ProgramThatDoesNotExist_Throws()
    {
        await Assert.ThrowsAsync<Win32Exception>(() => ProcessRunner.RunToCallback(_ => { }, "winsight-no-such-program", ""));
    }

    /// <summary>
    /// Runs each posted callback on the thread pool with this context current, as a UI context
    /// runs it on its own thread.
    /// </summary>
    private sealed class PostingContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object? state) =>
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Pool threads have no context of their own. Set it for the callback, and clear it
                // before the thread is reused.
                SetSynchronizationContext(this);
                try
                {
                    callback(state);
                }
                finally
                {
                    SetSynchronizationContext(null);
                }
            });
    }
}
