using System.IO;
using System.Text.Json;

namespace KafkaQueue.Config
{
    /// <summary>
    /// Reads a JSON configuration file into a T; property names match the file's keys as written,
    /// case-sensitive.
    /// </summary>
    public class ConfigLoader<T>
    {
        private T configValues;
        public ConfigLoader(string fileName)
        {
            this.configValues = JsonSerializer.Deserialize<T>(File.ReadAllText(fileName));
        }
        public T GetConfigValues()
        {
            return this.configValues;
        }
    }
}
