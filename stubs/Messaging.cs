// Stand-in for the maker's Braroro.Elvovia.TC.Libs.Messaging and its message broker (served by no registry):
// a folder per queue under one broker folder; a message is a JSON file of a MeasurementCollection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public interface IMessageBroker : IDisposable
    {
        event EventHandler<MessageEventArgs> MessageReceived;

        string Name { get; set; }

        void Subscribe(IEnumerable<string> queues);

        bool Send(IEnumerable<string> queues, object message);
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(object message) => this.Message = message;

        public object Message { get; }
    }

    public sealed class FolderMessageBroker : IMessageBroker
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
        private readonly string folder;
        private Timer poll;
        private int polling;

        public FolderMessageBroker(string folder) => this.folder = folder;

        public event EventHandler<MessageEventArgs> MessageReceived;

        public string Name { get; set; }

        public void Subscribe(IEnumerable<string> queues)
        {
            var folders = queues.Select(queue => Directory.CreateDirectory(Path.Combine(this.folder, queue)).FullName).ToArray();
            this.poll = new Timer(_ => this.Poll(folders), null, 0, 500);
        }

        public bool Send(IEnumerable<string> queues, object message)
        {
            try
            {
                foreach (var queue in queues)
                {
                    var file = Path.Combine(Directory.CreateDirectory(Path.Combine(this.folder, queue)).FullName, $"{DateTime.UtcNow:yyyyMMddHHmmssfffffff}-{Guid.NewGuid():N}");
                    File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(message, Json));
                    File.Move(file + ".tmp", file + ".json");
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"{this.Name} | Cannot send to {string.Join(",", queues)}", ex);
                return false;
            }
        }

        public void Dispose() => this.poll?.Dispose();

        private void Poll(string[] folders)
        {
            if (Interlocked.Exchange(ref this.polling, 1) == 1)
            {
                return;
            }

            try
            {
                foreach (var file in folders.SelectMany(f => Directory.GetFiles(f, "*.json")).OrderBy(File.GetLastWriteTimeUtc))
                {
                    try
                    {
                        this.MessageReceived?.Invoke(this, new MessageEventArgs(JsonSerializer.Deserialize<MeasurementCollection>(File.ReadAllText(file), Json)));
                    }
                    finally
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{this.Name} | Error reading queues", ex);
            }
            finally
            {
                this.polling = 0;
            }
        }
    }
}
