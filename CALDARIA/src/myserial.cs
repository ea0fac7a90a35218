/*
 * Keeps a growable set of serial ports plus a separate kit port, and opens or closes them with one
 * stop bit and caller-chosen settings. Ports are added to SerialPort_list, then gen_SerialPort
 * copies them into the SerialPort array that open_serial_sixstick indexes. gen_SerialPort must
 * therefore run before that call. Each open method toggles: a closed port is configured and
 * opened, an open one is closed, and errors are shown in a message box instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace CALDARIA
{
    public class myserial
    {
        public ComboBox comboBox_servor; //机械端口
        public ComboBox comboBox_imu;    //uwb IMU端口
        /// <summary>
        /// The list and the array built from it refer to the same SerialPort objects, so opening a
        /// port through the array affects the matching list entry.
        /// </summary>
        public IList<SerialPort> SerialPort_list = new List<SerialPort>();
        public SerialPort serialPort_kit = new SerialPort();
        public SerialPort SerialKIT = new SerialPort();
        public SerialPort[] SerialPort;
        public void add_a_serial()
        {
            SerialPort temp_serial = new SerialPort();
            SerialPort_list.Add(temp_serial);
        }
        public void gen_SerialPort()
        {
            // With an empty list the array is left as it was, which is null if it was never built.
            if (SerialPort_list.Count>0)
            {
                SerialPort = new SerialPort[SerialPort_list.Count];
                for (int i = 0; i < SerialPort_list.Count; i++)
                {
                    SerialPort[i] = SerialPort_list[i];
                }
            }
        }
        public void open_serial_sixstick(int index, string name, int bandRate, int parity)
        {
            // An index outside the array throws here, before the try, so the exception reaches the
            // caller.
            SerialPort temp_serial = SerialPort[index];
            if (!temp_serial.IsOpen)              //串口打开函数
            {
                try                             //使用try catch防止程序出现异常
                {
                    temp_serial.StopBits = StopBits.One;
                    // The int maps onto the Parity enum: 0 None, 1 Odd, 2 Even, 3 Mark, 4 Space.
                    temp_serial.Parity = (Parity)parity;        //校验位
                    temp_serial.PortName = name;                //串口名赋值
                    temp_serial.BaudRate = bandRate;            //波特率赋值
                    temp_serial.Open();
                }
                catch(Exception e1)
                {
                    MessageBox.Show(e1.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    temp_serial.Close();
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        public void open_serial_kit(string name, int bandRate, int Parity)
        {
            if (!serialPort_kit.IsOpen)              //串口打开函数
            {
                try                             //使用try catch防止程序出现异常
                {
                    serialPort_kit.StopBits = StopBits.One;
                    serialPort_kit.PortName = name;                //串口名赋值
                    serialPort_kit.BaudRate = bandRate;            //波特率赋值
                    serialPort_kit.Parity = (System.IO.Ports.Parity)Parity;
                    serialPort_kit.Open();
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message, "串口打开失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    serialPort_kit.Close();
                }
                catch (Exception e1)
                {
                    MessageBox.Show(e1.Message, "串口关闭失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
