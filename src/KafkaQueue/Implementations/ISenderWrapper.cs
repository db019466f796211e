using System.Collections.Generic;

namespace KafkaQueue.Implementations
{
    /// <summary>
    /// A record to send: the topic it goes to, its key, and the values sent as its JSON body.
    /// </summary>
    public interface ISenderWrapper
    {
        string GetTopicName();
        string GetDocumentKey();
        Dictionary<string, object> GetValues();
    }
}
