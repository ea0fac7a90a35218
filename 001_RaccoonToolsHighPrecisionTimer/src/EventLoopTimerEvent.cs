namespace Raccoon.Tools.HighPrecisionTimer;

/// <summary>
/// A one-shot awaitable; Task completes at WakeupTimestamp or becomes Canceled.
/// </summary>
public class EventLoopTimerEvent
{
    private TaskCompletionSource TaskCompletionSource { get; } = new();

    internal EventLoopTimerEvent(long id, long wakeupTimestamp)
    {
        Id = id;
        WakeupTimestamp = wakeupTimestamp;
    }
    
    public long Id { get; }
    public long WakeupTimestamp { get; }

    public void SetCancel()
    {
        // Throws if the task already finished, so complete or cancel only once.
        TaskCompletionSource.SetCanceled();
    }

    public void SetComplete()
    {
        TaskCompletionSource.SetResult();
    }

    public Task Task => TaskCompletionSource.Task;
}
