// Working replacement for the editor's messenger, serialization and project services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Services.Serialize;

namespace WaveEditor.Core.Services
{
    /// <summary>
    /// Delivers messages to the recipients registered for their type, on the sender's thread and
    /// in registration order.
    /// </summary>
    public class MessengerService
    {
        private readonly List<Registration> registrations = new List<Registration>();

        /// <summary>
        /// Registers an action for messages of type T; with receiveDerivedMessagesToo it also gets
        /// messages of any type that T is assignable from.
        /// </summary>
        public void Register<T>(object recipient, Action<T> action, bool receiveDerivedMessagesToo = false)
        {
            var registration = new Registration
            {
                Type = typeof(T),
                Recipient = recipient,
                Action = message => action((T)message),
                ReceiveDerived = receiveDerivedMessagesToo,
            };

            lock (this.registrations)
            {
                this.registrations.Add(registration);
            }
        }

        /// <summary>
        /// Removes the recipient's registrations for T.
        /// </summary>
        public void Unregister<T>(object recipient)
        {
            lock (this.registrations)
            {
                this.registrations.RemoveAll(r => r.Type == typeof(T) && ReferenceEquals(r.Recipient, recipient));
            }
        }

        public void Send<T>(T message)
        {
            if (message == null)
            {
                return;
            }

            Type messageType = message.GetType();
            Registration[] snapshot;
            lock (this.registrations)
            {
                snapshot = this.registrations
                    .Where(r => r.Type == messageType || (r.ReceiveDerived && r.Type.IsAssignableFrom(messageType)))
                    .ToArray();
            }

            foreach (var registration in snapshot)
            {
                registration.Action(message);
            }
        }

        private class Registration
        {
            public Type Type;
            public object Recipient;
            public Action<object> Action;
            public bool ReceiveDerived;
        }
    }

    public class SerializationService
    {
        /// <summary>
        /// Reads a T from the stream, leaving the stream open. Errors propagate.
        /// </summary>
        public T Deserialize<T>(Stream stream, SerializationType type)
        {
            if (type == SerializationType.Xml)
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }

            var serializer = JsonSerializer.Create(new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            using (var jsonReader = new JsonTextReader(reader))
            {
                return serializer.Deserialize<T>(jsonReader);
            }
        }
    }

    /// <summary>
    /// Holds the one asset description that is open.
    /// </summary>
    public class ProjectService
    {
        public event EventHandler OnProjectLoaded;

        public AssetModel Asset { get; private set; }

        /// <summary>
        /// Full path of the asset description file.
        /// </summary>
        public string AssetPath { get; private set; }

        /// <summary>
        /// Reads the JSON asset description. Throws FileNotFoundException, a JsonException, or
        /// InvalidDataException when the file holds no asset.
        /// </summary>
        public void Load(string path)
        {
            string fullPath = Path.GetFullPath(path);
            AssetModel asset;
            using (var stream = File.OpenRead(fullPath))
            {
                asset = WaveEditorServices.SerializationService.Deserialize<AssetModel>(stream, SerializationType.Json);
            }

            if (asset == null)
            {
                throw new InvalidDataException(string.Format("'{0}' does not describe an asset.", fullPath));
            }

            this.Asset = asset;
            this.AssetPath = fullPath;
            this.OnProjectLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
