/*
 * Plays a looped WAV sample as an engine sound whose pitch, tone and loudness follow an RPM value.
 * Initialize opens the sample, starts playback from an empty BufferedWaveProvider and starts a
 * background thread. SynthesisLoop then reads 128 samples at a time, resamples them by a smoothed
 * pitch ratio, passes them through a low-pass and a high-pass filter retuned each block, scales
 * them by volume and queues them. SetTargetRpm, called from another thread, only writes
 * targetPitchRatio and volume, which the loop reads on its next block. Dispose stops the loop
 * before releasing the reader.
 */
using System;
using System.Threading;
using static SIXSTICKPRO.audio;
using NAudio.Dsp;
using NAudio.Wave;

namespace SIXSTICKPRO
{
    class SingleSampleEngineSynth : IDisposable
    {
        /// <summary>
        /// Selects the pitch method each block: 0 uses WsolaPitchShift and 1 uses
        /// ProcessPitchShift. Any other value leaves the block at zeros, so it plays silence.
        /// </summary>
        public int VehicleType;
        /// <summary>
        /// Above 100, SetTargetRpm stops recomputing volume and only lowers it toward 1.
        /// </summary>
        public float jet_input;
        private WaveOutEvent outputDevice;
        private BufferedWaveProvider outputBuffer;
        private AudioFileReader sourceSample;
        /// <summary>
        /// Ratio actually used per block; it moves 10% of the way to targetPitchRatio each block,
        /// so a jump from 1 to 0.5 gives 0.95, then 0.905.
        /// </summary>
        public float currentPitchRatio = 1.0f;
        public float targetPitchRatio = 1.0f;
        /// <summary>
        /// Multiplies every output sample; SetTargetRpm writes values of roughly 5 to 20, while
        /// SetVolume limits it to 0..1.
        /// </summary>
        public float volume = 1.0f;
        /// <summary>
        /// Divisor that turns RPM into a pitch ratio; the loop sets it to 6000 for vehicle types 0
        /// and 1, so 12000 holds only until the first such block.
        /// </summary>
        public float max_rpm = 12000;
        private BiQuadFilter lowPassFilter;
        private BiQuadFilter highPassFilter;
        private Thread synthesisThread;
        /// <summary>
        /// Volatile because Dispose sets it on one thread while the synthesis loop polls it on
        /// another.
        /// </summary>
        private volatile bool disposed;
        // 初始化音频系统
        public void Initialize(string sampleFilePath)
        {
            // AudioFileReader delivers 32-bit float samples, which is why the loop writes 4 bytes
            // per sample into a buffer of this format.
            sourceSample = new AudioFileReader(sampleFilePath);
            outputDevice = new WaveOutEvent();

            // 设置缓冲区大小
            outputBuffer = new BufferedWaveProvider(sourceSample.WaveFormat)
            {
                BufferDuration = TimeSpan.FromMilliseconds(1000),
                DiscardOnBufferOverflow = false
            };
            

            // 设置输出设备
            outputDevice.Init(outputBuffer);
            // Playback starts before anything is queued; until the loop fills the buffer, the
            // provider supplies silence.
            outputDevice.Play();

            // 初始化滤波器 (模拟引擎低频共振)
            lowPassFilter = BiQuadFilter.LowPassFilter(
                sourceSample.WaveFormat.SampleRate,
                cutoffFrequency: 2000,
                q: 1.0f);

            // Both filters must exist before the thread starts, since SynthesisLoop retunes and
            // runs them on every block.
            highPassFilter = BiQuadFilter.HighPassFilter(
                   sampleRate: sourceSample.WaveFormat.SampleRate,
                   cutoffFrequency: 100, // 降低截止频率到100Hz
                   q: 1.0f);

            // 启动处理线程
            synthesisThread = new Thread(SynthesisLoop)
            {
                Priority = ThreadPriority.AboveNormal,
                IsBackground = true
            };
            synthesisThread.Start();
            
        }

        // 设置目标RPM (控制音调)
        public void SetTargetRpm(float targetRpm)
        {
            // 计算目标音调比率
            targetPitchRatio = targetRpm/ max_rpm;

            // Below 10 RPM the engine is muted, whatever jet_input is.
            if (targetRpm < 10)
            {
                // 引擎关闭或极低转速
                volume = 0;
            }
            else if (jet_input > 100)
            {
                // Lowers volume by 0.1 per call only while it is above 1; a volume of 1 or less is
                // left unchanged.
                if (volume > 1f)
                {
                    volume -= 0.1f;
                }
            }
            else
            {
                if (VehicleType == 0) //car
                {
                    // Example: 3000 RPM with max_rpm 6000 gives 10 * 0.5 + 10 = 15.
                    volume = (10 * (targetRpm / max_rpm)) + 10;
                }
                else  //uav
                {
                    // Same slope with a lower floor: 3000 of 6000 RPM gives 10.
                    volume = (10 * (targetRpm / max_rpm)) + 5;
                }
                    
            }
        }
        // 设置音量
        public void SetVolume(float vol)
        {
            volume = Math.Clamp(vol, 0f, 1f);
        }

