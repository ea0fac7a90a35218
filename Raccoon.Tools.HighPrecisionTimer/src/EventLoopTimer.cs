/*
 * Runs timers on one dedicated worker thread that loops over a priority queue of events ordered by
 * wakeup time in Unix milliseconds. It completes each event whose time has come and discards
 * events that were cancelled. WaitUntil and Wait create the events and also record them by id, so
 * ClearTimeout can cancel them. SetWhen and SetTimeout await an event on the thread pool and then
 * run the callback. SetInterval chains these timeouts under one fixed id for as long as that id
 * stays registered. On Windows, the constructor raises the system timer resolution to 1 ms and
 * Dispose restores it.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Raccoon.Tools.HighPrecisionTimer;

public sealed class EventLoopTimer : IDisposable
{
    private static class WinPInvoke
    {
        [DllImport("Winmm.dll", EntryPoint = "timeBeginPeriod")]
        internal static extern uint timeBeginPeriod(uint uPeriod);

        [DllImport("Winmm.dll", EntryPoint = "timeEndPeriod")]
        internal static extern uint timeEndPeriod(uint uPeriod);
    }

    private readonly Thread _workerThread;
    /// <summary>
    /// Used only for Poll, as a brief wait when the queue is empty.
    /// </summary>
    private readonly Socket _pollSocket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
    /// <summary>
    /// The priority is the wakeup timestamp, so the earliest event is at the head; every access
    /// from more than one thread is made under a lock on this queue.
    /// </summary>
    private readonly PriorityQueue<EventLoopTimerEvent, long> _eventsQueue = new();
    /// <summary>
    /// Maps an event id to its pending event so ClearTimeout can reach it; the worker removes an
    /// entry once the event is completed or dropped.
    /// </summary>
    private readonly ConcurrentDictionary<long, EventLoopTimerEvent> _eventsEntries = new();
    /// <summary>
    /// Maps an interval id to its current inner event id; the value stays 0 until the first wait is
    /// registered.
    /// </summary>
    private readonly ConcurrentDictionary<long, long> _intervalEvents = new();

    /// <summary>
    /// Interval ids and event ids share this counter, so they never collide within one timer, and
    /// the first id is 1, which keeps 0 free to mean a new interval.
    /// </summary>
    private long _eventBaseId;
    private volatile bool _pollLoopStopFlag;

    public EventLoopTimer()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            WinPInvoke.timeBeginPeriod(1);
        }

        // The thread is left in the foreground, so it keeps running until Dispose sets the stop
        // flag.
        _workerThread = new Thread(PollEventsQueue);
        _workerThread.Start();
    }

    public void ClearInterval(long intervalEventId)
    {
        // An unknown or already cleared id does nothing. Removing the entry is what stops the
        // chain, because the continuation checks for it before rescheduling.
        if (_intervalEvents.TryGetValue(intervalEventId, out var eventId))
        {
            ClearTimeout(eventId);
            _intervalEvents.TryRemove(intervalEventId, out _);
        }
    }

    public long SetInterval(Action callback, long intervalTime, long intervalEventId = 0)
    {
        if (intervalEventId == 0)
        {
            intervalEventId = Interlocked.Increment(ref _eventBaseId);
            // Registered at once, so a ClearInterval before the first wait is not lost.
            _intervalEvents[intervalEventId] = 0;
        }

        Task.Run(async () =>
        {
            try
            {
                // The callback runs before the first wait. With intervalTime 100 and a callback
                // taking 20 ms, consecutive runs start about 120 ms apart.
                callback();
                var waitEvent = Wait(intervalTime);
                // The interval id stays fixed while the inner timeout id changes every cycle;
                // mapping it here lets ClearInterval cancel the wait that is currently pending.
                // Only an id still registered is updated: a ClearInterval from the callback stays.
                if (_intervalEvents.TryGetValue(intervalEventId, out var previousId))
                    _intervalEvents.TryUpdate(intervalEventId, waitEvent.Id, previousId);
                // A cancelled wait throws TaskCanceledException here, which ends the chain
                // silently.
                await waitEvent.Task;
                if (_intervalEvents.ContainsKey(intervalEventId))
                {
                    // This starts a new Task.Run and returns, so repeated cycles do not nest.
                    SetInterval(callback, intervalTime, intervalEventId);
                }
            }
            catch (TaskCanceledException)
            {
                // ignore
            }
        });
        return intervalEventId;
    }

    public long SetTimeout(Action callback, long timePeriod)
    {
        return SetWhen(callback, DateTimeOffset.Now.ToUnixTimeMilliseconds() + timePeriod);
    }

    public void ClearTimeout(long eventId)
    {
        // Has no effect once the worker has removed the event.
        if (_eventsEntries.TryGetValue(eventId, out var timerEvent) && timerEvent != null)
        {
            timerEvent.SetCancel();
        }
    }

    public long SetWhen(Action callback, long wakeupTimestamp)
    {
        // The event is registered before the task starts, so the returned id can be cleared at
        // once.
        var timerEvent = WaitUntil(wakeupTimestamp);
        Task.Run(async () =>
        {
            try
            {
                await timerEvent.Task;
                callback();
            }
            catch (TaskCanceledException)
            {
                // ignore
            }
        });
        return timerEvent.Id;
    }

    public EventLoopTimerEvent Wait(long waitTimePeriod)
    {
        return WaitUntil(DateTimeOffset.Now.ToUnixTimeMilliseconds() + waitTimePeriod);
    }

    public EventLoopTimerEvent WaitUntil(long wakeupTimestamp)
    {
        var id = Interlocked.Increment(ref _eventBaseId);
        var timerEvent = new EventLoopTimerEvent(id, wakeupTimestamp);
        // The event goes into the dictionary before the queue, so by the time the worker can
        // dequeue it, the removal by id finds it.
        _eventsEntries.TryAdd(timerEvent.Id, timerEvent);
        lock (_eventsQueue)
        {
            _eventsQueue.Enqueue(timerEvent, wakeupTimestamp);
        }
        return timerEvent;
    }

    private void PollEventsQueue()
    {
        try
        {
            while (!_pollLoopStopFlag)
            {
                // An unlocked count check keeps the empty case cheap; the check is repeated inside
                // the lock.
                if (_eventsQueue.Count > 0)
                {
                    lock (_eventsQueue)
                    {
                        if (_eventsQueue.Count > 0 &&
                            _eventsQueue.TryPeek(out var timerEvent, out var wakeupTimestamp) && timerEvent != null)
                        {
                            // Only the head is inspected. If events are due at 100 and 200 and the
                            // second is cancelled, it stays queued until the first completes.
                            if (timerEvent.Task.Status != TaskStatus.Canceled)
                            {
                                if (DateTimeOffset.Now.ToUnixTimeMilliseconds() >= wakeupTimestamp)
                                {
                                    _eventsQueue.Dequeue();
                                    _eventsEntries.TryRemove(timerEvent.Id, out _);
                                    timerEvent.SetComplete();
                                }
                            }
                            else
                            {
                                _eventsQueue.Dequeue();
                                _eventsEntries.TryRemove(timerEvent.Id, out _);
                            }
                        }
                    }
                }
                else
                {
                    _pollSocket.Poll(1, SelectMode.SelectRead);
                }
            }

            // After a stop, the remaining events are settled. One due at t+50 at stop time t is
            // cancelled, while one due at t-5 is completed.
            while (_eventsQueue.Count > 0)
            {
                // An event already cancelled by ClearTimeout is only dropped.
                if (_eventsQueue.TryDequeue(out var timerEvent, out _) && timerEvent != null && !timerEvent.Task.IsCompleted)
                {
                    if (DateTimeOffset.Now.ToUnixTimeMilliseconds() < timerEvent.WakeupTimestamp)
                    {
                        timerEvent.SetCancel();
                    }
                    else
                    {
                        timerEvent.SetComplete();
                    }

                    _eventsEntries.TryRemove(timerEvent.Id, out _);
                }
            }
        }
        catch (ThreadInterruptedException)
        {
            // ignore
        }
    }

    public void Dispose()
    {
        // The loop rereads this flag on each pass; Dispose does not wait for the thread to finish.
        _pollLoopStopFlag = true;
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            WinPInvoke.timeEndPeriod(1);
        }

        GC.SuppressFinalize(this);
    }
}
