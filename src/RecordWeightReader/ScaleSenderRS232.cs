/*
 * Reads weight frames from a scale over a serial port and publishes each parsed weight to a Kafka
 * topic. Main loads the configuration named by the first argument and builds the sender and the
 * port from it. It caches the match pattern and cut positions in static fields, opens the port,
 * then blocks on a thread that only prints a heartbeat. Frames arrive through the DataReceived
 * event, whose handler extracts the framed text, cuts out the numeric weight and a display string,
 * and sends both.
 */
using System;
using System.Threading;
using System.Globalization;
using System.IO.Ports;
using System.Text.RegularExpressions;
using RecordWeight.Config;
using KafkaQueue.Config;
using RecordWeight.Wrappers;
using KafkaQueue.Clients;

namespace RecordWeightReader
{
    public class ScaleSenderRS232
    {
        /// <summary>
        /// Read keeps looping while this stays true. It is set just before that thread starts.
        /// </summary>
        private static bool _continue;
        private static SerialPort _serialPort;
        private static ScaleValues _scaleValues;
        /// <summary>
        /// Null when the start and end markers are not both configured; GetInputProcessed then
        /// falls back to the start marker alone.
        /// </summary>
        private static String _regexPattern=null;
        private static int _startCutPosition;
        private static int _endCutPosition;
        private static int _screenEndCutPosition;
        private static int _screenStartCutPosition;
        private static KafkaSender _sender;

