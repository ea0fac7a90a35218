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
        // Only the first of complete or cancel counts; a later one (a second clear, or a clear
        // while the worker completes or drains the event) does nothing.
        TaskCompletionSource.TrySetCanceled();
    }

    public void SetComplete()
    {
        TaskCompletionSource.TrySetResult();
    }

    public Task Task => TaskCompletionSource.Task;
}
