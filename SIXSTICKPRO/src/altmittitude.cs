/*
 * Produces a sine value of the given amplitude whose phase advances by a random step on each call.
 * The step is 0.001 times a value between 0.01 and 20 times period, so with period 1 it lies
 * between 0.00001 and 0.02.
 */
using System;

namespace SIXSTICKPRO
{
    public class altmittitude
    {
        float trigonometric_time;
        float trigonometric;
        float GenerateRandomAroundCenter(float center)
        {
            float min = center * 0.01f;    
            float max = center * 20f; 

            float randomValue = (float)Random.Shared.NextSingle();
            return min + randomValue * (max - min);
        }
        public float six_trigonometric_motion_forward_data(float period,float Amplitude)
        {
            trigonometric_time += 0.001f*GenerateRandomAroundCenter(period);
            return (float)(Amplitude * Math.Sin(trigonometric_time * Math.PI));
        }
    }
}