        // 合成主循环
        private void SynthesisLoop()
        {
            while (!disposed)
            {
                // 从源样本读取数据
                float[] sourceBuffer = new float[128];
                // Fresh zeroed arrays each block matter because WsolaPitchShift adds into the
                // output rather than assigning it.
                float[] outputBuffer = new float[128];
                // let the pitch transition
                currentPitchRatio = currentPitchRatio * 0.9f + targetPitchRatio * 0.1f;
                // Counts are in floats, so 128 covers 64 frames of a stereo file; the filters
                // below run over interleaved channels as one stream.
                int samplesRead = sourceSample.Read(sourceBuffer, 0, 128);
                
                if (samplesRead == 0)
                {
                    // 循环播放
                    sourceSample.Position = 0;
                    // Rewinding and skipping the rest of the body loops the sample without queuing
                    // an empty block.
                    continue;
                }

                // 应用音调变换
                if (VehicleType == 0)    // car
                {
                    // Set on every block, this overrides any max_rpm set before it and changes the
                    // ratio the next SetTargetRpm computes.
                    max_rpm = 6000;
                    WsolaPitchShift(sourceBuffer, outputBuffer, samplesRead, currentPitchRatio);
                }
                if (VehicleType == 1)    //uav
                {
                    max_rpm = 6000;
                    ProcessPitchShift(sourceBuffer, outputBuffer, samplesRead, currentPitchRatio);
                }


                // 动态调整滤波器 (根据引擎转速)
                UpdateFilters(currentPitchRatio);

                // 应用动态滤波
                for (int n = 0; n < samplesRead; n++)
                {
                    // Low-pass runs first, then high-pass; both keep state between blocks, so
                    // filtering carries across block boundaries.
                    outputBuffer[n] = highPassFilter.Transform(lowPassFilter.Transform(outputBuffer[n]));
                }

                // 应用音量
                for (int n = 0; n < samplesRead; n++)
                    outputBuffer[n] *= volume;

                // 转换为字节并推送到输出缓冲区
                byte[] byteBuffer = new byte[samplesRead * 4];
                Buffer.BlockCopy(outputBuffer, 0, byteBuffer, 0, byteBuffer.Length);

                // With DiscardOnBufferOverflow false, AddSamples throws when the data does not
                // fit. Only the free space is written, and the rest of the block is dropped.
                int availableSpace = this.outputBuffer.BufferLength - this.outputBuffer.BufferedBytes;
                if (byteBuffer.Length > availableSpace)
                {
                    this.outputBuffer.AddSamples(byteBuffer, 0, availableSpace);
                }
                else
                {
                    this.outputBuffer.AddSamples(byteBuffer, 0, byteBuffer.Length);
                }

                // 控制处理节奏: wait only while 200 ms are queued, so the output keeps up with
                // the playback rate
                if (this.outputBuffer.BufferedDuration.TotalMilliseconds > 200)
                    Thread.Sleep(10); // 10ms延迟
            }
        }

        // WSOLA算法实现音调变换
        private void WsolaPitchShift(float[] input, float[] output, int count, float pitchRatio)
        {
            // The window is 1024 samples but a block holds at most 128. The loop therefore runs
            // once, at windowStart 0, and only the first 128 window positions reach the output.
            int windowSize = 1024;
            int overlap = windowSize / 4;

            for (int windowStart = 0; windowStart < count; windowStart += windowSize - overlap)
            {
                // 1. 提取窗口, read at pitchRatio steps so the pitch follows the ratio
                float[] window = new float[windowSize];
                // Input is read at i * pitchRatio and stops at count. With ratio 0.5 and 128
                // samples, window positions 0..255 read inputs 0..127, so the 128 output samples
                // come from inputs 0..63.
                for (int i = 0; i < windowSize && windowStart + (int)(i * pitchRatio) < count; i++)
                    window[i] = input[windowStart + (int)(i * pitchRatio)];

                // 2. 应用汉宁窗
                Complex[] fftBuffer = new Complex[windowSize];
                for (int i = 0; i < windowSize; i++)
                {
                    // The sine factor is applied here and again at overlap-add, so each output
                    // sample is scaled by sin² of πi/1024.
                    fftBuffer[i].X = window[i] * (float)Math.Sin((Math.PI * i) / windowSize);
                    fftBuffer[i].Y = 0;
                }

                // 3. FFT变换
                FastFourierTransform.FFT(true, (int)Math.Log(windowSize, 2), fftBuffer);

                // 4. FFT逆变换
                FastFourierTransform.FFT(false, (int)Math.Log(windowSize, 2), fftBuffer);

                // 5. 重叠相加
                for (int i = 0; i < windowSize; i++)
                {
                    int outIndex = windowStart + i;
                    if (outIndex < output.Length)
                    {
                        output[outIndex] += fftBuffer[i].X * (float)Math.Sin((Math.PI * i) / windowSize);
                    }
                }
            }
        }

