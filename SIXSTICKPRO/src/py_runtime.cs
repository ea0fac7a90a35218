/*
 * Hosts an IronPython engine and lets Python scripts call back into C# by attaching delegates to
 * the engine's builtin module, so scripts can use them as global names without importing anything.
 * py_engine_init must run before run: it creates the engine and module, keeps the sixsticks_v2 and
 * third_api objects, and then registers the delegates. run executes one script file on a
 * background thread and prints any exception it throws. The getters read sixsticks_v2 fields each
 * time they are called, so a looping script sees the current values rather than a snapshot.
 */
using IronPython.Runtime;
using IronPython.Runtime.Exceptions;
using Microsoft.Scripting.Hosting;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading;

namespace SIXSTICKPRO
{
    class py_runtime
    {
        string script_path;
        ScriptEngine Engine;
        /// <summary>
        /// Builtin module of Engine; names set on it resolve in every script this engine runs.
        /// </summary>
        object scope;
          private sixsticks_v2 sixstickv2_temp;
        /// <summary>
        /// Assigned from outside this class; py_get_flag reads need_windows_change from it.
        /// </summary>
        internal FileRecoder fileRecoder;
        third_api third_Api;
        void py_set_arg(int i) { Console.WriteLine("py_set_arg :" + i.ToString()); }
        string py_get_arg() { return "py_get_arg"; }
        /// <summary>
        /// third_Api is assigned before py_action_regiester because the send and endpoint delegates
        /// are bound to that instance when they are created.
        /// </summary>
        public void py_engine_init(sixsticks_v2 sixsticks_v2_temp, third_api third_Api_temp) {
            Engine = IronPython.Hosting.Python.CreateEngine();
            scope = IronPython.Hosting.Python.GetBuiltinModule(Engine);
            sixstickv2_temp = sixsticks_v2_temp;
            third_Api = third_Api_temp;
            py_action_regiester();
        }
        public void py_consol_print(string str_data) {
            Console.WriteLine(str_data);
        }
        public void py_set_target_ip(string target_ip) {
            third_Api.target_address = target_ip;
        }
        public void py_set_target_port(int target_port) {
            third_Api.target_port = target_port;
        }
        public float py_start_a_third_part_function() {
            Process process = new Process();
            // Resolved against the current working directory, not the executable's folder, so the
            // process must be started from the folder that holds THIRDEXE.
            process.StartInfo.FileName = System.IO.Path.Combine(Environment.CurrentDirectory, "THIRDEXE", "ProConvert.exe");
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            // Does not wait for the process; 0 is returned at once. If Start throws, the exception
            // surfaces in the calling script.
            process.Start();
            return 0;
        }

