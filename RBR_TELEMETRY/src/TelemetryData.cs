/*
 * Defines the byte layout of one telemetry frame as nested structs. TelemetryData holds a step
 * counter, the Control inputs and the Car state. Car nests Motion, Engine and four Suspension
 * blocks, each Suspension nests a Damper and a Wheel, and each Wheel nests a BrakeDisk and a Tire.
 * Sequential layout with Pack = 1 leaves no padding, so field order and types set every byte
 * offset. Reordering, adding or retyping a field in any struct shifts all later fields.
 */
using System.Runtime.InteropServices;
 
// 按照实际内存布局定义结构体
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct Control
{
    public float steering_;
    public float throttle_;
    public float brake_;
    public float handbrake_;
    public float clutch_;
    /// <summary>
    /// The only int in this struct; it is read as four raw bytes, so swapping it for a float would
    /// misread every field after it.
    /// </summary>
    public int gear_;
    public float footbrakePressure_;
    public float handbrakePressure_;
}
 
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct BrakeDisk
{
    public float layerTemperature_;
    public float temperature_;
    public float wear_;
}
 
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct Motion
{
    public float surge_;
    public float sway_;
    public float heave_;
    public float roll_;
    public float pitch_;
    public float yaw_;
}
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct Damper
{
    public float damage_;
    public float pistonVelocity_;
}
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct Engine
{
    public float rpm_;
    public float radiatorCoolantTemperature_;
    public float engineCoolantTemperature_;
    public float engineTemperature_;
}
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct Car
{
    /// <summary>
    /// Like gear_, this is a four-byte int, not a float, and it sits at the start of Car.
    /// </summary>
    public int index_;
    public float speed_;
    public float positionX_;
    public float positionY_;
    public float positionZ_;
    
    public float roll_;
    public float pitch_;
    public float yaw_;
    
    /// <summary>
    /// Motion and Engine are stored inline, so their sizes add directly to this struct's size.
    /// </summary>
    public Motion velocities_;
    public Motion accelerations_;
    
    public Engine engine_;
    
    /// <summary>
    /// Each Suspension is 44 bytes: two floats, an 8-byte Damper and a 28-byte Wheel (12-byte
    /// BrakeDisk plus 16-byte Tire). The order LF, RF, LB, RB fixes which wheel each block is read
    /// as.
    /// </summary>
    public Suspension suspensionLF_;
    public Suspension suspensionRF_;
    public Suspension suspensionLB_;
    public Suspension suspensionRB_;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct TireSegment
{
    public float wear_;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct Tire
{
    public float pressure_;
    public float temperature_;
    public float carcassTemperature_;
    /// <summary>
    /// Wrapping one float in TireSegment adds no bytes, so Tire is still four floats long.
    /// </summary>
    public TireSegment segment1_;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct Wheel
{
    public BrakeDisk brakeDisk_;
    public Tire tire_;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct Suspension
{
    public float springDeflection_;
    public float springForce_;
    public Damper damper_;
    public Wheel wheel_;
}

/// <summary>
/// 游戏发来的一帧遥测数据（收到的 UDP 包长度必须等于本结构体大小）
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public struct TelemetryData
{
    /// <summary>
    /// With Pack = 1 the frame totals 308 bytes: 4 for this counter, 32 for Control and 272 for
    /// Car.
    /// </summary>
    public uint totalSteps_;
    public Control control_;
    public Car car_;
}