        // 相位声码器音调变换
        private void ProcessPitchShift(float[] input, float[] output, int count, float pitchRatio)
        {
            // Within 1% of unity, the block is copied unchanged.
            if (Math.Abs(pitchRatio - 1.0f) < 0.01f)
            {
                Array.Copy(input, output, count);
                return;
            }

            float pos = 0;
            for (int i = 0; i < count; i++)
            {
                int index = (int)pos;
                float frac = pos - index;

                // 线性插值
                if (index >= count - 1)
                {
                    output[i] = input[count - 1];
                }
                else
                {
                    // Example: pos 2.5 with ratio 0.5 gives the average of input[2] and input[3].
                    output[i] = (input[index] * (1 - frac)) + (input[index + 1] * frac);
                }

                // Step is pitchRatio: ratio 0.5 spreads the first 64 of 128 inputs over the block,
                // an octave down; ratio 2 reads every second input and holds the last from output
                // 64 on.
                pos += pitchRatio;
            }
        }

        // === 新增谐波增强方法 ===
        private void EnhanceHarmonics(float[] buffer, int count, float pitchRatio)
        {
            // 基频设为100Hz (根据实际引擎调整)
            const float baseFreq = 100f;
            // Example: pitch ratio 0.5 gives a 50 Hz fundamental, so the harmonics span 100 to 500
            // Hz.
            float currentFreq = baseFreq * pitchRatio;

            // 添加高次谐波 (2-10次)
            for (int harmonic = 2; harmonic <= 10; harmonic++)
            {
                float harmonicFreq = currentFreq * harmonic;
                // The weight grows with the order: 0.05 for the 2nd harmonic, 0.09 for the 10th.
                float amplitude = 0.1f * (1.0f - (1.0f / harmonic)); // 谐波衰减

                for (int n = 0; n < count; n++)
                {
                    // Time restarts at 0 on every call, so each block starts its sine waves at
                    // phase zero.
                    float time = (float)n / sourceSample.WaveFormat.SampleRate;
                    buffer[n] += amplitude * (float)Math.Sin(2 * Math.PI * harmonicFreq * time);
                }
            }
        }

        // 动态滤波器调整
        private void UpdateFilters(float pitchRatio)
        {
            // 根据音调比率动态调整滤波器参数
            float mappedRatio = pitchRatio;

            // 根据转速调整低通截止频率 (500-3000Hz)
            float resonanceCutoff = 500f + 2500f * mappedRatio;
            // Example: ratio 0.5 gives 1750 Hz. The cap at sampleRate/2.1, about 21000 Hz at 44.1
            // kHz, keeps the cutoff under Nyquist.
            lowPassFilter.SetLowPassFilter(
                sourceSample.WaveFormat.SampleRate,
                Math.Min(resonanceCutoff, sourceSample.WaveFormat.SampleRate / 2.1f),
                0.707f);
            // 根据转速增加高频噪点 (50-150Hz)
            float noiseCutoff = 50f + 100f * mappedRatio;
            // Ratio 0.5 gives 100 Hz; capping at 100 Hz below the low-pass cutoff keeps the
            // high-pass under it.
            highPassFilter.SetHighPassFilter(
                sourceSample.WaveFormat.SampleRate,
                Math.Min(noiseCutoff, resonanceCutoff - 100f), // 低于主截止频率
                0.707f);
        }

        // 资源释放
        public void Dispose()
        {
            // Stops the synthesis thread before the reader it uses is disposed
            disposed = true;
            synthesisThread?.Join();
            outputDevice?.Stop();
            outputDevice?.Dispose();
            sourceSample?.Dispose();
        }
    }
}
