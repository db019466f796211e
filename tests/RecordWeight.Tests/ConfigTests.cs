/*
 * Checks that a JSON settings file loads into ScaleValues through ConfigLoader, and that the
 * getters turn the scale's text settings into serial-port enums and marker strings. Each case
 * writes JSON to a temporary file with Load, asserts on the loaded object, then edits that object
 * to test the getters again.
 */
using System;
using System.IO;
using System.IO.Ports;
using KafkaQueue.Config;
using RecordWeight.Config;
using RecordWeightReader;
using Xunit;

namespace RecordWeight.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// The temporary file is deleted in finally, so it is removed even when deserializing
        /// throws.
        /// </summary>
        private static ScaleValues Load(string json)
        {
            var fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, json);
            try
            {
                return new ConfigLoader<ScaleValues>(fileName).GetConfigValues();
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void MainWithoutArgumentsThrows()
        {
            var exception = Assert.Throws<Exception>(() => ScaleSenderRS232.Main(new string[0]));
            Assert.Equal("Arguments Must Be: [property file name]", exception.Message);
        }

        [Fact]
        public void SettingsFileGivesServerAndScaleSettings()
        {
            // Lower-case text such as "two", "even" and "requesttosend" is expected to map to the
            // StopBits, Parity and Handshake members.
            var values = Load(@"{""server_url"": ""localhost:9092"", ""server_queue_name"": ""weights"",
                ""scale"": {""port_name"": ""/tmp/ttyScale"", ""speed"": 9600, ""data_bits"": 7,
                ""stop_bits"": ""two"", ""parity"": ""even"", ""flow_control"": ""requesttosend""}}");
            Assert.Equal("localhost:9092", values.GetServerUrl());
            Assert.Equal("weights", values.GetServerQueueName());
            Assert.Equal("/tmp/ttyScale", values.GetScale().port_name);
            Assert.Equal(9600, values.GetScale().speed);
            Assert.Equal(7, values.GetDataBits());
            Assert.Equal(StopBits.Two, values.GetStopBits());
            Assert.Equal(Parity.Even, values.GetParity());
            Assert.Equal(Handshake.RequestToSend, values.GetFlowControl());

            // An unknown parity loads without error; the ArgumentException comes only when
            // GetParity converts it.
            values.GetScale().parity = "sometimes";
            Assert.Throws<ArgumentException>(() => values.GetParity());
        }

        [Fact]
        public void MarkerRules()
        {
            var values = Load(@"{""scale"": {""start_character"": 2, ""start_word"": ""ST,"", ""end_word"": ""kg""}}");
            Assert.Equal("\u0002", values.GetStartWord());
            Assert.Equal("\u0002(.+?)kg", values.GetReaderExpression());

            // A blank end word, or no start marker at all, gives no expression.
            values.GetScale().end_word = " ";
            Assert.Null(values.GetReaderExpression());
            values.GetScale().start_character = 0;
            values.GetScale().start_word = "";
            values.GetScale().end_word = "kg";
            Assert.Null(values.GetReaderExpression());
        }
    }
}
