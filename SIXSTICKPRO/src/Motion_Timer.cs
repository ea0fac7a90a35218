/*
 * Plays back a scripted roll/pitch/yaw motion sequence against the wall clock. motion_init reads a
 * text file line by line and turns each line into a motion_task through VideoCommandParser. Once
 * the whole file is read, it stamps the start time and launches run_main on a background thread.
 * run_main walks the tasks in file order and waits until each one's start time has passed. It then
 * eases the public roll, pitch and Yaw fields every 30 ms while run_flag reads 1. Between and
 * after tasks the three fields decay toward zero, and the thread ends once all of them are within
 * 0.5.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text.RegularExpressions;

namespace SIXSTICKPRO
{
    public class Motion_Timer
    {
        /// <summary>
        /// 我的要求就是按照全局的时间 通过时间间隔来平滑的推进
        /// 我对一些特殊数值都要处理
        /// </summary>
        /// 
        public string file_name = null;
        /// <summary>
        /// Set to 1 on every 30 ms step of a running task and back to 0 when that task's last axis
        /// finishes. It stays 0 while waiting for the next start time.
        /// </summary>
        public int run_flag = 0;
        /// <summary>
        /// Reference time for all task start times. It is set only after the whole file is parsed,
        /// so time spent parsing does not shift the schedule.
        /// </summary>
        private DateTime date_init;
        /// <summary>
        /// Filled in file order, and run_main takes tasks in this order without sorting them, so a
        /// line with an earlier start time than the one before it runs straight after that one.
        /// </summary>
        List<motion_task> motion_Tasks = new List<motion_task>();
        public float roll = 0.0F;
        public float pitch = 0.0F;
        public float Yaw = 0.0F;
        /// <summary>
        /// Lines that fail to parse are logged and skipped, so the task list only holds lines that
        /// had a start time. The playback thread starts at end of file, not before.
        /// </summary>
        public void motion_init(string patch)
        {
            System.IO.StreamReader fs = new System.IO.StreamReader(patch);
            motion_Tasks.Clear();
            while (true)
            {
                string str = fs.ReadLine();
                if (str == null)
                {
                    date_init = DateTime.Now;
                    start_run();
                    break;
                }
                else
                {
                    try
                    {
                        var result = VideoCommandParser.ParseVideoCommand(str);
                        // 使用解析结果
                        Console.WriteLine($"视频开始时间: {result.StartTimeMs} 毫秒");
                        Console.WriteLine($"Roll: 角度={result.RollAngle}度, 持续时间={result.RollDurationMs}毫秒");
                        Console.WriteLine($"Pitch: 角度={result.PitchAngle}度, 持续时间={result.PitchDurationMs}毫秒");
                        Console.WriteLine($"Yaw: 角度={result.YawAngle}度, 持续时间={result.YawDurationMs}毫秒");
                        motion_task motion_Task1 = new motion_task();
                        motion_Task1.time_stamp = result.StartTimeMs;
                        motion_Task1.roll_target = result.RollAngle;
                        motion_Task1.roll_need_time = result.RollDurationMs;
                        motion_Task1.pitch_target = result.PitchAngle;
                        motion_Task1.pitch_need_time = result.PitchDurationMs;
                        motion_Task1.yaw_target = result.YawAngle;
                        motion_Task1.yaw_need_time = result.YawDurationMs;
                        motion_Tasks.Add(motion_Task1);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("解析错误: " + ex.Message);
                    }
                }
            }
        }
        public void start_run()
        {
            System.Threading.Thread ThreadListen = new System.Threading.Thread(this.run_main) { IsBackground = true };
            ThreadListen.Start();
        }
        /// <summary>
        /// The parser leaves angle and duration at 0 for an axis a line does not mention. 0/0 then
        /// yields NaN, which this turns into a step of 0.
        /// </summary>
        float judje_is_nan(float input_data) 
        {
            if (float.IsNaN(input_data))
            {
                return 0.0F;
            }
            else 
            {
                return input_data;
            }
        }
        void run_main() 
        {
            // Index of the next task. It advances only after a task has fully run, so tasks never
            // overlap.
            int i = 0;
            while (true) 
            {
                while (i < motion_Tasks.Count) 
                {
                    TimeSpan iSpan = DateTime.Now - date_init;
                    // Elapsed time in ms built from the span's hour, minute, second and
                    // millisecond parts, e.g. 1 min 5.2 s gives 65200.
                    int cur_time_spanms = iSpan.Milliseconds + iSpan.Seconds * 1000 + iSpan.Minutes * 60 * 1000 + iSpan.Hours * 60 * 60 * 1000;
                    var task_iter = motion_Tasks[i];
                    if (cur_time_spanms > task_iter.time_stamp)
                    {
                        Console.WriteLine("------------------------------------------------------开始第" + (i + 1).ToString() +  "个动作");
                        int roll_need_time = task_iter.roll_need_time;
                        int pitch_need_time = task_iter.pitch_need_time;
                        int yaw_need_time = task_iter.yaw_need_time;
                        float roll_target = task_iter.roll_target;
                        float pitch_target = task_iter.pitch_target;
                        float yaw_target = task_iter.yaw_target;

                        // Amount subtracted from the axis target per 30 ms tick, so the target
                        // walks from its scripted angle down to about 0 over the duration.
                        // Example: 30° over 3000 ms gives 30*30/3000 = 0.3° per tick for 100
                        // ticks.
                        float roll_step = judje_is_nan(30.0F * task_iter.roll_target / roll_need_time);
                        float pitch_step = judje_is_nan(30.0F * task_iter.pitch_target / pitch_need_time);
                        float yaw_step = judje_is_nan(30.0F * task_iter.yaw_target / yaw_need_time);
                        // Each pass is one 30 ms tick. An axis whose time is used up keeps its
                        // last target while the other axes continue.
                        while (true)
                        {
                            if (roll_need_time > 0)
                            {
                                roll_target -= roll_step;
                                roll_need_time -= 30;
                            }
                            if (pitch_need_time > 0)
                            {
                                pitch_target -= pitch_step;
                                pitch_need_time -= 30;
                            }
                            if (yaw_need_time > 0)
                            {
                                yaw_target -= yaw_step;
                                yaw_need_time -= 30;
                            }
                            // First-order easing: each tick the output closes one tenth of its gap
                            // to the moving target, e.g. roll 0 with target 29.7 becomes 2.97.
                            this.roll -= (this.roll - roll_target) / 10.0F;
                            this.pitch -= (this.pitch - pitch_target) / 10.0F;
                            this.Yaw -= (this.Yaw - yaw_target) / 10.0F;
                            run_flag = 1;
                            // The task ends when all three axes have used up their duration. An
                            // axis with duration 0 counts as done from the start.
                            if (roll_need_time <= 0 && pitch_need_time <= 0 && yaw_need_time <= 0)
                            {
                                Console.WriteLine("------------------------------------------------------结束第" + (i + 1).ToString() + "个动作");
                                run_flag = 0;
                                break;
                            }
                            else 
                            {
                                System.Threading.Thread.Sleep(30);
                            }
                        }
                        i++;
                    }
                    // Runs on every pass of the waiting loop, including the pass right after a
                    // task finishes. Every 100 ms the outputs lose 1/20 of their value, so they
                    // sag toward 0 between tasks.
                    this.roll -= this.roll / 20.0F;
                    this.pitch -= this.pitch / 20.0F;
                    this.Yaw -= this.Yaw / 20.0F;
                    System.Threading.Thread.Sleep(100);
                }
                // After the last task the decay runs every 30 ms instead, and the thread ends once
                // all three axes are under 0.5 in magnitude.
                this.roll -= this.roll / 20.0F;
                this.pitch -= this.pitch / 20.0F;
                this.Yaw -= this.Yaw / 20.0F;
                if (Math.Abs(this.roll) < 0.5 && Math.Abs(this.pitch) < 0.5 && Math.Abs(this.Yaw) < 0.5)
                {
                    break;
                }
                System.Threading.Thread.Sleep(30);
            }
        }
        /// <summary>
        /// Extracts one command from a line of text. Each pattern is searched anywhere in the line,
        /// ignoring case.
        /// </summary>
        public class VideoCommandParser
        {
            public class ParseResult
            {
                public int StartTimeMs { get; set; }
                public float RollAngle { get; set; }
                public int RollDurationMs { get; set; }
                public float PitchAngle { get; set; }
                public int PitchDurationMs { get; set; }
                public float YawAngle { get; set; }
                public int YawDurationMs { get; set; }
            }
            /// <summary>
            /// The start time is required: blank input or a missing start clause throws. Each axis
            /// is optional and left at 0 when its clause is absent. Angles match only digits with
            /// an optional decimal part, so they carry no sign, and durations are whole seconds.
            /// </summary>
            public static ParseResult ParseVideoCommand(string inputText)
            {
                if (string.IsNullOrWhiteSpace(inputText))
                    throw new ArgumentException("输入文本不能为空");
                
                var result = new ParseResult();
                // 视频开始时间匹配 (视频开始后X分Y秒)
                string startTimePattern = @"视频开始后(\d+)分(\d+)秒";
                // Roll匹配 (roll转动XX度，持续YY秒)
                string rollPattern = @"roll转动([0-9]+\.?[0-9]*)度，持续(\d+)秒";
                // Pitch匹配 (pitch转动XX度，持续YY秒)
                string pitchPattern = @"pitch转动([0-9]+\.?[0-9]*)度，持续(\d+)秒";
                // Yaw匹配 (yaw转动XX度，持续YY秒)
                string yawPattern = @"yaw转动([0-9]+\.?[0-9]*)度，持续(\d+)秒";
                // 解析视频开始时间
                Match startTimeMatch = Regex.Match(inputText, startTimePattern, RegexOptions.IgnoreCase);
                if (startTimeMatch.Success)
                {
                    int minutes = int.Parse(startTimeMatch.Groups[1].Value);
                    int seconds = int.Parse(startTimeMatch.Groups[2].Value);
                    // Example: 1分30秒 gives (1*60+30)*1000 = 90000 ms.
                    result.StartTimeMs = (minutes * 60 + seconds) * 1000;
                }
                else 
                {
                    throw new ArgumentException("未找到视频开始时间");
                }
                // 解析Roll
                Match rollMatch = Regex.Match(inputText, rollPattern, RegexOptions.IgnoreCase);
                if (rollMatch.Success)
                {
                    result.RollAngle = float.Parse(rollMatch.Groups[1].Value);
                    // Seconds to ms, e.g. 持续3秒 gives 3000.
                    result.RollDurationMs = int.Parse(rollMatch.Groups[2].Value) * 1000;
                }
                // 解析Pitch
                Match pitchMatch = Regex.Match(inputText, pitchPattern, RegexOptions.IgnoreCase);
                if (pitchMatch.Success)
                {
                    result.PitchAngle = float.Parse(pitchMatch.Groups[1].Value);
                    result.PitchDurationMs = int.Parse(pitchMatch.Groups[2].Value) * 1000;
                }
                // 解析Yaw
                Match yawMatch = Regex.Match(inputText, yawPattern, RegexOptions.IgnoreCase);
                if (yawMatch.Success)
                {
                    result.YawAngle = float.Parse(yawMatch.Groups[1].Value);
                    result.YawDurationMs = int.Parse(yawMatch.Groups[2].Value) * 1000;
                }
                return result;
            }
        }

    }
}
