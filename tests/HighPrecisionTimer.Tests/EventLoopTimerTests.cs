using System.Diagnostics;
using Raccoon.Tools.HighPrecisionTimer;
using Xunit;

public class EventLoopTimerTests
{
    [Fact]
    public async Task Timeout_fires_once_after_its_delay()
    {
        using var timer = new EventLoopTimer();
        var clock = Stopwatch.StartNew();
        var fired = new List<long>();
        timer.SetTimeout(() => fired.Add(clock.ElapsedMilliseconds), 80);
        await Task.Delay(300);
        Assert.Single(fired);
        // The lower bound sits 1 ms under the delay because ElapsedMilliseconds truncates; the
        // upper bound leaves room for a loaded machine.
        Assert.InRange(fired[0], 79, 200);
    }

    [Fact]
    public async Task Interval_repeats_until_cleared_even_from_its_own_tick()
    {
        using var timer = new EventLoopTimer();
        int ticks = 0;
        // Declared first so the callback can capture it; the first tick comes 20 ms later, after
        // the id has been assigned.
        long id = 0;
        id = timer.SetInterval(() => { if (++ticks == 3) timer.ClearInterval(id); }, 20);
        await Task.Delay(300);
        Assert.Equal(3, ticks);

        int other = 0;
        long second = timer.SetInterval(() => other++, 20);
        timer.ClearInterval(second);
        await Task.Delay(200);
        // A tick already under way when ClearInterval returns may still run once.
        Assert.InRange(other, 0, 1);
    }

    [Fact]
    public async Task Cleared_timeout_never_fires()
    {
        using var timer = new EventLoopTimer();
        bool fired = false;
        long id = timer.SetTimeout(() => fired = true, 50);
        timer.ClearTimeout(id);
        timer.ClearTimeout(id);   // clearing twice is harmless
        await Task.Delay(200);
        Assert.False(fired);
    }

    [Fact]
    public async Task Wait_and_WaitUntil_complete_at_their_time()
    {
        using var timer = new EventLoopTimer();
        var clock = Stopwatch.StartNew();
        await timer.Wait(60).Task;
        Assert.InRange(clock.ElapsedMilliseconds, 59, 200);
        long at = DateTimeOffset.Now.ToUnixTimeMilliseconds() + 50;
        await timer.WaitUntil(at).Task;
        Assert.True(DateTimeOffset.Now.ToUnixTimeMilliseconds() >= at);
    }

    [Fact]
    public async Task Dispose_stops_the_worker_and_cancels_what_is_pending()
    {
        var timer = new EventLoopTimer();
        var pending = timer.Wait(10_000);
        long cleared = timer.SetTimeout(() => { }, 10_000);
        timer.ClearTimeout(cleared);
        timer.Dispose();
        // WaitAsync bounds the wait, so a task left pending fails with a TimeoutException instead
        // of hanging the run.
        await Assert.ThrowsAnyAsync<TaskCanceledException>(() => pending.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        bool fired = false;
        // After Dispose a new timeout is accepted but never runs.
        timer.SetTimeout(() => fired = true, 10);
        await Task.Delay(200);
        Assert.False(fired);
    }
}
