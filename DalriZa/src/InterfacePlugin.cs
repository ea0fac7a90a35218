/*
 * Drives a serial motion output for a host program through the IPlugin_Interface contract.
 * GetSettingsWindow fills the 256-entry character table and the port list, then returns the
 * settings form. Game_Start then builds a frame template from the form's axis assignments and
 * opens the port at 250000 baud through ComWorker. Each Game_SendValues call copies that template,
 * replaces the axis tokens with two-byte values from GetOutPut and writes the result; GameEnd
 * closes the port. MyForm holds the settings, the interface number and the initialized flag that
 * the properties read.
 */
using System;
using System.Collections;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;
using Interface_PluginAPI;
using System.IO;
using Microsoft.VisualBasic;
using System.Threading;

namespace DalriZa
{
    public class InterfacePlugin : IPlugin_Interface
    {
        #region Interface Assignments

        /// <summary>
        /// Per-interface settings: the COM port name, an output period in milliseconds and eight
        /// axis assignment strings.
        /// </summary>
        public struct InterfaceAssignments
        {

            public string _ComPort;

            public int _OutPutRateMS;

            /// <summary>
            /// GameStart wraps each axis string in angle brackets. A value such as Axis1a becomes
            /// the token &lt;Axis1a&gt; that Game_SendValues replaces, and "-" becomes &lt;-&gt;,
            /// which is filled with the centre value.
            /// </summary>
            public string _Axis1, _Axis2, _Axis3, _Axis4, _Axis5, _Axis6, _Axis7, _Axis8,_BRARETECType;

        }

        #endregion

        #region Attributes
     
        /// <summary>
        /// Root folder under local application data. Game_Start and GetSettingsWindow both build
        /// the per-interface assignments file path from here, and the two paths must stay
        /// identical.
        /// </summary>
        private string _SavePath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SimTools\\GameEngine\\";

        #endregion

        #region Properties, and Values

        private const string _PluginAuthorsName = "meltador";

        public const string _InterfaceName = "BRARETEC";

        public bool Enable_Interface1
        {
            get { return _Enable_Interface1; }
        }
        public bool Enable_Interface2
        {
            get { return _Enable_Interface2; }
        }
        public bool Enable_Interface3
        {
            get { return _Enable_Interface3; }
        }
        public bool Enable_Interface4
        {
            get { return _Enable_Interface4; }
        }
        public bool Enable_Interface5
        {
            get { return _Enable_Interface5; }
        }
        public bool Enable_Interface6
        {
            get { return _Enable_Interface6; }
        }
        public string InterfaceName
        {
            get { return _InterfaceName; }
        }
        public string PluginAuthorsName
        {
            get { return _PluginAuthorsName; }
        }
        public bool Requires_Restart
        {
            get { return _Requires_Restart; }
        }
        public int OutputRate
        {
            get
            {
                // Read from the form's current settings on each access, so it follows whatever was
                // last loaded or edited there.
                return MyForm._InterfaceSettings._OutPutRateMS;
            }
        }
        public bool Has_Initialized
        {
            get { return MyForm._HasInitialized; }
        }

        /// <summary>
        /// One serial worker per plugin instance: GameStart configures and opens it,
        /// Game_SendValues writes through it, and GameStop closes it.
        /// </summary>
        private ComWorker Interface_ComWorker = new ComWorker();

        public const bool _Requires_Restart = false;
      
        /// <summary>
        /// Rebuilt from InterfaceOutput on every Game_SendValues call, so the template itself keeps
        /// its tokens.
        /// </summary>
        string Final_Output = "";

        /// <summary>
        /// Frame template set by GameStart: two characters 255, the axis tokens, then characters 10
        /// and 13.
        /// </summary>
        string InterfaceOutput;

        /// <summary>
        /// Game_Start sets this and GameEnd clears it. A second start without an end returns false,
        /// and GameEnd does nothing unless a start passed the file check.
        /// </summary>
        private bool GameStarted_ProperSettings = false;

        byte[] bytCommand;