        /// <summary>
        /// "F3" gives three decimals in the current culture, e.g. 1.5 becomes "1.500".
        /// </summary>
        string py_get_roll() { return sixstickv2_temp.roll_simulate_output.ToString("F3"); }
        string py_get_pitch() { return sixstickv2_temp.pitch_simulate_output.ToString("F3"); }
        /// <summary>
        /// Negated before formatting, e.g. 2.25 becomes "-2.250".
        /// </summary>
        string py_get_roll_reverse() { return (sixstickv2_temp.roll_simulate_output * -1).ToString("F3"); }
        string py_get_pitch_reverse() { return (sixstickv2_temp.pitch_simulate_output * -1).ToString("F3"); }
        string py_get_flag() { return fileRecoder.need_windows_change.ToString("F3"); }
        string py_get_yaw() { return sixstickv2_temp.input_yaw.ToString("F3"); }
        string py_get_height() { return sixstickv2_temp.input_height.ToString("F3"); }
        string py_get_fspeed() { return sixstickv2_temp.spped_rate.ToString("F3"); }
        string py_get_faccel() { return sixstickv2_temp.input_faccel.ToString("F3"); }
        string py_get_yspeed() { return sixstickv2_temp.input_yspeed.ToString("F3"); }
        string py_get_throttle() { return sixstickv2_temp.input_throttle.ToString("F3"); }
        string py_get_hspeed() { 
            return sixstickv2_temp.height_simulate_output.ToString("F3");; 
        }
        string py_get_hspeed_reserve() {
            return ( sixstickv2_temp.height_simulate_output * -1).ToString("F3"); ;
        }
        /// <summary>
        /// Unlike the string getters, these return the raw float without rounding.
        /// </summary>
        float py_get_roll_float() { return sixstickv2_temp.roll_simulate_output; }
        float py_get_pitch_float() { return sixstickv2_temp.pitch_simulate_output; }
        float py_get_yaw_float() { return sixstickv2_temp.input_yaw; }
        float py_get_height_float() { return sixstickv2_temp.input_height; }
        float py_get_fspeed_float() { return sixstickv2_temp.input_fspeed; }
        float py_get_faccel_float() { return sixstickv2_temp.input_faccel; }
        float py_get_yspeed_float() { return sixstickv2_temp.input_yspeed; }
        float py_get_throttle_float() { return sixstickv2_temp.input_throttle; }
        float py_get_hspeed_float() { return sixstickv2_temp.input_hspeed; }
        /// <summary>
        /// Milliseconds. It blocks only the script's background thread, not the caller of run.
        /// </summary>
        void sleep_temp(int time) {
            Thread.Sleep(time);
        }
        /// <summary>
        /// The Python-visible name is the assigned member name, which can differ from the C# method
        /// (py_start_a_third_part_function is exposed as py_open_third_exe).
        /// </summary>
        void py_action_regiester() {
            // 动态注册方法
            dynamic returnFunction = scope;
            returnFunction.hello = new Action(() => Console.WriteLine("Hello from my function!"));
            returnFunction.py_get_arg = new Func<string>(py_get_arg);
            returnFunction.py_get_roll = new Func<string>(py_get_roll);
            returnFunction.py_get_pitch = new Func<string>(py_get_pitch);
            returnFunction.py_get_roll_reverse = new Func<string>(py_get_roll_reverse);
            returnFunction.py_get_pitch_reverse = new Func<string>(py_get_pitch_reverse);
            returnFunction.py_get_flag = new Func<string>(py_get_flag);
            returnFunction.py_get_yaw = new Func<string>(py_get_yaw);
            returnFunction.py_get_height = new Func<string>(py_get_height);
            returnFunction.py_get_fspeed = new Func<string>(py_get_fspeed);
            returnFunction.py_get_faccel = new Func<string>(py_get_faccel);
            returnFunction.py_get_yspeed = new Func<string>(py_get_yspeed);
            returnFunction.py_get_throttle = new Func<string>(py_get_throttle);
            returnFunction.py_get_hspeed = new Func<string>(py_get_hspeed);
            returnFunction.py_get_hspeed_reserve = new Func<string>(py_get_hspeed_reserve);


            returnFunction.py_get_roll_float = new Func<float>(py_get_roll_float);
            returnFunction.py_get_pitch_float = new Func<float>(py_get_pitch_float);
            returnFunction.py_get_yaw_float = new Func<float>(py_get_yaw_float);
            returnFunction.py_get_height_float = new Func<float>(py_get_height_float);
            returnFunction.py_get_fspeed_float = new Func<float>(py_get_fspeed_float);
            returnFunction.py_get_faccel_float = new Func<float>(py_get_faccel_float);
            returnFunction.py_get_yspeed_float = new Func<float>(py_get_yspeed_float);
            returnFunction.py_get_throttle_float = new Func<float>(py_get_throttle_float);
            returnFunction.py_get_hspeed_float = new Func<float>(py_get_hspeed_float);

            returnFunction.py_open_third_exe = new Func<float>(py_start_a_third_part_function);

            returnFunction.set_target_ip = new Action<string>(py_set_target_ip);
            returnFunction.set_target_port = new Action<int>(py_set_target_port);

            // Bound directly to third_Api's own methods, so scripts reach that object without a
            // wrapper in this class.
            returnFunction.set_remote_start = new Action<string, int>(third_Api.third_api_init_remote_endpoint);
            returnFunction.send_frame = new Action<string>(third_Api.third_api_send_string);

            returnFunction.sleep = new Action<int>(sleep_temp);

            returnFunction.py_set_arg = new Action<int>(py_set_arg);

            returnFunction.py_print = new Action<string>(py_consol_print);
        }

        /// <summary>
        /// Every exception, including Python errors and a null Engine if init was skipped, is
        /// reduced to its message on the console, and the thread then ends.
        /// </summary>
        void run_single()
        {
            try
            {

                Engine.ExecuteFile(script_path);
            }catch(Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);

            }

        }
        /// <summary>
        /// Returns immediately; the new thread reads script_path when it runs, and each call
        /// overwrites that field.
        /// </summary>
        public void run(string path)
        {
            script_path = path;
            // A background thread, so an unfinished script does not keep the process alive after
            // the UI closes.
            Thread demo_run = new Thread(run_single) { IsBackground = true };
            demo_run.Start();

        }

    }
}
