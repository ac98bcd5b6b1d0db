/*
 * Drives the real application window through its entry point and checks its serial-update
 * behaviour by reaching private controls and fields through reflection. Run hooks a one-shot Idle
 * handler that performs the job on the UI thread and then closes the form, so Program.Main
 * returns; a job's exception is rethrown only after that. AnswerDialogs shares the messages list
 * and the fileToOpen field with the tests: a test sets fileToOpen before a click to pick a file,
 * then asserts on messages. Board is the other end of a pseudo-terminal the form opens, so the
 * update test can play the device's part in the request and reply exchange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace RaUsbUpdate.Tests
{
    // Each test runs Program.Main under Xvfb, does its job from the first Idle, then closes the window.
    // Modal dialogs are answered from a timer; the serial tests need stubs/ptymodem.so in LD_PRELOAD.
    public class Form1Tests
    {
        /// <summary>
        /// Flags for private instance members, used on the form, on the dialogs and on SerialPort
        /// internals.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly List<string> messages = new List<string>();
        string fileToOpen;

        /// <summary>
        /// A wrong field name makes GetField return null, so the test then fails with a
        /// NullReferenceException.
        /// </summary>
        static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, Hidden).GetValue(owner);

        void Run(Action<Form1> job)
        {
            // Started before Main, so it still ticks while a job is blocked inside a modal
            // dialog's own message loop.
            Timer timer = AnswerDialogs();
            Exception failure = null;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                // Unhooks itself first, so the job runs once even though dialogs and DoEvents
                // raise further Idle events.
                Application.Idle -= idle;
                var form = Application.OpenForms.OfType<Form1>().Single();
                // The exception is kept rather than thrown, so the form is still closed and Main
                // can return.
                try { job(form); } catch (Exception x) { failure = x; }
                form.Close();
            };
            Application.Idle += idle;
            // Blocks until the form closes; passing null requires an entry point that takes no
            // arguments.
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            timer.Dispose();
            if (failure != null) throw new Exception("job failed", failure);
        }

        // Answers every modal dialog: message boxes are noted and closed, the file dialog gets fileToOpen
        // (null cancels it).
        Timer AnswerDialogs()
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // ToArray takes a snapshot because closing a dialog changes OpenForms during the
                // loop.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToArray())
                {
                    // A msgbox_text field marks a message box; any other extra form is handled as
                    // the file dialog.
                    var text = dialog.GetType().GetField("msgbox_text", Hidden);
                    if (text != null)
                    {
                        messages.Add((string)text.GetValue(dialog));
                        dialog.Close();
                        continue;
                    }
                    var controls = All(dialog).ToList();
                    if (fileToOpen != null)
                        controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileToOpen;
                    controls.OfType<Button>().First(b => b.Text == (fileToOpen != null ? "Open" : "Cancel")).PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Flattens the control tree depth first, each parent listed before its children.
        /// </summary>
        static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        static string WriteFirmware()
        {
            // Appends .srec to a fresh temporary name so the path has that extension.
            string path = Path.GetTempFileName() + ".srec";
            // Three lines separated by a bare newline; the load test expects each one stored back
            // with CRLF appended and a progress maximum of 3.
            File.WriteAllText(path, "S00F000068656C6C6F202020202000003C\nS111003848656C6C6F20776F726C642E0A0042\nS9030000FC\n");
            return path;
        }

        // The board's side of a pseudo-terminal: Ask writes a request in the pieces given, after each one raises
        // DataReceived from a worker thread as the runtime does, and returns what comes back.
        class Board
        {
            [DllImport("libc")] static extern int posix_openpt(int flags);
            [DllImport("libc")] static extern int grantpt(int fd);
            [DllImport("libc")] static extern int unlockpt(int fd);
            [DllImport("libc")] static extern IntPtr ptsname(int fd);
            [DllImport("libc")] static extern int poll(int[] fds, int count, int timeout);
            [DllImport("libc")] static extern int read(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc")] static extern int write(int fd, byte[] buffer, IntPtr count);
            readonly int master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
            public readonly string Name;

            public Board()
            {
                // grantpt and unlockpt must come before the slave can be opened; ptsname gives its
                // path, which the form is pointed at.
                grantpt(master);
                unlockpt(master);
                Name = Marshal.PtrToStringAnsi(ptsname(master));
            }

            /// <summary>
            /// No terminator is added; the character count equals the byte count because the text
            /// is ASCII.
            /// </summary>
            public void Send(string request) => write(master, Encoding.ASCII.GetBytes(request), (IntPtr)request.Length);

            public string Ask(Form1 form, params string[] pieces)
            {
                var port = Field<SerialPort>(form, "serialPort1");
                foreach (string piece in pieces)
                {
                    Send(piece);
                    // Waits up to about one second (100 × 10 ms) for the bytes to reach the port's
                    // buffer before the handler runs.
                    for (int i = 0; i < 100 && port.BytesToRead == 0; i++)
                        System.Threading.Thread.Sleep(10);
                    Exception failure = null;
                    var worker = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // The event args have only a non-public constructor, so the first one
                            // is called with SerialData.Chars.
                            var args = typeof(SerialDataReceivedEventArgs).GetConstructors(Hidden)[0].Invoke(new object[] { SerialData.Chars });
                            // Calling the protected OnDataReceived raises DataReceived, which
                            // reaches the form's handler on this worker thread.
                            typeof(SerialPort).GetMethod("OnDataReceived", Hidden, null, new[] { args.GetType() }, null).Invoke(port, new[] { args });
                        }
                        catch (Exception x) { failure = x; }
                    });
                    worker.Start();
                    // Join makes each piece be handled before the next is written, so split
                    // requests arrive in order.
                    worker.Join();
                    if (failure != null) throw new Exception("DataReceived failed", failure);
                }
                string reply = "";
                var buffer = new byte[256];
                int n;
                // Collects the reply until 200 ms pass without new bytes; each successful read
                // restarts the stopwatch.
                for (var quiet = System.Diagnostics.Stopwatch.StartNew(); quiet.ElapsedMilliseconds < 200;)
                {
                    // Lets the UI thread process anything the handler posted to it before more of
                    // the reply is read.
                    Application.DoEvents();
                    // The int pair is one pollfd: the descriptor, then events and revents packed
                    // together, giving POLLIN on a little-endian machine, with a 10 ms timeout.
                    if (poll(new[] { master, 1 }, 1, 10) > 0 && (n = read(master, buffer, (IntPtr)buffer.Length)) > 0)
                    {
                        reply += Encoding.ASCII.GetString(buffer, 0, n);
                        quiet.Restart();
                    }
                }
                return reply;
            }
        }

        [Fact]
        public void StartFillsPortListAndPreselectsFirst()
        {
            Run(form =>
            {
                var ports = Field<ComboBox>(form, "comboBoxPort");
                Assert.Equal("瑞萨USB升级工具", form.Text);
                Assert.Equal(SerialPort.GetPortNames(), ports.Items.Cast<string>());
                // First throws when the machine has no serial ports, so this test needs at least
                // one.
                Assert.Equal(SerialPort.GetPortNames().First(), ports.Text);
            });
        }

        [Fact]
        public void ScanRefillsPortList()
        {
            Run(form =>
            {
                var ports = Field<ComboBox>(form, "comboBoxPort");
                ports.Items.Clear();
                // A stale entry shows that the scan clears old items rather than appending to
                // them.
                ports.Items.Add("stale");
                Field<Button>(form, "buttonPortScan").PerformClick();
                Assert.Equal(SerialPort.GetPortNames(), ports.Items.Cast<string>());
            });
        }

        [Fact]
        public void LoadFileKeepsLinesWithCrLfAndCancelChangesNothing()
        {
            string path = WriteFirmware();
            Run(form =>
            {
                var open = Field<Button>(form, "buttonOpenFile");
                // fileToOpen is still null, so the dialog is cancelled and no state may change.
                open.PerformClick();
                Assert.Equal(0, form.fileLineLen);
                Assert.False(Field<Button>(form, "buttonStartUpdate").Enabled);
                Assert.Equal("未打开文件", Field<Label>(form, "labelUpdate").Text);

                fileToOpen = path;
                open.PerformClick();
                // Only the first fileLineLen entries of fileData count; each keeps its line ending
                // as CRLF.
                Assert.Equal(File.ReadAllLines(path).Select(l => l + "\r\n"), form.fileData.Take(form.fileLineLen));
                Assert.Equal(3, Field<ProgressBar>(form, "progressBarUpdate").Maximum);
                Assert.True(Field<Button>(form, "buttonStartUpdate").Enabled);
                Assert.Equal("等待更新", Field<Label>(form, "labelUpdate").Text);
            });
        }

        [Fact]
        public void OpenAndClosePortAndFailOnBadName()
        {
            var board = new Board();
            Run(form =>
            {
                var port = Field<SerialPort>(form, "serialPort1");
                var button = Field<Button>(form, "buttonPortOpen");
                Field<ComboBox>(form, "comboBoxPort").Text = "/dev/no-such-port";
                button.PerformClick();
                // A bad name must give exactly one error box and leave the button showing its
                // closed-state text.
                Assert.Equal(new[] { "串口打开失败！" }, messages);
                Assert.Equal("打开串口", button.Text);

                Field<ComboBox>(form, "comboBoxPort").Text = board.Name;
                // A byte is sent before the port opens; opening is expected to leave nothing
                // waiting in the input buffer.
                board.Send("7");
                button.PerformClick();
                Assert.True(port.IsOpen);
                Assert.Equal(0, port.BytesToRead);
                // Expected settings are 115200 baud, 8 data bits, no parity, one stop bit, with
                // DTR and RTS raised.
                Assert.Equal((115200, 8, Parity.None, StopBits.One, true, true),
                    (port.BaudRate, port.DataBits, port.Parity, port.StopBits, port.DtrEnable, port.RtsEnable));
                Assert.Equal("关闭串口", button.Text);
                button.PerformClick();
                Assert.False(port.IsOpen);
                Assert.Equal("打开串口", button.Text);
            });
        }

        [Fact]
        public void UpdateAnswersRequestsThenEnds()
        {
            var board = new Board();
            fileToOpen = WriteFirmware();
            Control.CheckForIllegalCrossThreadCalls = true; // as under a debugger: controls touched off their thread throw
            Run(form =>
            {
                var status = Field<Label>(form, "labelUpdate");
                var start = Field<Button>(form, "buttonStartUpdate");
                Field<Button>(form, "buttonOpenFile").PerformClick();
                Field<ComboBox>(form, "comboBoxPort").Text = board.Name;
                Field<Button>(form, "buttonPortOpen").PerformClick();
                // A request arriving before the update starts gets no reply.
                Assert.Equal("", board.Ask(form, "0"));

                start.PerformClick();
                Assert.Equal("更新中", status.Text);
                // Request 1 is answered with the file line at index 1 plus CRLF, and progress
                // moves to 1.
                Assert.Equal(File.ReadAllLines(fileToOpen)[1] + "\r\n", board.Ask(form, "1"));
                Assert.Equal(1, Field<ProgressBar>(form, "progressBarUpdate").Value);
                // An out-of-range request gets no reply.
                Assert.Equal("", board.Ask(form, "-1"));
                Assert.Equal(File.ReadAllLines(fileToOpen)[2] + "\r\n", board.Ask(form, "2\r\n", "2\r\n"));
                Assert.Empty(messages);

                // Pieces 1 then 0 end the update: the board receives END, one success box appears,
                // the start button is disabled and the port is closed.
                Assert.Equal("END\r\n", board.Ask(form, "1", "0"));
                Assert.Equal("更新完成", status.Text);
                Assert.False(start.Enabled);
                Assert.Equal(new[] { "升级成功！" }, messages);
                Assert.False(Field<SerialPort>(form, "serialPort1").IsOpen);
                Assert.Equal("打开串口", Field<Button>(form, "buttonPortOpen").Text);
            });
        }
    }
}
