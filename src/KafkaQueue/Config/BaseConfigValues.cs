namespace KafkaQueue.Config
{
    /// <summary>
    /// Kafka settings read from the configuration file; property names must match the file's keys
    /// as written.
    /// </summary>
    public class BaseConfigValues
    {
        /// <summary>
        /// Bootstrap servers, host:port.
        /// </summary>
        public string server_url { get; set; }
        /// <summary>
        /// The topic that records are sent to.
        /// </summary>
        public string server_queue_name { get; set; }
        public string GetServerUrl()
        {
            return this.server_url;
        }
        public string GetServerQueueName()
        {
            return this.server_queue_name;
        }
    }
}
