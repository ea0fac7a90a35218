/*
 * Holds rpm, type and jet inputs that other code writes. It starts either the loopback processor
 * or, on a background thread, the sample engine synth, which copies the inputs into the engine
 * every 10 ms.
 */
using System;
using System.Threading;
using NAudio.Dsp;
using NAudio.Wave;

namespace SIXSTICKPRO
{
    public class audio
    {
        public float rpm_input;
        public float type_input;
        public float jet_input;
        public void start_audio_play()
        {
            AudioProcessor AudioProcessor_object = new AudioProcessor();
            AudioProcessor_object.startAudioProcessor();
            
        }
        public void start_inner_src_voice()
        {
            // Background thread: its loop never returns, and it must not keep the program alive.
            Thread thread = new Thread(audio_play) { IsBackground = true };
            thread.Start();
        }
        public void audio_play()
        {
            // Relative path, resolved against the process's current directory.
            string sampleFile = "100014.wav";
            using (var engine = new SingleSampleEngineSynth())
            {


                try
                {
                    engine.Initialize(sampleFile);
                    Console.WriteLine("单样本引擎合成器已启动");
                    Console.WriteLine($"基准RPM假设为2000");
                    Console.WriteLine("使用上下箭头调整RPM，+/-调整音量，ESC退出");
                    while (true)
                    {
                        engine.jet_input = jet_input;
                        engine.VehicleType = (int)type_input;
                        // Adding 1 means an rpm_input of 0 gives 1 RPM, under SetTargetRpm's mute
                        // threshold of 10. The type is truncated, so 1.9 selects 1.
                        engine.SetTargetRpm(1f + rpm_input);
                        Thread.Sleep(10);
                    }
                }
                catch
                {
                    // Any failure in Initialize or in the loop ends the thread, and the using
                    // block then disposes the engine.
                    Console.WriteLine("声卡驱动不兼容");
                    return;
                }
            }
        }
    }
}