        /// <summary>
        /// Entry i is the one-character string that code page 1252 decodes from byte i. ComWorker
        /// also encodes with 1252, so indexing with 0..255 yields the character that goes out as
        /// that byte.
        /// </summary>
        private ArrayList AsciiCodes = new ArrayList();

        private const bool _Enable_Interface1 = true, _Enable_Interface2 = true, _Enable_Interface3 = true, _Enable_Interface4 = true, _Enable_Interface5 = true, _Enable_Interface6 = true;

        private UserControl_Settings MyForm = new UserControl_Settings();

        #endregion


        #region Main Functions

        /// <summary>
        /// Must run before GameStart, because frame building indexes AsciiCodes. With an empty
        /// list, GameStart throws into its catch and returns false.
        /// </summary>
        private void StartUp()
        {
            LoadAsciiCodes();
            SetSerialPortNames();
        }

        public void ShutDown()
        {

        }

        public void Initialize()
        {
           
        }

        public bool GameStart()
        {
            try
            {
                string OutputString = "<" + MyForm._InterfaceSettings._Axis1 + ">" + "<" + MyForm._InterfaceSettings._Axis2 + ">" + "<" + MyForm._InterfaceSettings._Axis3 + ">" + "<" + MyForm._InterfaceSettings._Axis4 + ">" + "<" + MyForm._InterfaceSettings._Axis5 + ">" + "<" + MyForm._InterfaceSettings._Axis6 + ">" + "<" + MyForm._InterfaceSettings._Axis7 + ">" + "<" + MyForm._InterfaceSettings._Axis8 + ">";
                // Unassigned axes (setting "-") are encoded once here as 32767, the centre value,
                // so they stay fixed in every frame.
                OutputString=OutputString.Replace("<->", GetOutPut(0d));

                // The empty strings make the object entries from the ArrayList concatenate as
                // strings. The resulting frame is 255, 255, then two bytes per axis, then 10 and
                // 13.
                InterfaceOutput = AsciiCodes[255] +""+ AsciiCodes[255]+"" +OutputString + AsciiCodes[10] + AsciiCodes[13];

                Interface_ComWorker.PortName = MyForm._InterfaceSettings._ComPort;

                // Baud rate and framing are fixed here; only the port name comes from the
                // settings.
                Interface_ComWorker.BaudRate = "250000";
                Interface_ComWorker.DataBits = "8";
                Interface_ComWorker.Parity = "None";
                Interface_ComWorker.StopBits = "1";

                // OpenPort closes an already open port before reopening it, and returns false
                // instead of throwing on a bad port name or setting.
                if (Interface_ComWorker.OpenPort() == true)
                {

                        return true;

                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                return false;
            }


        }


        /// <summary>
        /// Replace swaps every occurrence of a token, so an axis assigned to two channels fills
        /// both. Tokens missing from the template are skipped and their argument goes unused.
        /// WriteData reopens a closed port first, and its result is ignored, so a failed write
        /// drops just that frame.
        /// </summary>
        public void Game_SendValues(double Axis1a, double Axis2a, double Axis3a, double Axis4a, double Axis5a, double Axis6a, double Axis1b, double Axis2b, double Axis3b, double Axis4b, double Axis5b, double Axis6b)
        {
     
            Final_Output = InterfaceOutput;

            if (Final_Output.Contains("<Axis1a>") == true)
            {
                var Value = GetOutPut(Axis1a);
                Final_Output = Final_Output.Replace("<Axis1a>",Value);
            }
            if (Final_Output.Contains("<Axis2a>") == true)
            {
                var Value = GetOutPut(Axis2a);
                Final_Output = Final_Output.Replace("<Axis2a>", Value);
            }
            if (Final_Output.Contains("<Axis3a>") == true)
            {
                var Value = GetOutPut(Axis3a);
                Final_Output = Final_Output.Replace("<Axis3a>", Value);
            }
            if (Final_Output.Contains("<Axis4a>") == true)
            {
                var Value = GetOutPut(Axis4a);
                Final_Output = Final_Output.Replace("<Axis4a>", Value);
            }
            if (Final_Output.Contains("<Axis5a>") == true)
            {
                var Value = GetOutPut(Axis5a);
                Final_Output = Final_Output.Replace("<Axis5a>", Value);
            }
            if (Final_Output.Contains("<Axis6a>") == true)
            {
                var Value = GetOutPut(Axis6a);
                Final_Output = Final_Output.Replace("<Axis6a>", Value);
            }
            if (Final_Output.Contains("<Axis1b>") == true)
            {      
                var Value = GetOutPut(Axis1b);
                Final_Output = Final_Output.Replace("<Axis1b>", Value);
            }
            if (Final_Output.Contains("<Axis2b>") == true)
            {
                var Value = GetOutPut(Axis2b);
                Final_Output = Final_Output.Replace("<Axis2b>", Value);
            }
            if (Final_Output.Contains("<Axis3b>") == true)
            {
                var Value = GetOutPut(Axis3b);
                Final_Output = Final_Output.Replace("<Axis3b>", Value);
            }
            if (Final_Output.Contains("<Axis4b>") == true)
            {
                var Value = GetOutPut(Axis4b);
                Final_Output = Final_Output.Replace("<Axis4b>", Value);
            }
            if (Final_Output.Contains("<Axis5b>") == true)
            {
                var Value = GetOutPut(Axis5b);
                Final_Output = Final_Output.Replace("<Axis5b>", Value);
            }
            if (Final_Output.Contains("<Axis6b>") == true)
            {
                var Value = GetOutPut(Axis6b);
                Final_Output = Final_Output.Replace("<Axis6b>", Value);
            }

            Interface_ComWorker.WriteData(Final_Output);
        }

        public void GameStop()
        {
            Interface_ComWorker.ClosePort();
        }

        /// <summary>
        /// Appends every port name the system reports to the form's combo box.
        /// </summary>
        public void SetSerialPortNames()
        {
      
            string[] ArrayComPortsNames = SerialPort.GetPortNames();
            foreach (string port in ArrayComPortsNames)
            {
                MyForm.cb_ComPort.Items.Add(port);
            }

        }

        private void LoadAsciiCodes()
        {
            // Clearing first keeps exactly 256 entries across repeated StartUp calls.
            AsciiCodes.Clear();

            Encoding Enc = Encoding.GetEncoding(1252);

            for (int i = 0; i <= 255; i++)
            {
                AsciiCodes.Add(Enc.GetString(new[] { (byte)i }));
            }

        }

        /// <summary>
        /// Maps -1..1 to 0..65534 around the centre 32767; both signed branches equal 32767 +
        /// x*32767. Example: 0.5 gives 49150.5, which Math.Round's default to-even rounding makes
        /// 49150, sent as bytes 191 and 254. An input of -1 gives 0.
        /// </summary>
        private string GetOutPut(double InputPercent)
        {
            double Value = 0;
            string OutputValue = "";
            if (InputPercent > 0)
            {
                Value = ((InputPercent * 32767) + 32767);
            }
            else if (InputPercent < 0)
            {
                Value = 32767 - (InputPercent * -32767);
            }
            else
            {
                Value = 32767;//Zero is in the middle.
            }
            Value = Math.Round(Value, 0);
            OutputValue = GetChr(Value);

            // Values below 256 come back from GetChr as one character. A leading character 0 keeps
            // every axis at two bytes, high byte first, so 0 becomes 0,0.
            if (OutputValue.Length == 1)
            {
                OutputValue = AsciiCodes[0] + OutputValue;
            }

            return OutputValue;
        }

        /// <summary>
        /// Splits a value into base-256 digits, most significant first, each emitted as its
        /// AsciiCodes character. A higher digit is added only when the value exceeds that digit's
        /// threshold. Example: 32767 is above 255, so 32767/256 truncates to 127, and 32767-127*256
        /// leaves 255, giving characters 127 and 255.
        /// </summary>
        private string GetChr(double CharCode)
        {

            string DataOut = "";

            if (CharCode > 16777215)
            {
                double power = CharCode / 16777216;

                // Clamps the digit so the AsciiCodes index stays within 0..255.
                if (power > 255) { power = 255; }

                double Value = Math.Truncate(power);
                try
                {
                    CharCode -= Value * 16777216;
                }
                catch (Exception) { CharCode = 0; }
                DataOut = Convert.ToString(AsciiCodes[(int)Math.Round(Value)]);
            }

            if (CharCode > 65535)
            {
                double power = CharCode / 65536;

                if (power > 255) { power = 255; }

                double Value = Math.Truncate(power);
                try
                {
                    CharCode -= Value * 65536;
                }
                catch (Exception) { CharCode = 0; }
                DataOut = DataOut + Convert.ToString(AsciiCodes[(int)Math.Round(Value)]);
            }

            if (CharCode > 255)
            {

                double power = CharCode / 256;

                if (power > 255) { power = 255; }

                double Value = Math.Truncate(power);
                try
                {
                    CharCode -= Value * 256;
                }
                catch (Exception) { CharCode = 0; }
                DataOut = DataOut + Convert.ToString(AsciiCodes[(int)Math.Round(Value)]);
            }

            // For GetOutPut's 0..65534 range, the remainder here is below 256, so it indexes the
            // last digit directly.
            DataOut = DataOut + Convert.ToString(AsciiCodes[(int)Math.Round(CharCode)]);
            return DataOut;

        }


        #endregion

        /// <summary>
        /// Explicit interface members route the host's calls to the public wrappers. A caller
        /// holding the interface reaches Game_Start and its file check, not the public GameStart.
        /// </summary>
        void IPlugin_Interface.Initialize()
        {
            MyInitialize();
        }
        public void MyInitialize()
        {
            Initialize();
            // Has_Initialized reports this flag, which is stored on the form.
            MyForm._HasInitialized = true;
        }

        bool IPlugin_Interface.GameStart()
        {
            return Game_Start();
        }
        public bool Game_Start()
        {
            // Starts only when this interface's assignments file exists, and only once until
            // GameEnd clears the flag. For example, interface 2 checks
            // Interface2\BRARETEC\BRARETEC_InterfaceAssignments2.cfg under _SavePath.
            if ((System.IO.File.Exists(_SavePath+"Interface" + MyForm._InterfaceNumber+"\\"+_InterfaceName.Replace(" ", "") + "\\"+_InterfaceName.Replace(" ","")+"_InterfaceAssignments"+MyForm._InterfaceNumber+".cfg") == true)&(GameStarted_ProperSettings == false))
            {
                GameStarted_ProperSettings = true;
                return GameStart();
            }
            else
            {
                return false;
            }
        }

        public void GameEnd()
        {
            if (GameStarted_ProperSettings == true)
            {
                GameStarted_ProperSettings = false;
                GameStop();
                Thread.Sleep(100);
            }
        }


        public int WhatInterface
        {
            // The interface number selects which InterfaceN folder and assignments file Game_Start
            // and GetSettingsWindow use. It must be set before either for them to find the right
            // file.
            set { MyForm._InterfaceNumber = value; }
        }


        public object GetSettingsWindow()
        {
      
            string ExtractedFile = _SavePath + "Interface" + MyForm._InterfaceNumber+"\\"+_InterfaceName.Replace(" ", "") + "\\"+_InterfaceName.Replace(" ","")+"_InterfaceAssignments"+MyForm._InterfaceNumber+".cfg";

            // Runs StartUp on every call, rebuilding AsciiCodes and adding the port names to the
            // form's list.
            StartUp();

            if (System.IO.File.Exists(ExtractedFile) == true)
            {
                MyForm.LoadSavedSettings(ExtractedFile);
            }
            else
            {
                // Without a saved assignments file, the form falls back to ResetSettingsWindow's
                // clear, reload and save-button check.
                ResetSettingsWindow();
            }

            return MyForm;

        }
        public void ResetSettingsWindow()
        {
            MyForm.ClearSettingsWindow();
            MyForm.LoadStrutureFromForm();
            MyForm.CheckSaveButton();

        }

        public void SavePreset(string Name)
        {
            MyForm.SaveThisPreset(Name);
        }
        public void LoadPreset(string ProName)
        {
            MyForm.Load_Preset(ProName);
        }

    }
}