        public static void Main(String[] args)
        {
            #region arguments
            if (args == null ) throw new Exception("Arguments Not Found");
            // The first argument is the configuration file path given to ConfigLoader, and any
            // extra arguments are ignored.
            if (args == null || args.Length == 0) throw new Exception("Arguments Must Be: [property file name]");
            #endregion
            var propertyLoader = new ConfigLoader<ScaleValues>(args[0]);
            ScaleSenderRS232._scaleValues = propertyLoader.GetConfigValues();

            _sender = new KafkaSender(ScaleSenderRS232._scaleValues);
            // This thread runs Read, which only keeps the process alive. Actual reading happens in
            // DataReceivedHandler, which SerialPort raises on its own thread.
            Thread readThread = new Thread(Read);
            _serialPort = new SerialPort();
            _serialPort.PortName = ScaleSenderRS232._scaleValues.GetScale().port_name;
            _serialPort.BaudRate = ScaleSenderRS232._scaleValues.GetScale().speed;
            // These three calls parse configured names and throw before the port is opened if a
            // name matches no enum member.
            _serialPort.Parity = ScaleSenderRS232._scaleValues.GetParity();
            _serialPort.DataBits = ScaleSenderRS232._scaleValues.GetDataBits();
            _serialPort.StopBits = ScaleSenderRS232._scaleValues.GetStopBits();
            _serialPort.Handshake = ScaleSenderRS232._scaleValues.GetFlowControl();
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
            
           ScaleSenderRS232._regexPattern = ScaleSenderRS232._scaleValues.GetReaderExpression();
            ScaleSenderRS232._startCutPosition = ScaleSenderRS232._scaleValues.GetScale().start_cut_position;
            ScaleSenderRS232._endCutPosition = ScaleSenderRS232._scaleValues.GetScale().end_cut_position;
     
            ScaleSenderRS232._screenStartCutPosition = ScaleSenderRS232._scaleValues.GetScale().start_cut_screen_position;
            ScaleSenderRS232._screenEndCutPosition = ScaleSenderRS232._scaleValues.GetScale().end_cut_screen_position;
         
            // The timeouts apply to blocking reads and writes. ReadExisting in the handler returns
            // whatever is buffered without waiting.
            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 500;
            _serialPort.Open();
            _continue = true;

            readThread.Start();
            // Join blocks Main until Read returns, which keeps the port open and its events
            // firing; Close runs only after that.
            readThread.Join();

            _serialPort.Close();
        }
        private static String GetInputProcessed(String input)
        {
            // On the regex path the result is group 1 of the first match. For example, "W(.+?)kg"
            // on "W  12.50kg" gives "  12.50". The regex is built again on every call.
            if (ScaleSenderRS232._regexPattern != null)
            {
                var reg = new Regex(ScaleSenderRS232._regexPattern);
                var matches = reg.Matches(input);
                if (matches.Count > 0) 
                {
                    
                    Console.WriteLine("input matched "+input);
                    return matches[0].Groups[1].Value;
                }
            }
            else if(!String.IsNullOrEmpty(ScaleSenderRS232._scaleValues.GetStartWord()))
            {
                String startWord = ScaleSenderRS232._scaleValues.GetStartWord();
                var wIndex = input.IndexOf(startWord, StringComparison.Ordinal);
                if(wIndex>=0)
                    return input.Substring(wIndex).Replace(startWord,"");
            }
            // Null means no frame was recognised, and processInput then dumps the raw input.
            return null;
        }
        private static void processInput(String input)
        {
            var inputProcessed =GetInputProcessed(input);
            if (inputProcessed != null) 
            {
                // A blank extraction counts as a non-match, so the raw characters are printed
                // together with their codes.
                if (inputProcessed.Trim().Length == 0)
                {
                    Console.WriteLine("Stream readed not match: Length({0})=[{1}]", input.Length, input);
                    Console.WriteLine("---------------------------------------------------------");
                    for (var x = 0; x < input.Length; x++)
                    {
                        Console.Write("{0}{1}:{2}",(x>0&&x<input.Length)?"|":"", input[x], (int)(input[x]));
                    }
                    Console.WriteLine("\n---------------------------------------------------------");
                    return;
                }
                //Last character dropped
                inputProcessed = inputProcessed.Substring(0,inputProcessed.Length - 1);

                String cutInput = null;
                String screenInput = null;
                // A cut is taken only when the text is longer than the start index and at least as
                // long as the end index. For example, with start 2 and end 8, "+ 012.50kg" (10
                // chars) gives Substring(2,6) = "012.50".
                if (inputProcessed.Length > ScaleSenderRS232._startCutPosition && inputProcessed.Length >= ScaleSenderRS232._endCutPosition) 
                {
                    cutInput = inputProcessed.Substring(ScaleSenderRS232._startCutPosition, ScaleSenderRS232._endCutPosition - ScaleSenderRS232._startCutPosition).Trim();
                }
                // The display text follows the same rule. If it fails, screenInput stays null and
                // is sent as a null display_weight.
                if (inputProcessed.Length > ScaleSenderRS232._screenStartCutPosition && inputProcessed.Length >= ScaleSenderRS232._screenEndCutPosition)
                {
                    screenInput = inputProcessed.Substring(ScaleSenderRS232._screenStartCutPosition, ScaleSenderRS232._screenEndCutPosition - ScaleSenderRS232._screenStartCutPosition).Trim();
                }
                // Only a non-blank weight cut leads to a send; otherwise the whole processed frame
                // is just logged.
                if (cutInput != null && cutInput.Length != 0) 
                {
                    try
                    {
                        // The scale sends a dot as decimal separator, whatever the machine's culture;
                        // a failure is caught below and nothing is sent.
                        var weight = Double.Parse(cutInput, CultureInfo.InvariantCulture);
                        Console.WriteLine("Weight=**" + screenInput + "** (" + weight + ")");
                        // Each reading gets a new wrapper with key record_weight, on the topic
                        // from GetServerQueueName. A failure inside Send is caught by the same
                        // handler as a parse failure.
                        _sender.Send(RecordWeightWrapper.newInstance()
                            .WithDocumentKey("record_weight")
                            .WithTopicName(ScaleSenderRS232._scaleValues.GetServerQueueName())
                            .WithWeight(weight)
                           .WithDisplayWeight(screenInput));
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine("{0} Exception caught", exception);
                    }
                }
                else 
                {
                    Console.WriteLine("Complete Weight Readed:({0}) {1}", inputProcessed.Length, inputProcessed);
                }
                return;
            }

            // Reached only when nothing was extracted. Each character is printed as char:code,
            // with pairs separated by '|', so control bytes become visible.
            if (input == null) return;

            Console.WriteLine("Stream readed not match: Length({0})=[{1}]", input.Length, input);
            Console.WriteLine("---------------------------------------------------------");
            for (var x = 0; x < input.Length; x++)
            {
                Console.Write("{0}{1}:{2}", (x > 0 && x < input.Length) ? "|" : "", input[x], (int)(input[x]));
            }
            Console.WriteLine("\n---------------------------------------------------------");

        }

        private static void DataReceivedHandler(object sender,SerialDataReceivedEventArgs e)
        {
            // The 300 ms pause lets more of a frame arrive before ReadExisting takes what is
            // buffered. A frame still arriving after the pause is handled in pieces.
            Thread.Sleep(300);
            processInput(_serialPort.ReadExisting());
        }
        public static void Read()
        {
            while (_continue)
            {
                Console.WriteLine("Waiting...");
                // Prints a heartbeat every 10 seconds and never touches the port.
                Thread.Sleep(10000);
            }
        }
    }
}
