using System;
using System.Threading;
using Xunit;

/// <summary>Waits for a condition that another thread or program brings about.</summary>
public static class Poll
{
    /// <summary>Checks the condition every 50 ms and fails when it does not hold within the time.</summary>
    public static void Until(Func<bool> done, int seconds = 20)
    {
        bool ok = done();
        for (int i = 0; i < seconds * 20 && !ok; i++)
        {
            Thread.Sleep(50);
            ok = done();
        }
        Assert.True(ok);
    }
}
