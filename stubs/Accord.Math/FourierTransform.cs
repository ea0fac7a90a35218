// Stand-in for Accord.Math (not served): the in-place FFT that SIXSTICKPRO's FileRecoder calls,
// handed on to MathNet.Numerics' Fourier transform (no scaling forward, 1/n backward).
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace Accord.Math
{
    public static class FourierTransform
    {
        public enum Direction { Forward = 1, Backward = -1 }

        public static void FFT(Complex[] data, Direction direction)
        {
            if (direction == Direction.Forward) Fourier.Forward(data, FourierOptions.Matlab);
            else Fourier.Inverse(data, FourierOptions.Matlab);
        }
    }
}
