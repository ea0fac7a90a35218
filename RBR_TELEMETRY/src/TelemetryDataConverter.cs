/*
 * Turns one decoded TelemetryData into a newly built SPageFilePhysics. Each array field is
 * allocated first, then scalars and three-component vectors are copied across. MapWheelData fills
 * the per-wheel arrays, and fields with no source get fixed constants or rough estimates. The
 * methods are static and share no state. InitializeArrays must run before any indexed write,
 * because a new SPageFilePhysics starts with null array fields.
 */
using System;
 
public class TelemetryDataConverter
{
    public static SPageFilePhysics ConvertToForzaFormat(TelemetryData input)
    {
        var output = new SPageFilePhysics();
        
        // 初始化数组
        InitializeArrays(ref output);
        
        // 基本映射
        output.packetId = (int)input.totalSteps_;
        // Each control and engine value is copied as it stands, with no rescaling. rpms is cast to
        // int, so any fractional part is dropped.
        output.gas = input.control_.throttle_;
        output.brake = input.control_.brake_;
        output.fuel = input.control_.throttle_;
        output.gear = input.control_.gear_;
        output.rpms = (int)input.car_.engine_.rpm_;
        output.steerAngle = input.control_.steering_;
        output.speedKmh = input.car_.speed_;
        output.clutch = input.control_.clutch_;
        
        // 向量映射
        output.velocity[0] = input.car_.velocities_.sway_;
        output.velocity[1] = input.car_.velocities_.heave_;
        output.velocity[2] = input.car_.velocities_.surge_;
        
        output.accG[0] = input.car_.accelerations_.sway_;
        output.accG[1] = input.car_.accelerations_.heave_;
        output.accG[2] = input.car_.accelerations_.surge_;
        
        // 角速度映射
        output.localAngularVel[0] = input.car_.velocities_.pitch_;
        output.localAngularVel[1] = input.car_.velocities_.yaw_;
        output.localAngularVel[2] = input.car_.velocities_.roll_;
        
        // 姿态信息
        output.heading = input.car_.yaw_;
        output.pitch = input.car_.pitch_;
        output.roll = input.car_.roll_;
        
        // 局部速度（车身坐标，与 velocity 同序）
        output.localVelocity[0] = input.car_.velocities_.sway_;
        output.localVelocity[1] = input.car_.velocities_.heave_;
        output.localVelocity[2] = input.car_.velocities_.surge_;
        
        // 悬挂和轮胎数据映射
        MapWheelData(input, ref output);
        
        // 模拟数据
        output.currentMaxRpm = 8000.0f;
        output.turboBoost = 0.0f;
        output.pitLimiterOn = 0;
        output.autoShifterOn = 0;
        output.isAIControlled = 0;
        output.drsAvailable = 0;
        output.drsEnabled = 0;
        // Both tests are strict. A throttle of 0.85 gives 1 and exactly 0.8 gives 0. A brake of
        // 0.5 gives 0 and 0.6 gives 1.
        output.tcinAction = input.control_.throttle_ > 0.8f ? 1 : 0;
        output.absInAction = input.control_.brake_ > 0.5 ? 1 : 0;
        output.brakeBias = 0.6f;
        
        // 性能指标
        output.performanceMeter = input.car_.speed_ / 200.0f;
        output.airTemp = 20.0f;
        output.roadTemp = 25.0f;
        output.airDensity = 1.2f;
        output.cgHeight = 0.5f;
        
        // 临时覆盖
        output.rideHeight[0] = input.car_.suspensionLF_.springDeflection_;
        output.rideHeight[1] = input.car_.suspensionLB_.springDeflection_;
        
        return output;
    }
    
    /// <summary>
    /// SPageFilePhysics is a struct, so it is passed by ref. Without ref, the new arrays would be
    /// set on a copy and the caller's fields would stay null. The lengths match the later writes:
    /// indices 0–2 for vectors, 0–3 per wheel, and 0–1 for rideHeight.
    /// </summary>
    private static void InitializeArrays(ref SPageFilePhysics output)
    {
        output.velocity = new float[3];
        output.accG = new float[3];
        output.wheelSlip = new float[4];
        output.wheelLoad = new float[4];
        output.wheelsPressure = new float[4];
        output.wheelAngularSpeed = new float[4];
        output.tyreWear = new float[4];
        output.tyreDirtyLevel = new float[4];
        output.tyreCoreTemperature = new float[4];
        output.camberRAD = new float[4];
        output.suspensionTravel = new float[4];
        output.carDamage = new float[5];
        output.rideHeight = new float[2];
        output.localAngularVel = new float[3];
        output.brakeTemp = new float[4];
        output.tyreTempI = new float[4];
        output.tyreTempM = new float[4];
        output.tyreTempO = new float[4];
        output.tyreContactPoint = new float[12];
        output.tyreContactNormal = new float[12];
        output.tyreContactHeading = new float[12];
        output.localVelocity = new float[3];
        output.mz = new float[4];
        output.fx = new float[4];
        output.fy = new float[4];
        output.slipRatio = new float[4];
        output.slipAngle = new float[4];
        output.suspensionDamage = new float[4];
        output.tyreTemp = new float[4];
    }
    
    private static void MapWheelData(TelemetryData input, ref SPageFilePhysics output)
    {
        // The array order sets each wheel index: 0 is left-front, 1 right-front, 2 left-rear and 3
        // right-rear. Every per-wheel array uses this order.
        var suspensions = new[] 
        { 
            input.car_.suspensionLF_, 
            input.car_.suspensionRF_,
            input.car_.suspensionLB_, 
            input.car_.suspensionRB_ 
        };
        
        for (int i = 0; i < 4; i++)
        {
            // 悬挂
            output.suspensionTravel[i] = suspensions[i].springDeflection_;
            output.suspensionDamage[i] = suspensions[i].damper_.damage_;
            
            // 轮胎
            output.wheelsPressure[i] = suspensions[i].wheel_.tire_.pressure_;
            output.tyreTemp[i] = suspensions[i].wheel_.tire_.temperature_;
            output.tyreCoreTemperature[i] = suspensions[i].wheel_.tire_.carcassTemperature_;
            // Inner and outer temperatures are the tire temperature minus 5, and the middle one is
            // unchanged. For example, 80 gives 75, 80 and 75.
            output.tyreTempI[i] = suspensions[i].wheel_.tire_.temperature_ - 5.0f;
            output.tyreTempM[i] = suspensions[i].wheel_.tire_.temperature_;
            output.tyreTempO[i] = suspensions[i].wheel_.tire_.temperature_ - 5.0f;
            output.tyreWear[i] = suspensions[i].wheel_.tire_.segment1_.wear_;
            
            // 刹车
            output.brakeTemp[i] = suspensions[i].wheel_.brakeDisk_.temperature_;
            
            // 载荷
            output.wheelLoad[i] = suspensions[i].springForce_;
            
            // 滑移（模拟计算）
            output.wheelSlip[i] = 0.1f + input.control_.brake_ * 0.3f;
            output.slipRatio[i] = output.wheelSlip[i];
            output.slipAngle[i] = Math.Abs(input.control_.steering_) * 0.1f;
            
            // 角速度（估算）
            output.wheelAngularSpeed[i] = (input.car_.speed_ / 3.6f) / 0.3f; // 速度/轮半径
        }
    }
}
