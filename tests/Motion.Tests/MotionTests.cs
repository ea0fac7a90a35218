using System;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Motion as the Unity host runs it: Start once (it binds UDP 64), then Update each frame.</summary>
public class MotionTests
{
    /// <summary>
    /// Shared by all tests because Start binds UDP 64, which another instance can take only after
    /// OnDestroy.
    /// </summary>
    static readonly GameObject chair = new GameObject();
    static readonly Motion motion = Started();

    static Motion Started()
    {
        var m = new Motion { chair = chair };
        typeof(Motion).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m, null);
        return m;
    }

    /// <summary>
    /// Sends one datagram, then runs Update every 20 ms for up to 2 s until the chair shows it.
    /// </summary>
    static void Frame(string datagram, Func<bool> shown)
    {
        using (var view = new UdpPeer())
        {
            view.Send(64, datagram);
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(20);
                typeof(Motion).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(motion, null);
                if (shown()) return;
            }
        }
    }

    [Fact]
    public void A_datagram_on_port_64_moves_the_chair_and_a_bad_value_reads_as_zero()
    {
        Frame("R=1.5;Y=2;P=-3;H=0.1;F=0.2;T=0.3", () => chair.transform.eulerAngles.y == 2);
        // R, Y and P go to the x, y and z angles.
        Assert.Equal(new[] { 1.5f, 2f, -3f }, new[] { chair.transform.eulerAngles.x, chair.transform.eulerAngles.y, chair.transform.eulerAngles.z });
        // F, H and T go to x, y and z of the position.
        Assert.Equal(new[] { 0.2f, 0.1f, 0.3f }, new[] { chair.transform.position.x, chair.transform.position.y, chair.transform.position.z });

        Frame("R=oops;Y=4;P=-3;H=0.1;F=0.2;T=0.3", () => chair.transform.eulerAngles.y == 4);
        // An unparsable value reads as 0 instead of the whole datagram being dropped.
        Assert.Equal(0f, chair.transform.eulerAngles.x);
        Assert.Equal(4f, chair.transform.eulerAngles.y);

        // the scene ends and the next one's Motion listens on port 64 again
        typeof(Motion).GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(motion, null);
        var next = new Motion { chair = new GameObject() };
        typeof(Motion).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(next, null);
        using (var view = new UdpPeer())
        {
            // Sent again each round because the new listener may not be bound yet; yaw is read
            // without an Update call.
            for (int i = 0; i < 100 && next.yaw != 6; i++, Thread.Sleep(20))
                view.Send(64, "R=0;Y=6;P=0;H=0;F=0;T=0");
            Assert.Equal(6f, next.yaw);
        }
    }
}
