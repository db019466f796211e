/*
 * Runs the built reader program end to end against a socat pair of pseudo-terminals and a script
 * from stubs/ listening on a free local port. StartReader starts both, waits until they are ready,
 * writes a settings file with the markers under test and starts the program. Each test then writes
 * readings into the device end and polls the output of the program and of the script for expected
 * text. Dispose kills every started process and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RecordWeightReader;
using Xunit;

namespace RecordWeight.Tests
{
    /// <summary>
    /// Runs the built program against a socat serial line and the broker stand-in of stubs/.
    /// </summary>
    public class ReaderProcessTests : IDisposable
    {
        /// <summary>
        /// Expected broker output. Positions 9 to 15 of "ST,GS,+  12.345kg" span "12.345", and 9 to
        /// 17 span "12.345kg", matching the cut positions StartReader writes.
        /// </summary>
        private const string Record = "{\"document_key\":\"record_weight\",\"topic_name\":\"weights\",\"weight\":12.345,\"display_weight\":\"12.345kg\"}";
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly List<Process> processes = new List<Process>();

        [Fact]
        public void FramedReadingIsPublished()
        {
            // A culture with a decimal comma must still read the scale's decimal dot.
            var (program, broker) = StartReader("\"start_character\": 2, \"end_character\": 3", "de_DE.UTF-8");
            // The bad readings come first, so the good one proves reading goes on after a failure:
            // first no markers, then a weight that does not parse.
            Write("hello\r\n");
            WaitFor(program, "Stream readed not match");
            Write("\u0002ST,GS,+  1x.345kg\r\u0003");
            WaitFor(program, "Exception caught");
            Write("\u0002ST,GS,+  12.345kg\r\u0003");
            // Under de_DE the bracketed value is printed with a comma; the C.UTF-8 test expects a
            // dot.
            WaitFor(program, "Weight=**12.345kg** (12,345)");
            WaitFor(broker, "display_weight");
            Assert.Equal(Record, broker.ToString().Trim());
        }

        [Fact]
        public void StartMarkerAloneReadingIsPublished()
        {
            // A blank end marker (line feed) leaves the start marker alone.
            var (program, broker) = StartReader("\"start_character\": 2, \"end_character\": 10", "C.UTF-8");
            Write("ST,GS,+  12.345kg\r\n");
            WaitFor(program, "Stream readed not match");
            Write("\u0002ST,GS,+  12.345kg\r\n");
            WaitFor(program, "Weight=**12.345kg** (12.345)");
            WaitFor(broker, "display_weight");
            Assert.Equal(Record, broker.ToString().Trim());
        }

        private (StringBuilder, StringBuilder) StartReader(string markers, string locale)
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the script can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var stubs = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
            {
                stubs = Path.GetDirectoryName(stubs);
            }
            var broker = Start("bash", Path.Combine(stubs, "stubs", "kafka-broker.sh") + " " + port + " weights");
            // socat links two pseudo-terminals: the program opens the scale link, the test writes
            // to the device link, and bytes written to one come out of the other.
            Start("socat", "pty,raw,echo=0,link=" + this.folder + "/scale pty,raw,echo=0,link=" + this.folder + "/device");
            // Connect throws SocketException until the script listens, which WaitUntil treats as
            // not ready yet.
            WaitUntil(() =>
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                }
                return File.Exists(Path.Combine(this.folder, "device"));
            }, () => "the broker stand-in and the serial line");

            var settings = Path.Combine(this.folder, "scale.json");
            File.WriteAllText(settings, "{\"server_url\": \"localhost:" + port + "\", \"server_queue_name\": \"weights\","
                + " \"scale\": {\"port_name\": \"" + this.folder + "/scale\", \"speed\": 9600, \"data_bits\": 8,"
                + " \"stop_bits\": \"One\", \"parity\": \"None\", \"flow_control\": \"None\", " + markers + ","
                + " \"start_cut_position\": 9, \"end_cut_position\": 15,"
                + " \"start_cut_screen_position\": 9, \"end_cut_screen_position\": 17}}");
            var program = Start("dotnet", typeof(ScaleSenderRS232).Assembly.Location + " " + settings, locale);
            WaitFor(program, "Waiting...");
            return (program, broker);
        }

        private StringBuilder Start(string fileName, string arguments, string locale = null)
        {
            var output = new StringBuilder();
            var process = new Process { StartInfo = new ProcessStartInfo(fileName, arguments) { RedirectStandardOutput = true } };
            if (locale != null)
            {
                process.StartInfo.Environment["LC_ALL"] = locale;
            }
            // Lines arrive on another thread, so these appends and the reads in WaitFor lock the
            // same builder.
            process.OutputDataReceived += (sender, e) =>
            {
                lock (output)
                {
                    output.AppendLine(e.Data);
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            this.processes.Add(process);
            return output;
        }

        private void Write(string reading)
        {
            File.WriteAllText(Path.Combine(this.folder, "device"), reading);
        }

        private static void WaitFor(StringBuilder output, string text)
        {
            WaitUntil(() =>
            {
                lock (output)
                {
                    return output.ToString().Contains(text);
                }
            }, () => "\"" + text + "\" in:\n" + output);
        }

        /// <summary>
        /// Polls every 100 ms for up to 30 seconds; the message is built only on timeout, so it
        /// shows the output at that moment.
        /// </summary>
        private static void WaitUntil(Func<bool> condition, Func<string> what)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                }
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("Waited in vain for " + what());
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            foreach (var process in this.processes)
            {
                // Kill(true) ends the whole process tree before the folder with the links and
                // settings is deleted.
                process.Kill(true);
                process.WaitForExit();
            }
            Directory.Delete(this.folder, true);
        }
    }
}
