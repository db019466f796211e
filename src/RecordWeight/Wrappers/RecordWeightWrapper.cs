/*
 * Builds the message for one weighing as a string-keyed dictionary, filled through chained With
 * methods that cover the weight fields and the shared topic and document fields. Typed getters
 * read the entries back. The private constructor means instances come only from newInstance.
 */
using System.Collections.Generic;
using KafkaQueue.Implementations;

namespace RecordWeight.Wrappers {
    public class RecordWeightWrapper : ISenderWrapper {
        /// <summary>
        /// Keys are the fixed snake_case names used by the With methods, and values may be null.
        /// </summary>
        private Dictionary<string, object> attributes;
        public static RecordWeightWrapper newInstance() {
            return new RecordWeightWrapper();
        }
        private RecordWeightWrapper()
        {
            this.attributes = new Dictionary<string, object>();
        }
        public RecordWeightWrapper WithDisplayWeight(string displayWeight)
        {
            this.AddValue("display_weight",displayWeight);
            return this;
        }
        public RecordWeightWrapper WithWeight(double weight)
        {
            this.AddValue("weight", weight);
            return this;
        }
        public void AddValue(string key, object value) {
            // Dictionary.Add throws ArgumentException on a duplicate key, so calling the same With
            // method twice on one instance throws instead of overwriting.
            this.attributes.Add(key, value);
        }
        public object GetValue(string key) {
            // A missing key gives null instead of throwing, so the typed getters return null for
            // fields that were never set.
            if (!this.attributes.ContainsKey(key)) {
                return null;
            }
            return this.attributes[key];
        }
        #region BaseWrapper
        public RecordWeightWrapper WithTopicName(string topicName) {
            this.AddValue("topic_name", topicName);
            return this;
        }
        public string GetTopicName() {
            return (string)GetValue("topic_name");
        }
        public RecordWeightWrapper WithDocumentType(string documentType) {
            this.AddValue("document_type", documentType);
            return this;
        }
        public string GetDocumentType() {
            return (string)GetValue("document_type");
        }
        public RecordWeightWrapper WithDocumentKey(string documentKey) {
            this.AddValue("document_key", documentKey);
            return this;
        }
        public string GetDocumentKey() {
            return (string)GetValue("document_key");
        }
        public RecordWeightWrapper WithDocumentName(string documentName) {
            this.AddValue("document_name", documentName);
            return this;
        }
        public string GetDocumentName() {
            return (string)GetValue("document_name");
        }
        public RecordWeightWrapper WithDocumentUuid(string documentUuid) {
            this.AddValue("document_uuid", documentUuid);
            return this;
        }
        public string GetDocumentUuid() {
            return (string)GetValue("document_uuid");
        }
        /// <summary>
        /// Returns the internal dictionary itself, not a copy, so changes made through the result
        /// also show in this wrapper.
        /// </summary>
        public Dictionary<string, object> GetValues() {
            return this.attributes;
        }
        #endregion
    }
}
