/*
 * Talks to a fan-and-switch controller over Modbus at slave id 7. A discovery thread probes ports
 * until a register read answers, then hands off to an endless polling thread. That thread writes
 * the two fan values and reads back two rpm registers and two switch registers. Start with
 * start_thread_of_switch_find_its_port, which calls timer_init itself once is_online becomes 1 and
 * then returns. The probing and polling code share is_online and work_mod, and read values land in
 * public fields. Switch readings are turned into latched rising or falling edge flags.
 */
using System;
using System.Threading;
using System.IO.Ports;

namespace CALDARIA
{
    internal class SWITCH_AND_FANS
    {
        /// <summary>
        /// Mode codes held in work_mod. Here only get_mod_string and read_rpm_online look at them,
        /// and read_rpm_online only ever sets MODE_FIND_COM or MODE_FIND_ERROR_MOD.
        /// </summary>
        private const int MODE_FIND_COM = -1;
        private const int MODE_NORMAL_MOD = 0;
        private const int MODE_JOG_MOD = 1;
        private const int MODE_FIND_ZERO_MOD = 2;
        private const int MODE_GO_TO_CENTRL_MOD = 3;
        private const int MODE_RESET_ERROR_MOD = 4;
        private const int MODE_FIND_ERROR_MOD = 5;
        private const int MODE_WAIT_ERROR_RESET = 6;
        private const int MODE_DEBUG = 7;

        public float volatage;
        public float power;
        public float pwm_rate_1;    //风扇1
        public float pwm_rate_2;    //风扇2
        public float switch_1;
        public float switch_2;
        public float switch_1_last;
        public float switch_2_last;
        /// <summary>
        /// Latched edge flags: 1 after a 0-to-1 change, -1 after a 1-to-0 change, and unchanged
        /// otherwise.
        /// </summary>
        public float switch_1_statust;
        public float switch_2_statust;
        public int is_online = 0;

