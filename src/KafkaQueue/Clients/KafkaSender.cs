using System.Text.Json;
using Confluent.Kafka;
using KafkaQueue.Config;
using KafkaQueue.Implementations;

namespace KafkaQueue.Clients
{
    /// <summary>
    /// Sends records to Kafka, bootstrapped on the configuration's server_url.
    /// </summary>
    public class KafkaSender
    {
        private IProducer<string, string> producer;
        public KafkaSender(BaseConfigValues configValues)
        {
            var config = new ProducerConfig { BootstrapServers = configValues.GetServerUrl() };
            this.producer = new ProducerBuilder<string, string>(config).Build();
        }
        /// <summary>
        /// Sends the wrapper's values as JSON under its document key, and waits for the delivery;
        /// a failed delivery throws ProduceException.
        /// </summary>
        public void Send(ISenderWrapper wrapper)
        {
            var message = new Message<string, string>
            {
                Key = wrapper.GetDocumentKey(),
                Value = JsonSerializer.Serialize(wrapper.GetValues())
            };
            this.producer.ProduceAsync(wrapper.GetTopicName(), message).GetAwaiter().GetResult();
        }
    }
}
