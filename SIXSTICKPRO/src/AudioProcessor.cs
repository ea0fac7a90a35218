using System;
using System.Linq;
using System.Threading;
using static SIXSTICKPRO.audio;
using NAudio.CoreAudioApi;
using NAudio.Dsp;
using NAudio.Wave;

namespace SIXSTICKPRO
{
    public class AudioProcessor
    {
        // FIR Low Pass Filter Coefficients (Windowed Sinc)
        private static float[] DesignFirLowPass(float cutoffFreq, int sampleRate, int tapCount)
        {
            float[] coeffs = new float[tapCount];
            // Cutoff in radians per sample, e.g. 150 Hz at 48000 Hz gives about 0.0196.
            float omega = 2 * MathF.PI * cutoffFreq / sampleRate;
            float scale = 1.0f / tapCount;

            for (int i = 0; i < tapCount; i++)
            {
                // The centre tap takes the sinc limit omega/π, avoiding division by zero; every
                // tap is scaled by 1/tapCount.
                if (i == tapCount / 2)
                {
                    coeffs[i] = omega / MathF.PI * scale;
                }
                else
                {
                    coeffs[i] = MathF.Sin(omega * (i - tapCount / 2)) /
                                (MathF.PI * (i - tapCount / 2)) * scale;
                }
            }

            return coeffs;
        }

        // Apply FIR filter to a float array
        private static float[] ApplyFirFilter(float[] input, float[] coefficients)
        {
            float[] output = new float[input.Length];

            for (int n = 0; n < input.Length; n++)
            {
                float sum = 0;
                for (int k = 0; k < coefficients.Length; k++)
                {
                    // Samples before the start of input count as zero; no state carries between
                    // calls.
                    if (n - k < 0) continue;
                    sum += input[n - k] * coefficients[k];
                }
                output[n] = sum;
            }

            return output;
        }

        public void startAudioProcessor()
        {
            // Background thread: the endless loop below must not keep the program alive.
            var thread = new Thread(AudioProcessorinit) { IsBackground = true };
            thread.Start();
        }
        public void AudioProcessorinit()
        {
            // 1. 配置WASAPI捕获（使用默认扬声器）
            var capture = new WasapiLoopbackCapture();  // 关键：使用扬声器回环捕获
            var sampleRate = capture.WaveFormat.SampleRate;
            var channels = capture.WaveFormat.Channels;

            // 2. 设置输出设备（用于播放过滤后的音频）: not the captured speaker, whose loopback would take
            // the amplified sound in again, but the first other active output (the shaker's)
            var bufferedProvider = new BufferedWaveProvider(capture.WaveFormat);
            string speakerId = WasapiLoopbackCapture.GetDefaultLoopbackCaptureDevice().ID;
            MMDevice shaker = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).FirstOrDefault(d => d.ID != speakerId);
            // Exceptions raised later inside DataAvailable occur on the capture thread and are not
            // caught here.
            try
            {
                // Without another output there is nothing to play to: WasapiOut fails on the
                // missing device and the catch below reports it, before anything is captured.
                var outputDevice = new WasapiOut(shaker, AudioClientShareMode.Shared, true, 100);
                outputDevice.Init(bufferedProvider);
                outputDevice.Play();
                // 3. 低通滤波器（截止频率150Hz）
                BiQuadFilter CreateLowPassFilter() => BiQuadFilter.LowPassFilter(sampleRate, 150, 0.5f);
                // One filter per channel, kept across buffers so its state carries on
                BiQuadFilter[] lowPassFilters = new BiQuadFilter[channels];
                for (int c = 0; c < channels; c++) lowPassFilters[c] = CreateLowPassFilter();

                // 4. 开始捕获扬声器音频（关键：捕获系统输出）
                capture.DataAvailable += (sender, e) =>
                {
                    byte[] buffer = new byte[e.BytesRecorded];
                    Array.Copy(e.Buffer, buffer, e.BytesRecorded);
                    // Treats the capture format as 32-bit float, four bytes per sample.
                    float[] floatBuffer = new float[e.BytesRecorded / 4];
                    Buffer.BlockCopy(e.Buffer, 0, floatBuffer, 0, e.BytesRecorded);
                    // Steps one interleaved frame at a time, so BytesRecorded must cover whole
                    // frames.
                    for (int i = 0; i < floatBuffer.Length; i += channels)
                    {
                        for (int c = 0; c < channels; c++)
                        {
                            float input = floatBuffer[i + c];
                            // Gain of 2000, so outputs can exceed the ±1 float range.
                            float filtered = lowPassFilters[c].Transform(input) * 2000;
                            floatBuffer[i + c] = filtered;
                        }
                    }
                    
                    Buffer.BlockCopy(floatBuffer, 0, buffer, 0, e.BytesRecorded);
                    bufferedProvider.AddSamples(buffer, 0, buffer.Length); // 播放过滤后的音频
                };

                capture.StartRecording();

                while (true)
                {
                    // Keep the thread alive or do some background work
                    Thread.Sleep(1000);
                }
            }
            catch
            {
                Console.WriteLine("声音进程加载失败");
            }
        }
    }
}
