// Shows the timer library: a timeout, an interval cleared after a few ticks, a Wait, Dispose.
using System.Diagnostics;
using Raccoon.Tools.HighPrecisionTimer;

var timer = new EventLoopTimer();
var clock = Stopwatch.StartNew();

timer.SetTimeout(() => Console.WriteLine($"timeout fired at {clock.ElapsedMilliseconds} ms (asked 100)"), 100);

int ticks = 0;
long interval = 0;
interval = timer.SetInterval(() =>
{
    Console.WriteLine($"interval tick {++ticks} at {clock.ElapsedMilliseconds} ms");
    if (ticks == 5) timer.ClearInterval(interval);
}, 20);

await timer.Wait(300).Task;
Console.WriteLine($"Wait(300) done at {clock.ElapsedMilliseconds} ms, {ticks} ticks");

timer.Dispose();
Console.WriteLine("disposed");
