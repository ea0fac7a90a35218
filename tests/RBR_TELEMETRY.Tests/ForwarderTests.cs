using System;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>The forwarder as Program starts it, on ports of the test's own.</summary>
public class ForwarderTests : IDisposable
{
    readonly UdpPeer game = new UdpPeer();
    readonly UdpPeer consumer = new UdpPeer();
    int receivePort;

    void Start(int port)
    {
        receivePort = port;
        // Each test uses its own receive port; StartAsync is waited on before sending.
        new UdpTelemetryForwarder("127.0.0.1", port, "127.0.0.1", consumer.Port).StartAsync().Wait();
    }

    public void Dispose()
    {
        game.Dispose();
        consumer.Dispose();
    }

    static byte[] Bytes<T>(T value) where T : struct
    {
        var buffer = new byte[Marshal.SizeOf(typeof(T))];
        // Pinned so StructureToPtr writes straight into the array.
        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
        handle.Free();
        return buffer;
    }

    static SPageFilePhysics Physics(byte[] data)
    {
        Assert.Equal(Marshal.SizeOf(typeof(SPageFilePhysics)), data.Length);
        var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        try { return (SPageFilePhysics)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(SPageFilePhysics)); }
        finally { handle.Free(); }
    }

    static TelemetryData Frame(uint step, float speed, float yawRate)
    {
        var t = new TelemetryData { totalSteps_ = step };
        t.control_.gear_ = 3;
        t.control_.throttle_ = 0.9f;
        t.control_.brake_ = 0.6f;
        t.control_.steering_ = -0.5f;
        t.car_.speed_ = speed;
        t.car_.engine_.rpm_ = 6500.7f;
        t.car_.roll_ = 4;
        t.car_.pitch_ = -2;
        t.car_.yaw_ = 90;
        t.car_.velocities_.yaw_ = yawRate;
        t.car_.velocities_.sway_ = 3;
        t.car_.positionX_ = 500;
        t.car_.accelerations_.surge_ = 0.5f;
        t.car_.suspensionLF_.springDeflection_ = 0.05f;
        t.car_.suspensionLB_.springDeflection_ = 0.07f;
        t.car_.suspensionRB_.springForce_ = 1500;
        t.car_.suspensionRF_.wheel_.tire_.temperature_ = 80;
        t.car_.suspensionRF_.wheel_.tire_.pressure_ = 2.1f;
        t.car_.suspensionRF_.wheel_.tire_.segment1_.wear_ = 0.25f;
        t.car_.suspensionLB_.wheel_.brakeDisk_.temperature_ = 300;
        return t;
    }

    SPageFilePhysics Forward(TelemetryData frame)
    {
        game.Send(receivePort, Bytes(frame));
        return Physics(consumer.Next());
    }

    [Fact]
    public void A_telemetry_packet_comes_out_converted_and_a_wrong_length_one_is_dropped()
    {
        Start(16776);
        // A packet of the wrong length is dropped, so the next packet read is the converted frame.
        game.Send(receivePort, new byte[100]);
        var p = Forward(Frame(42, 108, 0.3f));
        Assert.Equal(42, p.packetId);
        Assert.Equal(108, p.speedKmh);
        Assert.Equal(3, p.gear);
        // 6500.7 rpm is cut to 6500.
        Assert.Equal(6500, p.rpms);
        // The car's yaw, pitch and roll become heading, pitch and roll.
        Assert.Equal(new[] { 90f, -2f, 4f }, new[] { p.heading, p.pitch, p.roll });
        Assert.Equal(0.3f, p.localAngularVel[1]);
        // The surge acceleration fills the third slot.
        Assert.Equal(0.5f, p.accG[2]);
        Assert.Equal(3f, p.localVelocity[0]);   // the car's own sideways speed, not its place
        Assert.Equal(new[] { 0.05f, 0.07f }, p.rideHeight);
        Assert.Equal(1500, p.wheelLoad[3]);
        // The inner tyre temperature is expected 5 below the tyre temperature.
        Assert.Equal(new[] { 2.1f, 80f, 75f, 0.25f }, new[] { p.wheelsPressure[1], p.tyreTemp[1], p.tyreTempI[1], p.tyreWear[1] });
        Assert.Equal(300, p.brakeTemp[2]);
        // 108 km/h is 30 m/s, and 100 rad/s means a wheel radius of 0.3 m.
        Assert.Equal(100f, p.wheelAngularSpeed[0], 3);   // m/s over the wheel radius
        Assert.Equal(new[] { 1, 1 }, new[] { p.tcinAction, p.absInAction });
        // 0.1 plus 0.6 times 0.3 gives 0.28.
        Assert.Equal(0.1f + 0.6f * 0.3f, p.wheelSlip[0], 5);
        Assert.Equal(0.05f, p.slipAngle[0], 5);
    }

    [Fact]
    public void Speed_and_yaw_rate_are_smoothed_by_the_filters()
    {
        // A port of its own, since the forwarder of the other test is never stopped.
        Start(16777);
        var first = Forward(Frame(1, 100, 1));
        Assert.Equal(100, first.speedKmh);
        var second = Forward(Frame(2, 200, 1));
        // the first reading is as uncertain as a measurement (R 0.01), so with Q 0.1 the gain is 0.11 / 0.12
        Assert.Equal(100 + 100 * 0.11 / 0.12, second.speedKmh, 1);
        var third = Forward(Frame(3, 200, 1));
        // The same 200 again moves the estimate closer, but never past it.
        Assert.InRange(third.speedKmh, second.speedKmh + 0.1f, 200f);
        // A constant yaw rate stays at 1.
        Assert.Equal(1f, third.localAngularVel[1], 4);
    }
}
