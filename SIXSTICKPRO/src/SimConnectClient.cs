/*
 * Pulls the user aircraft's attitude, altitude, speed and engine data from Microsoft Flight
 * Simulator through SimConnect. A background thread started by start_start_thread_init tries to
 * connect once a second until it has a session. After that it calls sim_req_data in a tight loop
 * to request the eleven values. Replies arrive as WM_USER_SIMCONNECT messages on the window whose
 * handle was passed in, and that window's WndProc must forward them here so ReceiveMessage can
 * raise the data event. The data handler stores each value by request ID and zeroes the motion
 * outputs until the aircraft has been seen standing still on a runway.
 */
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SIXSTICKPRO
{
    class SimConnectClient
    {
        /// <summary>
        /// 1 lets the motion values through. enabele_cnt counts how often that happened in this
        /// connection, and only a count of 0 allows another check.
        /// </summary>
        public int enabele = 0;
        public int enabele_cnt = 0;
        public double IS_USER_SIM = 0.0;
        public double roll = 0.0; // 水平姿态
        public double pitch = 0.0;
        public double Yaw = 0.0;
        public double height = 0.0;
        public double PLANE_HEIGHT = 0.0;
        public double GROUND_HEIGHT = 0.0;
        public double speed = 0.0;
        public double Rpm = 0.0;
        public double GEAR_RATE = 0.0;
        public double flap_rate = 0.0;
        public double reverse_trust = 0.0;

        public int msfs_connect = 0;

        public int watch_dog = 0;

        public int msfs_get_data_num = 0;
        /// <summary>
        /// Replies received and requests sent. sim_req_data compares the two to pace its request
        /// rounds.
        /// </summary>
        public uint msfs_get_data_cnt = 0;
        public uint msfs_req_data_cnt = 0;

        public const int WM_USER_SIMCONNECT = 0x0402;

        IntPtr handle_g;

        private SimConnect sim;
        public enum DUMMYENUM
        {
            Dummy=0
        }

        /// <summary>
        /// The key serves as both the data definition ID and the request ID, and the value is
        /// "simvar name,unit" split at the comma. The data handler maps the same keys to fields, so
        /// both must change together.
        /// </summary>
        Dictionary<int, string> simConnectProperties = new Dictionary<int, string>()
        {
            { 1, "PLANE BANK DEGREES,degree" },
            { 2, "PLANE PITCH DEGREES,degree" },
            { 3, "PLANE HEADING DEGREES MAGNETIC,degree" },
            { 4, "PLANE ALTITUDE,feet" },
            { 5, "GROUND ALTITUDE,feet" },
            { 6, "GPS GROUND SPEED,knots" },
            { 7, "ENG N1 RPM:1,rpm" },
            { 8, "ON ANY RUNWAY,Bool" },
            { 9, "GEAR TOTAL PCT EXTENDED,Percent" },
            { 10, "FLAPS HANDLE PERCENT,Percent" },
            { 11, "GENERAL ENG REVERSE THRUST ENGAGED,Bool" }
        };

        /// <summary>
        /// Registers each property as its own definition of a single FLOAT64, so every reply
        /// carries one double in dwData[0].
        /// </summary>
        private void Sim_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            msfs_connect = 1;
            foreach (var sp in simConnectProperties)
            {
                var splitted = sp.Value.Split(',');
                sim.AddToDataDefinition((DUMMYENUM)sp.Key, splitted[0], splitted[1], SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                sim.RegisterDataDefineStruct<double>((DUMMYENUM)sp.Key);
            }
        }

        private void Sim_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            msfs_connect = 0;
        }

        private void Sim_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            int v = (int)data.dwRequestID;
            double property = (double)data.dwData[0];
            msfs_get_data_cnt += 1;
            msfs_get_data_num += 56;    //sizeof(double) * 7
            // Bank and pitch are sign-flipped. RPM is read as a percentage of 20000, e.g. 50 gives
            // 10000.
            if (v == 1) roll = -1.0 * property;
            else if(v == 2) pitch = -1.0 * property;
            else if (v == 3) Yaw = property;
            else if (v == 4) PLANE_HEIGHT = property;
            else if (v == 5) GROUND_HEIGHT = property;
            else if (v == 6) speed = property;
            else if (v == 7) Rpm = 20000.0 * (property / 100.0);
            else if (v == 8) IS_USER_SIM = property;
            else if (v == 9) GEAR_RATE = property;
            else if (v == 10) flap_rate = property;
            else if (v == 11) reverse_trust = property;

            // Output is enabled only once per connection. watch_dog starts at 0 and must climb
            // past 1000 ground-speed replies while ON ANY RUNWAY is true and speed is under 0.1
            // knots. Any speed resets it to 0. Only the speed reply is tested, since speed is
            // held at zero after every reply until then.
            if (enabele_cnt == 0 && v == 6)
            {
                if (IS_USER_SIM == 0.0)
                {
                    enabele = 0;
                }
                else if (Math.Abs(speed) < 0.1)
                {
                    watch_dog++;
                }
                else
                {
                    watch_dog = 0;
                }

                if (watch_dog > 1000)
                {
                    watch_dog = 0;
                    enabele_cnt++;
                    enabele = 1;
                }
            }
            // Height above ground minus a 3 ft offset, e.g. 1003 ft altitude over 1000 ft ground
            // gives 0.
            height = PLANE_HEIGHT - GROUND_HEIGHT - 3.0;
            // Only the motion outputs are cleared; gear, flap, reverse-thrust and runway values
            // are kept.
            if (enabele == 0)
            {
                roll = 0.0;
                pitch = 0.0;
                Yaw = 0.0;
                speed = 0.0;
                Rpm = 0.0;
                height = 0.0;
            }
        }


        /// <summary>
        /// On failure sim stays null, so start_thread_init retries after its 1 s sleep.
        /// </summary>
        void Connect(IntPtr handle)
        {
            try
            {
                sim = new SimConnect("SYDETIA", handle, WM_USER_SIMCONNECT, null, 0); //新建连接
                sim.OnRecvOpen += new SimConnect.RecvOpenEventHandler(Sim_OnRecvOpen);
                sim.OnRecvQuit += new SimConnect.RecvQuitEventHandler(Sim_OnRecvQuit);
                sim.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(Sim_OnRecvSimobjectDataBytype);
            }
            catch
            {
                sim = null;
            }
        }

        /// <summary>
        /// Clearing enabele_cnt makes the next connection pass the standstill check again before
        /// data flows. msfs_get_data_cnt is kept, and with msfs_req_data_cnt back at 0 the first
        /// round after a reconnect goes out at once.
        /// </summary>
        public void Disconnect()
        {

            if (sim != null)
            {
                msfs_connect = 0;
                watch_dog = 0;

                enabele = 0;
                enabele_cnt = 0;

                msfs_req_data_cnt = 0;

                try
                {
                    sim.Dispose();
                    sim = null;
                }
                catch
                {
                    sim = null;
                }
            }
        }

        public void ReceiveSimConnectMessage()
        {
            sim?.ReceiveMessage();
        }

        /// <summary>
        /// An exception while dispatching drops the session, and the polling thread then
        /// reconnects.
        /// </summary>
        public IntPtr WndProc(ref Message m)
        {
            try
            {
                if (m.Msg == WM_USER_SIMCONNECT)
                {
                    ReceiveSimConnectMessage();//call to get data from sim
                }

                return IntPtr.Zero;
            }
            catch
            {
                Disconnect();
            }
            return IntPtr.Zero;
        }

        void start_thread_init()
        {
            while (true)
            {
                if (sim == null)
                {
                    sim_init(handle_g);
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    sim_req_data();
                    // More than 1000 polls without the last round fully answered count as a stall.
                    // Setting the request count back to the reply count lets the next call send a
                    // fresh round even though replies were lost.
                    if (watch_dog_send > 1000)
                    {
                        msfs_req_data_cnt = msfs_get_data_cnt;
                        watch_dog_send = 0;
                    }
                    System.Threading.Thread.Sleep(1);
                }
            }
        }
        public void start_start_thread_init(IntPtr handle)
        {
            handle_g = handle;
            System.Threading.Thread ThreadScan_Modbus = new System.Threading.Thread(this.start_thread_init) { IsBackground = true };
            ThreadScan_Modbus.Start();
        }

        void sim_init(IntPtr handle)
        {
            if (sim == null)
            {
                msfs_req_data_cnt = 0;
                Connect(handle);
            }
        }

        /// <summary>
        /// Number of sim_req_data calls that found the previous round still unanswered. It is reset
        /// whenever a round is sent.
        /// </summary>
        public int watch_dog_send = 0;
        void sim_req_data()
        {
            // The request and reply counts keep one round outstanding: each round adds its 11
            // requests to msfs_req_data_cnt and each reply adds 1 to msfs_get_data_cnt, so the
            // next round goes out once the last one has been answered.
            if (msfs_req_data_cnt <= msfs_get_data_cnt)
            {
                try
                {
                    watch_dog_send = 0;
                    msfs_req_data_cnt += (uint)simConnectProperties.Count;
                    foreach (var sp in simConnectProperties)
                    {
                        // Request ID and definition ID are the same key, which lets the handler
                        // tell the values apart by dwRequestID.
                        sim.RequestDataOnSimObjectType((DUMMYENUM)sp.Key, (DUMMYENUM)sp.Key, 0, SIMCONNECT_SIMOBJECT_TYPE.USER);
                    }
                }
                catch
                {
                    // A failed request drops the session, and the polling thread reconnects on its
                    // next pass.
                    Disconnect();
                }
            }
            else 
            {
                watch_dog_send += 1;
            }
        }
    }
    }
