/*
 * Sends a firmware file line by line over a serial port, answering numbered requests from the
 * connected board. Choosing a file loads its lines into fileData, each with a carriage return and
 * line feed attached, and sets the progress bar's maximum to the line count. After the port is
 * opened and the start button sets start_update_flag, SerialReceived reads each incoming decimal
 * number as a line index and writes that line back. An index at or past the end gets a fixed
 * closing reply, and the port is closed. The port button's caption records whether the port is
 * open.
 */
using System;
using System.Data;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace RaUsbUpdate
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Port settings filled in by InitializeSerialSet and copied onto serialPort1 each time
        /// OpenComport runs.
        /// </summary>
        COMPORT_ATTRIBUTE uart_port;
        Thread listenThread;

        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();
        /// <summary>
        /// Holds the loaded file by line index so a request is answered without further formatting;
        /// only the first fileLineLen entries belong to the current file, and writing a line at
        /// index 100000 or beyond throws.
        /// </summary>
        public string[] fileData = new string[100000];
        /// <summary>
        /// Line count of the current file; any request at or above it ends the update.
        /// </summary>
        public int fileLineLen = 0;
        /// <summary>
        /// Set by the start button and cleared once the last request is answered; while false,
        /// received text is only logged.
        /// </summary>
        public bool start_update_flag = false;
        /// <summary>
        /// Set after a finished update so that the next CloseComport shows the success message
        /// once, then cleared there.
        /// </summary>
        public bool update_success_flag = false;
        public Form1()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it fills comboBoxPort, which must already
            // exist.
            InitializeSerialSet();
            MaximizeBox = false;
            // Attached once here, so the handler serves every later opening of the same port
            // object.
            serialPort1.DataReceived += new SerialDataReceivedEventHandler(SerialReceived);
        }

        public void InitializeSerialSet()
        {
            InitializePorts();
            // 115200 baud, 8 data bits, one stop bit and no parity; the board's side has to use
            // the same framing.
            uart_port.baudrate = 115200;
            uart_port.data_bit = 8;
            uart_port.stop_bit = StopBits.One;
            uart_port.parity_check_bit = Parity.None;
            if (uart_port.parity_check_bit == Parity.Odd)
            {

            }
            else if (uart_port.parity_check_bit == Parity.Even)
            {
                return;
            }
        }

        public void InitializePorts()
        {
            string[] portnames;
            string first_portname = "";
            portnames = SerialPort.GetPortNames();
            comboBoxPort.Items.Clear();
            // With no ports, the list is left empty and the previous combo text stays.
            if (portnames == null || portnames.Length == 0)
            {
                MessageBox.Show("本机没有串口！", "Error");

            }
            else
            {
                foreach (string portname in SerialPort.GetPortNames())
                {
                    comboBoxPort.Items.Add(portname);
                    // The first port found is preselected.
                    if (first_portname == "")
                    {
                        first_portname = portname;
                    }

                }
                comboBoxPort.Text = first_portname;
            }

        }
        private void SerialReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The event comes on a worker thread. After a short wait, so that a request that arrives in
            // pieces is read whole, the handler runs again on the UI thread, which owns the controls and
            // may close the port.
            if (InvokeRequired)
            {
                Thread.Sleep(10);
                BeginInvoke(new SerialDataReceivedEventHandler(SerialReceived), sender, e);
                return;
            }
            // A call queued before the port closed, or whose bytes an earlier call read, has nothing to do.
            if (!serialPort1.IsOpen || serialPort1.BytesToRead == 0)
            {
                return;
            }
            // At most 10 bytes are read per call, enough for a request such as "12345\r\n"; a
            // longer burst leaves the rest in the port buffer.
            byte[] receive_bytes = new byte[10];

            int n = serialPort1.BytesToRead; //先记录下来，避免某种原因，人为的原因，操作几次之间时间长，缓存不一致    	  
            n = Math.Min(n, receive_bytes.Length);
            serialPort1.Read(receive_bytes, 0, n);//读取缓冲区数据 
            string r = Encoding.UTF8.GetString(receive_bytes, 0, n);
            int data_receive = 0;
            Console.WriteLine("Serial Rec:" + r);
            if(start_update_flag==true)
            {                
                // Requests that waited together are repeats of the one the board waits on, so the last is
                // answered. Text without a number is ignored.
                string[] requests = r.Split(new char[] { '\r', '\n', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Example with a three-line file: "2\r\n" splits to ["2"], so data_receive is 2
                // and fileData[2] is sent; "3" reaches the closing branch.
                if (requests.Length == 0 || !int.TryParse(requests[requests.Length - 1], out data_receive) || data_receive < 0)
                {
                    return;
                }
                // Clamped because setting Value above Maximum throws.
                progressBarUpdate.Value = Math.Min(data_receive, progressBarUpdate.Maximum);
                if(data_receive<fileLineLen)
                {
                    byte[] Buffer = Encoding.UTF8.GetBytes(fileData[data_receive]);
                    serialPort1.Write(Buffer, 0, Buffer.Length);
                    
                }
                else
                {
                    // Any index at or past the last line gets this fixed five-byte reply, and the
                    // update ends.
                    byte[] Buffer = new byte[5]{0x45,0x4E,0x44,0x0D,0x0A};
                    serialPort1.Write(Buffer, 0, Buffer.Length);
                    labelUpdate.Text = "更新完成";
                    // The caption and start button are reset so the form matches the closed port
                    // and a new file must be loaded before another update.
                    start_update_flag = false;
                    buttonPortOpen.Text = "打开串口" ;
                    buttonStartUpdate.Enabled = false;
                    update_success_flag = true;

                    // Because update_success_flag is now true, CloseComport shows the success
                    // message.
                    CloseComport();
                }
            }


        }

        private void buttonPortScan_Click(object sender, EventArgs e)
        {
            InitializePorts();
        }

        private void buttonPortOpen_Click(object sender, EventArgs e)
        {
            // The caption is the only record of the port state; it changes to the close text only
            // when opening succeeds.
            if(buttonPortOpen.Text=="打开串口")
            {
                if (OpenComport())
                {
                    // Drops bytes that arrived before opening so they are not read as line
                    // requests.
                    serialPort1.DiscardInBuffer();
                    buttonPortOpen.Text = "关闭串口";
                }
                    
            }
            else
            {
                buttonPortOpen.Text = "打开串口";
                // The caption is reset before closing, so even a failed Close leaves the button
                // offering to open the port.
                CloseComport();
            }


        }

        private void CloseComport()
        {
            try
            {
                serialPort1.Close();
                if(update_success_flag==true)
                {
                    update_success_flag = false;
                    MessageBox.Show("升级成功！");
                }
                    
            }
            catch
            {
                // After a completed update every line has been sent, so success is still reported
                // even if Close throws.
                if (update_success_flag == true)
                {
                    update_success_flag = false;
                    MessageBox.Show("升级成功！");
                }
                else
                    MessageBox.Show("串口关闭失败");
            }

        }
        private bool OpenComport()
        {
            // An open port is closed before its settings change; if it is still open afterwards,
            // opening is abandoned.
            if (serialPort1.IsOpen)
            {
                CloseComport();
                if (serialPort1.IsOpen)
                {
                    return false;
                }

            }
            // Uses the combo's text, so a typed name works as well as a listed one.
            serialPort1.PortName = comboBoxPort.Text;
            serialPort1.BaudRate = uart_port.baudrate;
            serialPort1.DataBits = uart_port.data_bit;
            serialPort1.Parity = uart_port.parity_check_bit;
            serialPort1.StopBits = uart_port.stop_bit;
            serialPort1.RtsEnable=true;
            serialPort1.DtrEnable=true;
            try
            {
                serialPort1.Open();
            }
            catch
            {
                MessageBox.Show("串口打开失败！");
                return false;
            }

            return true;
        }
        private void buttonOpenFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            open.Multiselect = true;
            open.Title = "请选择文件";
            open.Filter = "固件格式（*.srec）|*.srec|所有文件|*.*";
            if (open.ShowDialog() == DialogResult.OK)
            {
                // Resetting the count makes a new file replace the old one; stale entries beyond
                // the new count are never sent.
                fileLineLen = 0;
                string filePath = open.FileName;
                Console.WriteLine(filePath);
                StreamReader sr = new StreamReader(filePath, System.Text.Encoding.Default);
                while (!sr.EndOfStream)
                {
                    string data = sr.ReadLine();
                    fileData[fileLineLen++] = data + "\r\n";
                }
                Console.WriteLine("Read Line:" + fileLineLen.ToString());
                // The requested index moves the bar, so its maximum equals the line count.
                progressBarUpdate.Maximum = fileLineLen;
                buttonStartUpdate.Enabled = true;
                labelUpdate.Text = "等待更新";
                sr.Close();
            }
        }

        private void buttonStartUpdate_Click(object sender, EventArgs e)
        {
            labelUpdate.Text = "更新中";
            // Nothing is sent here; the first line goes out only when the board requests it.
            start_update_flag = true;
        }
    }
}
