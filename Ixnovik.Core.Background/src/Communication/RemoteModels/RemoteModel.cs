/*
 * Represents one syncable model type T and delegates the JSON mapping to a ReflectionConverter it
 * owns. Each instance carries its remote name, message type and sync flags, and the converter
 * reads the name and message type back from the instance while serializing. Subclasses override
 * Deserialize, Serialize or CustomJsonToSqlDeserializers for models whose relations need special
 * handling.
 */
using System;
using System.Collections.Generic;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    public class RemoteModel<T> : IRemoteModel
    {
        public static readonly string ModelSaveMessageType = "MODEL_SAVE";

        ReflectionConverter converter;
        public Type localModel;

        internal RemoteModel()
        {
            this.localModel = typeof(T);
            // The converter receives this instance so it can read RemoteModelName and MessageType
            // at serialize time, and it throws if T lacks IDualPrimaryKey.
            converter = new ReflectionConverter(this.localModel, this);
            // Without an explicit name, the remote name is the lowercased type name.
            RemoteModelName = this.localModel.Name.ToLower();
            MessageType = ModelSaveMessageType;
            ExpectsPublishResponse = true;
        }

        internal RemoteModel(string remoteModelName)
        {
            this.localModel = typeof(T);
            converter = new ReflectionConverter(this.localModel, this);
            RemoteModelName = remoteModelName;
            MessageType = ModelSaveMessageType;
            ExpectsPublishResponse = true;
        }

        public string RemoteModelName { get; set; }

        public string MessageType { get; set; }

        public bool SkipInitialSync { get; set; }

        public bool ExpectsPublishResponse { get; set; }

        public Type LocalModel
        {
            get
            {
                return localModel;
            }
        }

        public virtual object Deserialize(JObject json)
        {
            return converter.Deserialize(json);
        }

        public virtual JObject Serialize(object obj)
        {
            // Rejects objects of any other type before the converter reflects over T's properties.
            if (!(obj is T))
                throw new System.ArgumentException();

            return converter.Serialize(obj);
        }

        public virtual IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers()
        {
            return new List<JsonToSqlCustomDeserializer>();
        }

        /// <summary>
        /// Returns object_id when content_type equals the given type and 0 otherwise, boxed as
        /// object for the column deserializers.
        /// </summary>
        protected static object GetGenericRelationId(JObject fields, string content_type)
        {
            if(fields.GetString("content_type") == content_type)
            {
                return fields.GetInt("object_id");
            }

            return 0;
        }
    }
}