        public string get_mod_string()
        {
            if (work_mod == MODE_FIND_COM)
            {
                return "寻找端口";
            }
            if (work_mod == MODE_NORMAL_MOD)
            {
                return "正常工作";
            }
            if (work_mod == MODE_JOG_MOD)
            {
                return "点动运行";
            }
            if (work_mod == MODE_FIND_ZERO_MOD)
            {
                return "找0模式";
            }
            if (work_mod == MODE_GO_TO_CENTRL_MOD)
            {
                return "回中模式";
            }
            if (work_mod == MODE_RESET_ERROR_MOD)
            {
                return "复位错误";
            }
            if (work_mod == MODE_FIND_ERROR_MOD)
            {
                return "查找错误";
            }
            if (work_mod == MODE_WAIT_ERROR_RESET)
            {
                return "等待复位";
            }
            // Any other value, MODE_DEBUG included, falls through to the unknown-mode label.
            return "未知模式";
        }
        public int ADDRESS_RPM_START = 2;
        /// <summary>
        /// This field has no initializer, so it is 0. Fan 1 therefore writes register 0, and fan 2
        /// writes register ADDRESS_FANS_2, which is 1.
        /// </summary>
        public int ADDRESS_FANS_1;
        public byte id = 7;
        public int work_mod = MODE_FIND_COM;
        public modbus_common modbusMaster = new modbus_common();
        public void ctrl_rpm_1(ushort rpm)
        {
            if (modbusMaster == null && is_online == 1)
            {
                return;
            }
            try
            {
                Console.WriteLine("ctrl_rpm id = " + id.ToString());

                bool read_success = false;
                ushort address = (ushort)ADDRESS_FANS_1;
                // The write fills read_success but nothing checks it, and any exception is caught
                // and ignored.
                modbusMaster.WriteSingleRegisters(id, address, rpm, out read_success);
            }
            catch { }
        }
        public void ctrl_rpm_2(ushort rpm)
        {
            if (modbusMaster == null && is_online == 1)
            {
                return;
            }
            try
            {
                Console.WriteLine("ctrl_rpm id = " + id.ToString());
                bool read_success = false;
                ushort address = (ushort)ADDRESS_FANS_2;
                modbusMaster.WriteSingleRegisters(id, address, rpm, out read_success);
            }
            catch { }
        }
        public int ADDRESS_SWITCH_START = 2;
        public int ADDRESS_TORQUE_START = 4105;
        public int ADDRESS_POSITION_START = 4101;
        public int ADDRESS_GET_ERROR = 4122;
        public void read_rpm_online()
        {
            ushort address_1 = (ushort)ADDRESS_RPM_START;
            ushort num_read = 1;
            // The debug mode is remembered before work_mod is reset, so the probe below counts as
            // found even when the read fails.
            int debug_mode = 0;
            is_online = 0;
            if (work_mod == MODE_DEBUG)
            {
                debug_mode = 1;
            }
            work_mod = MODE_FIND_COM;
            if (modbusMaster == null)
            {
                return;
            }
            try
            {
                // With no port assigned yet, it waits one second before returning, so the
                // discovery loop does not spin.
                if (modbusMaster.serialPort_servor == null)
                {
                    Console.WriteLine("id " + id.ToString() + "串口没有接入，请检查串口");
                    Thread.Sleep(1000);
                    return;
                }
                bool read_success = false;
                modbusMaster.ReadHoldingRegisters(id, address_1, num_read, out read_success);
                if (read_success || debug_mode == 1)
                {
                    is_online = 1;
                    work_mod = MODE_FIND_ERROR_MOD;
                    Console.WriteLine("id " + id.ToString() + "串口: " + modbusMaster.serialPort_servor.PortName + "找到了");
                }
                else
                {
                    // On a failed probe the port is closed and the modbus counters are reset
                    // before the discovery loop tries again.
                    modbusMaster.serialPort_servor.Close();
                    modbusMaster.serial_write_num = 0;
                    modbusMaster.serial_is_normal = -1;
                    modbusMaster.serial_read_num = 0;
                    Console.WriteLine("id " + id.ToString() + "串口: " + modbusMaster.serialPort_servor.PortName + "不对");
                    Thread.Sleep(10);
                }
            }
            catch { }

        }
        public void read_rpm(int index)
        {
            // Registers are consecutive from ADDRESS_RPM_START, so index 0 reads register 2 and
            // index 1 reads register 3. Any other index still reads a register but stores nothing.
            ushort address_1 = (ushort)(ADDRESS_RPM_START + index);
            ushort num_read = 1;
            if (modbusMaster == null) //未开启成功！
            {
                return;
            }
            try
            {
                bool read_success = false;
                ushort[] readdata = modbusMaster.ReadHoldingRegisters(id, address_1, num_read, out read_success);
                if (read_success)
                {
                    if (index == 0)
                    {
                        pwm_rate_1 = readdata[0];
                    }
                    if (index == 1)
                    {
                        pwm_rate_2 = readdata[0];
                    }

                    // A successful read marks the device online. A failed read leaves is_online
                    // unchanged.
                    is_online = 1;
                }
            }
            catch { }
        }

