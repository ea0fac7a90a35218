using System.Runtime.InteropServices;

/// <summary>
/// 转发出去的物理数据帧：只含转换器写入的字段，数组长度与 InitializeArrays 一致
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
public struct SPageFilePhysics
{
    /// <summary>
    /// Sequential layout with Pack = 4 and only 4-byte int and float fields, so there is no
    /// padding. The struct holds 162 values in 648 bytes, and each field's offset is the sum of
    /// everything above it.
    /// </summary>
    public int packetId;
    public float gas;
    public float brake;
    public float fuel;
    public int gear;
    public int rpms;
    public float steerAngle;
    public float speedKmh;
    /// <summary>
    /// Each ByValArray must hold SizeConst elements when marshalled; a shorter array makes
    /// marshalling throw. Changing a SizeConst or the field order moves every later field for
    /// whoever reads the frame.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] velocity;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] accG;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] wheelSlip;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] wheelLoad;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] wheelsPressure;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] wheelAngularSpeed;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreWear;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreDirtyLevel;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreCoreTemperature;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] camberRAD;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] suspensionTravel;
    public float heading;
    public float pitch;
    public float roll;
    public float cgHeight;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public float[] carDamage;
    public int pitLimiterOn;
    public int autoShifterOn;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public float[] rideHeight;
    public float turboBoost;
    public float airDensity;
    public float airTemp;
    public float roadTemp;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] localAngularVel;
    public float performanceMeter;
    public int drsAvailable;
    public int drsEnabled;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] brakeTemp;
    public float clutch;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreTempI;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreTempM;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreTempO;
    public int isAIControlled;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public float[] tyreContactPoint;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public float[] tyreContactNormal;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public float[] tyreContactHeading;
    public float brakeBias;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] localVelocity;
    public float currentMaxRpm;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mz;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] fx;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] fy;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] slipRatio;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] slipAngle;
    public int tcinAction;
    public int absInAction;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] suspensionDamage;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreTemp;
}
