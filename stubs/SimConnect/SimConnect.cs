// Stand-in for Microsoft.FlightSimulator.SimConnect (the flight simulator is a host program and is
// not rebuilt). Only what SIXSTICKPRO's SimConnectClient calls. Whoever plays the simulator (a test
// or a try) sets Running and the simulation variables; a connection then answers each
// RequestDataOnSimObjectType with the current value of the variable that AddToDataDefinition
// registered for that definition. Each answer is queued and announced to the window with the user
// message, as the simulator does, and ReceiveMessage dispatches what is queued to the handlers.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.FlightSimulator.SimConnect
{
    public enum SIMCONNECT_DATATYPE { FLOAT64 = 4 }

    public enum SIMCONNECT_SIMOBJECT_TYPE { USER }

    public class SIMCONNECT_RECV { }

    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV { }

    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public object[] dwData;
    }

    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_UNUSED = 0xFFFFFFFF;

        /// <summary>Whether a simulator is running; without one the constructor fails.</summary>
        public static volatile bool Running;

        /// <summary>The user aircraft's variables by name, e.g. "PLANE BANK DEGREES".</summary>
        public static readonly ConcurrentDictionary<string, double> Variables = new ConcurrentDictionary<string, double>();

        public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);
        public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);
        public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);

        public event RecvOpenEventHandler OnRecvOpen;
        public event RecvQuitEventHandler OnRecvQuit;
        public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;

        private readonly ConcurrentQueue<SIMCONNECT_RECV> messages = new ConcurrentQueue<SIMCONNECT_RECV>();
        private readonly ConcurrentDictionary<uint, string> definitions = new ConcurrentDictionary<uint, string>();
        private readonly IntPtr window;
        private readonly uint userMessage;

        public SimConnect(string szName, IntPtr hWnd, uint UserEventWin32, WaitHandle hEventHandle, uint ConfigIndex)
        {
            if (!Running) throw new COMException("no simulator is running");
            window = hWnd;
            userMessage = UserEventWin32;
            // The open is only queued: it goes out with the first answer, so it never reaches the
            // window before the caller has attached its handlers.
            messages.Enqueue(new SIMCONNECT_RECV_OPEN());
        }

        public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
        {
            definitions[Convert.ToUInt32(DefineID)] = DatumName;
        }

        public void RegisterDataDefineStruct<T>(Enum dwID)
        {
        }

        public void RequestDataOnSimObjectType(Enum RequestID, Enum DefineID, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            if (!Running) throw new COMException("the simulator has quit");
            definitions.TryGetValue(Convert.ToUInt32(DefineID), out string name);
            Variables.TryGetValue(name ?? "", out double value);
            Post(new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE { dwRequestID = Convert.ToUInt32(RequestID), dwData = new object[] { value } });
        }

        /// <summary>Dispatches every queued message to its handler.</summary>
        public void ReceiveMessage()
        {
            while (messages.TryDequeue(out SIMCONNECT_RECV message))
            {
                if (message is SIMCONNECT_RECV_OPEN open) OnRecvOpen?.Invoke(this, open);
                else if (message is SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data) OnRecvSimobjectDataBytype?.Invoke(this, data);
                else OnRecvQuit?.Invoke(this, message);
            }
        }

        /// <summary>Queues a message and sends the user message to the window's WndProc.</summary>
        private void Post(SIMCONNECT_RECV message)
        {
            messages.Enqueue(message);
            Control control = Control.FromHandle(window);
            if (control == null) return;
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            control.BeginInvoke(new Action(() =>
            {
                var m = Message.Create(window, (int)userMessage, IntPtr.Zero, IntPtr.Zero);
                wndProc.Invoke(control, new object[] { m });
            }));
        }

        public void Dispose()
        {
        }
    }
}