        public void read_switch(int index)
        {
            // Switch registers also start at 2, so read_switch(0) reads the same register as
            // read_rpm(0).
            ushort address_1 = (ushort)(ADDRESS_SWITCH_START + index);
            ushort num_read = 1;
            if (modbusMaster == null) //未开启成功！
            {
                return;
            }
            try
            {
                bool read_success = false;
                ushort[] readdata = modbusMaster.ReadHoldingRegisters(id, address_1, num_read, out read_success);
                if (read_success)
                {
                    if (index == 0)
                    {
                        switch_1 = readdata[0];
                    }
                    if (index == 1)
                    {
                        switch_2 = readdata[0];
                    }
                    // Edge checks run for both switches on every call. The switch not read this
                    // time still equals its last value, so it reports no new edge.
                    if (switch_1 == 0 && switch_1_last == 1)
                    {
                        switch_1_statust = -1.0f;
                    }
                    if (switch_1 == 1 && switch_1_last == 0)
                    {
                        switch_1_statust = 1.0f;
                    }

                    if (switch_2 == 0 && switch_2_last == 1)
                    {
                        switch_2_statust = -1.0f;
                    }
                    if (switch_2 == 1 && switch_2_last == 0)
                    {
                        switch_2_statust = 1.0f;
                    }
                    // Last values are stored only after both comparisons, so a change is reported
                    // once. For example, 0 then 1 sets status 1 on that call, and further readings
                    // of 1 keep it at 1.
                    switch_1_last = switch_1;
                    switch_2_last = switch_2;
                    is_online = 1;
                }
            }
            catch { }
        }
        public void find_serial_port()
        {
            //如果风扇轴承没有掉线，则直接跳过程序
            if (is_online == 0)
            {
                // For type 0, a port is probed only when change_next_serial returns 1, and
                // show_selected_port runs only after a successful probe.
                if (modbusMaster.type == 0)
                {

                    int re = modbusMaster.change_next_serial(id);
                    if (re == 1)
                    {
                        read_rpm_online();
                        if (is_online == 1)
                        {
                            //更新内部机械端口的显示窗
                            modbusMaster.show_selected_port();
                            Console.WriteLine("id " + id.ToString() + "串口找到，业务等待启动");
                        }
                    }
                }
                else
                {
                    // For any other type, the port is probed once and then marked online whatever
                    // the probe returned.
                    read_rpm_online();
                    Console.WriteLine("id " + id.ToString() + "网络串口，直接通过");
                    is_online = 1;
                    Console.WriteLine("id " + id.ToString() + "设置为速率模式");
                }
            }
        }
        /// <summary>
        /// Fan values written on every polling cycle. Each starts at 40000 until its text box
        /// parses.
        /// </summary>
        public ushort FANS_1 = 40000;
        public ushort FANS_2 = 40000;


        public int ADDRESS_FANS_2 = 1;
        public void start_thread_of_switch_find_its_port()
        {
            // Background threads do not keep the process alive after the form closes.
            Thread t = new Thread(thread_of_switch_find_its_port) { IsBackground = true };
            t.Start();
        }
        public System.Windows.Forms.TextBox textBox_1;
        public System.Windows.Forms.TextBox textBox_2;
        public void timer_init()
        {
            Thread t = new Thread(thread_run_in_main) { IsBackground = true };
            t.Start();
        }
        /// <summary>
        /// Endless poll with about 1 ms pause. Each cycle writes both fans, then reads both rpm
        /// registers and both switches. The text boxes are read on their own thread.
        /// </summary>
        public void thread_run_in_main()
        {
            // Reading Text from a non-UI thread is marshalled through Invoke, which blocks until
            // the UI thread answers.
            Func<System.Windows.Forms.TextBox, string> text_of = box =>
                box.InvokeRequired ? (string)box.Invoke(new Func<string>(() => box.Text)) : box.Text;
            while (true)
            {
                if (textBox_1 != null)
                {

                    // Text that is empty, negative or above 65535 fails TryParse, and the last fan
                    // value stays in place.
                    if (ushort.TryParse(text_of(textBox_1), out ushort fans_1_value))
                    {
                        FANS_1 = fans_1_value;
                    }
                }
                if (textBox_2 != null)
                {
                    if (ushort.TryParse(text_of(textBox_2), out ushort fans_2_value))
                    {
                        FANS_2 = fans_2_value;
                    }
                }
                ctrl_rpm_1(FANS_1);
                ctrl_rpm_2(FANS_2);
                read_rpm(0);
                read_rpm(1);
                read_switch(0);
                read_switch(1);
                Thread.Sleep(1);
            }
        }
        private void thread_of_switch_find_its_port()
        {
            while (true)
            {
                // Probes every 10 ms while offline. Once online, it starts the polling thread a
                // single time and this thread ends.
                if (is_online == 0)
                {
                    find_serial_port();
                    Thread.Sleep(10);
                    continue;
                }
                if (is_online == 1)
                {
                    timer_init();
                    return;
                }
                Thread.Sleep(1);
            }
        }
    }
}
