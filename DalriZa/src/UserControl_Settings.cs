using System;
using System.IO;
using System.Windows.Forms;

namespace DalriZa
{
    /// <summary>
    /// The plug-in's settings window: COM port, output rate and the axis sent in each of the eight
    /// frame slots. Save writes them to this interface's InterfaceAssignments cfg, the file
    /// InterfacePlugin checks before a game starts; presets are the same lines under a name.
    /// </summary>
    public partial class UserControl_Settings : UserControl
    {
        /// <summary>
        /// Holds the values that WriteSettings saves; LoadStrutureFromForm refreshes it from the
        /// controls before each save.
        /// </summary>
        public InterfacePlugin.InterfaceAssignments _InterfaceSettings;

        public bool _HasInitialized;

        public int _InterfaceNumber;

        private ComboBox[] Axes;

        public UserControl_Settings()
        {
            InitializeComponent();
            // This order is the file order: WriteSettings writes Axis1 to Axis8 after the port and
            // rate, and LoadSavedSettings puts line i + 2 into Axes[i].
            Axes = new[] { cb_Axis1, cb_Axis2, cb_Axis3, cb_Axis4, cb_Axis5, cb_Axis6, cb_Axis7, cb_Axis8 };
            foreach (ComboBox axis in Axes)
            {
                // Every slot gets the same list, with "-" first as the no-axis choice that
                // ClearSettingsWindow sets.
                axis.Items.AddRange(new object[] { "-", "Axis1a", "Axis2a", "Axis3a", "Axis4a", "Axis5a", "Axis6a", "Axis1b", "Axis2b", "Axis3b", "Axis4b", "Axis5b", "Axis6b" });
            }
        }

        /// <summary>Same folder as the path InterfacePlugin checks.</summary>
        private string SaveFolder
        {
            // Ends with a backslash so callers can append a bare file name, e.g. interface 1 gives
            // ...\SimTools\GameEngine\Interface1\<_InterfaceName>\.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SimTools\\GameEngine\\Interface" + _InterfaceNumber + "\\" + InterfacePlugin._InterfaceName + "\\"; }
        }

        /// <summary>One value per line: port, rate in ms, then Axis1 to Axis8.</summary>
        private void WriteSettings(string path)
        {
            // Copies the controls into _InterfaceSettings first, so the file matches what is on
            // screen.
            LoadStrutureFromForm();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var s = _InterfaceSettings;
            File.WriteAllLines(path, new[] { s._ComPort, s._OutPutRateMS.ToString(), s._Axis1, s._Axis2, s._Axis3, s._Axis4, s._Axis5, s._Axis6, s._Axis7, s._Axis8 });
        }

        public void LoadSavedSettings(string path)
        {
            // The file needs at least ten lines. Fewer lines throw IndexOutOfRangeException, a
            // non-integer rate throws FormatException, and a rate outside 1 to 1000 is rejected by
            // the NumericUpDown.
            string[] lines = File.ReadAllLines(path);
            cb_ComPort.Text = lines[0];
            nud_OutputRate.Value = int.Parse(lines[1]);
            for (int i = 0; i < Axes.Length; i++)
            {
                Axes[i].Text = lines[i + 2];
            }
            LoadStrutureFromForm();
            CheckSaveButton();
        }

        public void ClearSettingsWindow()
        {
            // Clearing the port fires cb_ComPort_TextChanged, which disables Save.
            cb_ComPort.Text = "";
            // 10 is the designer default rate.
            nud_OutputRate.Value = 10;
            foreach (ComboBox axis in Axes)
            {
                axis.Text = "-";
            }
        }

        public void LoadStrutureFromForm()
        {
            _InterfaceSettings._ComPort = cb_ComPort.Text;
            _InterfaceSettings._OutPutRateMS = (int)nud_OutputRate.Value;
            _InterfaceSettings._Axis1 = cb_Axis1.Text;
            _InterfaceSettings._Axis2 = cb_Axis2.Text;
            _InterfaceSettings._Axis3 = cb_Axis3.Text;
            _InterfaceSettings._Axis4 = cb_Axis4.Text;
            _InterfaceSettings._Axis5 = cb_Axis5.Text;
            _InterfaceSettings._Axis6 = cb_Axis6.Text;
            _InterfaceSettings._Axis7 = cb_Axis7.Text;
            _InterfaceSettings._Axis8 = cb_Axis8.Text;
        }

        public void CheckSaveButton()
        {
            // Only the port is checked; the rate and axes can be anything.
            btn_Save.Enabled = cb_ComPort.Text != "";
        }

        public void SaveThisPreset(string name)
        {
            WriteSettings(SaveFolder + name + ".preset");
        }

        public void Load_Preset(string name)
        {
            LoadSavedSettings(SaveFolder + name + ".preset");
        }

        private void btn_Save_Click(object sender, EventArgs e)
        {
            // The file name is <_InterfaceName>_InterfaceAssignments<n>.cfg in SaveFolder, e.g.
            // ..._InterfaceAssignments2.cfg for interface 2.
            WriteSettings(SaveFolder + InterfacePlugin._InterfaceName + "_InterfaceAssignments" + _InterfaceNumber + ".cfg");
        }

        private void cb_ComPort_TextChanged(object sender, EventArgs e)
        {
            CheckSaveButton();
        }
    }
}
