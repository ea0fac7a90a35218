using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace DalriZa
{
  /// <summary>
  /// Holds serial settings as strings and parses them only in OpenPort, so a bad value shows up
  /// there as a false return.
  /// </summary>
  public class ComWorker 
  {

    // to know when a message is received, we create a delegate
    public delegate void MsgRecievedEventHandler(string msg);
    
    // event raised with the data read from the serial port
    public event MsgRecievedEventHandler MsgRecieved;

    private string _baudRate = "115200";           //string for storing our baud rate
    private string _parity = "None";               //string for storing our parity
    private string _stopBits= "1";                 //string for storing our stopBits        
    private string _dataBits = "8";                //string for storing our dataBits
    private string _portName = "4123";                 //string for storing our port name

    private SerialPort comPort = new SerialPort(); //Creates a new serial port
    
    private bool write = true;

        public string BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        public string Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        public string StopBits
        {
            get { return _stopBits; }
            set { _stopBits = value; }
        }

        public string DataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }

        public string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }


    //Function to open the com port
    public bool OpenPort()
        {
            try
            {
                // Close first, because PortName cannot be changed on an open SerialPort.
                if (comPort.IsOpen) comPort.Close();
                comPort.BaudRate = int.Parse(_baudRate);
                comPort.DataBits = int.Parse(_dataBits);
                // Enum.Parse accepts names or numbers, so "1" gives StopBits.One and "None" gives
                // Parity.None.
                comPort.StopBits = (StopBits)Enum.Parse(typeof(
                StopBits), _stopBits);
                comPort.Parity = (Parity)Enum.Parse(typeof(
                Parity), _parity);
                comPort.PortName = _portName;

                //Open the serial port
                comPort.Open();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    //Function to close the com port
        public void ClosePort()
        {
            if (comPort.IsOpen) comPort.Close();
        }

    //Function to send data out of the com port
        public bool WriteData(string msg)
        {

            // Each char of msg has to go out as one byte: code page 1252, the character table
            // InterfacePlugin builds the frame from.
            comPort.Encoding = System.Text.Encoding.GetEncoding(1252);
            
            try
            {
                // A closed port is opened again with the settings, as OpenPort does; without the
                // device nothing is written.
                if (!comPort.IsOpen && !OpenPort())
                {
                    return false;
                }
                //Write the data to the COM Section
                comPort.Write(msg);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // We process any data we recieve from our serial port.
        public void comPort_DataReceived(object sender,SerialDataReceivedEventArgs e)
        {
            try
            {
                // We call our delegated function to create a new event real-time
                string RawSerialDataIn = comPort.ReadExisting();
                // Copy the handler to a local so that removing it on another thread between the
                // null check and the call cannot lead to calling null.
                MsgRecievedEventHandler handler = MsgRecieved;
                
                if (handler != null)
                {
                    handler(RawSerialDataIn);
                    
                }
            }
            catch (Exception)
            {
            }
        }

   
  }
}
