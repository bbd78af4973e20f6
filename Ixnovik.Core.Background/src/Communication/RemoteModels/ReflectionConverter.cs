/*
 * Maps entities that implement IDualPrimaryKey to and from sync messages using reflection over the
 * model's public properties. Deserialize builds or reloads the entity, takes GlobalId from "pk",
 * and then copies each key under "fields" onto the matching property. A related entity is stored
 * as its Global*Id, and dates are converted to local time. Serialize walks the properties in the
 * opposite direction, puts GlobalId at top level as "pk" and LocalId as internal_id, and adds the
 * message_type and model that the owning IRemoteModel supplies. The static helpers classify
 * properties by name and type for other code mapping the same models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Shared.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    internal class ReflectionConverter
    {
        readonly Type model;
        readonly IRemoteModel RemoteModel;
        /// <summary>
        /// These names are cached once so DeserializeField can check that a property exists without
        /// calling reflection for each key.
        /// </summary>
        private string[] modelPropertiesNames;
        private static readonly Type iDualPrimaryKey = typeof(IDualPrimaryKey);

        PropertyInfo GlobalIdProperty;
        string _currentDeviceId;

        /// <summary>
        /// This value is read lazily and cached. It is re-read only while the cached value is null
        /// or empty.
        /// </summary>
        string CurrentDeviceId
        {
            get
            {
                if (string.IsNullOrEmpty(_currentDeviceId))
                {
                    _currentDeviceId = IxnovikInfo.DeviceId;
                }
                return _currentDeviceId;
            }
        }


        public ReflectionConverter(Type model, IRemoteModel remoteModel)
        {
            this.model = model;
            this.RemoteModel = remoteModel;

            // Construction fails for any model without IDualPrimaryKey, because SetupEntity casts
            // to it and GlobalId/LocalId are assumed to exist.
            if (model.GetInterfaces().Contains(iDualPrimaryKey) == false)
            {
                throw new ArgumentException("The `model` argument must have the IDualPrimaryKey interface.");
            }

            GlobalIdProperty = model.GetProperty("GlobalId");
            modelPropertiesNames = model.GetProperties().Select(p => p.Name).ToArray();
        }

        protected object CreateObject()
        {
            return Activator.CreateInstance(model);
        }

        public object Deserialize(JObject json)
        {
            object result = SetupEntity(json);
            SetGlobalId(json, result);
            DeserializeFields(json, result);

            return result;
        }

        /// <summary>
        /// When the message carries a positive internal_id and was sent by this same device, it
        /// describes a row already stored locally. That row is loaded with its children so the
        /// incoming fields update it; otherwise a new blank instance is used.
        /// </summary>
        private object SetupEntity(JObject json)
        {
            object result = CreateObject();
            var localId = 0;

            JToken localToken;
            if (json.Value<JObject>("fields").TryGetValue("internal_id", out localToken))
                localId = (int)localToken;

            var sender = json.Value<string>("sender");

            if (localId > 0 && sender == CurrentDeviceId)
            {
                var sqlRow = (IDualPrimaryKey)result;
                sqlRow.LocalId = localId;

                result = Db.DiscoverAndGetWithChildren(sqlRow);
            }
            return result;
        }

        private void DeserializeFields(JObject json, object entity)
        {
            var fields = (JObject)json["fields"];

            // Each field is handled separately, so one unknown key or bad value is logged and
            // skipped without dropping the rest of the entity.
            foreach (var key in GetDeserializingFieldKeys(fields))
            {
                try
                {
                    if (IsDeserializable(key))
                    {
                        DeserializeField(entity, fields, key);
                    }
                }
                catch (Exception ex)
                {

                    Mvx.Error("ReflectionConverter.DeserializeFields - Error deserializing `{0}`: {1}", key, ex.Message);
                }
            }
        }

        private bool IsDeserializable(string key)
        {
            // These generic-relation keys have no matching property, and subclasses read them
            // after the base deserialization.
            return key != "object_id" && key != "content_type";
        }

        private void SetGlobalId(JObject json, object entity)
        {
            var pk = json.GetString("pk");
            // A missing or empty pk leaves GlobalId untouched, while a non-numeric pk throws from
            // int.Parse.
            if (!string.IsNullOrEmpty(pk))
                this.GlobalIdProperty.SetValue(entity, int.Parse(pk), null);
        }

        private IEnumerable<string> GetDeserializingFieldKeys(JObject json)
        {
            return json.Properties().Select(p => p.Name);
        }

        private void DeserializeField(object result, JObject fields, string key)
        {
            // The converted internal_id is redirected to LocalId, the local key of the dual
            // primary key.
            var modelPropertyName = key.ToCamelCase();
            if (modelPropertyName == "InternalId")
                modelPropertyName = "LocalId";

            // This throw is caught in DeserializeFields and only logged.
            if (!modelPropertiesNames.Any(p => p == modelPropertyName))
                throw new Exception(string.Format("Property `{0}` not found in model `{1}`.", modelPropertyName, model.Name));

            var prop = this.model.GetProperty(modelPropertyName);

            // When the property holds a related entity, only its id is kept, in the sibling
            // GlobalNameId property.
            if (iDualPrimaryKey.IsAssignableFrom(prop.PropertyType))
            {
                DeserializeRelation(fields[key], modelPropertyName, result);
                return;
            }

            try
            {
                var value = DeserializeValue(fields[key], prop.PropertyType);

                // DateTime values are converted to the local time zone before assignment.
                if (prop.PropertyType == typeof(DateTime))
                {
                    var dateTime = TimeZoneInfo.ConvertTime((DateTime)value, TimeZoneInfo.Local);
                    prop.SetValue(result, dateTime, null);
                }
                else
                {
                    prop.SetValue(result, value, null);
                }
            }
            catch (JsonSerializationException ex)
            {
                // Rethrown with key, JSON type, property and model so the message that
                // DeserializeFields logs identifies the field.
                throw new Exception(string.Format("Could not deserialize key `{0}` ({1}) to prop `{2}` ({3}) of class `{4}`.", key, fields[key].Type, modelPropertyName, prop.PropertyType, model), ex);
            }
        }

        private object DeserializeValue(JToken value, Type targetType)
        {
            return value.ToObject(targetType);
        }

        private void DeserializeRelation(JToken value, string modelPropertyName, object result)
        {
            // A property Company, for example, is stored in GlobalCompanyId, which must exist or
            // this method throws.
            var prop = this.model.GetProperty("Global" + modelPropertyName + "Id");

            if (prop == null)
                throw new Exception(string.Format("Property `{0}` not found in model `{1}`", "Global" + modelPropertyName + "Id", model.Name));

            //if null
            if (value.Type == JTokenType.Null)
            {
                prop.SetValue(result, prop.PropertyType.GetNullOrDefault(), null);
                return;
            }
            //if is an int, we deserialize
            if (value.Type == JTokenType.Integer)
            {
                var relationId = value.ToObject<int>();
                prop.SetValue(result, relationId, null);
                return;
            }
            //if is an string (url), we parse the id
            if (value.Type == JTokenType.String)
            {
                var st = value.ToObject<string>();
                var integerPart = 0;

                // A string with '/' after its first character is treated as a path, and its last
                // segment is parsed: "crm/company/42" gives 42, while "42" is parsed whole.
                if (st.IndexOf('/') > 0)
                {
                    integerPart = int.Parse(st.Substring(st.LastIndexOf('/') + 1));
                }
                else
                {
                    integerPart = int.Parse(st);
                }

                prop.SetValue(result, integerPart, null);
                return;
            }

            // Objects, arrays and other token types are rejected, and DeserializeFields logs the
            // error.
            throw new Exception("Nested objects and lists aren't supported.");
        }

        public JObject Serialize(object entity)
        {
            var fields = new JObject();
            var json = new JObject();
            var props = model.GetProperties();

            foreach (var p in props)
            {
                SerializeProperty(json, fields, entity, p);
            }

            // message_type and model are read from the owner on every call, so changes made after
            // construction apply.
            json["message_type"] = new JValue(this.RemoteModel.MessageType);
            json["model"] = new JValue(this.RemoteModel.RemoteModelName);
            json["fields"] = fields;

            return json;
        }

        private void SerializeProperty(JObject result, JObject fields, object entity, PropertyInfo p)
        {
            if (!this.IsSerializable(p))
            {
                return;
            }

            // Local*Id relation columns stay on the device; LocalId itself is kept and sent as
            // internal_id.
            if (p.Name.StartsWith("Local") && p.Name.EndsWith("Id") && p.Name != "LocalId")
            {
                return;
            }

            if (p.Name == "IsActive")
            {
                return;
            }

            var value = p.GetValue(entity, null);

            // A null value is omitted from the message.
            if (value == null)
            {
                return;
            }

            var nullValue = p.PropertyType.GetNullOrDefault();

            // GlobalId and LocalId are handled before the default-value check, so internal_id is
            // sent even when it is 0. That check then drops default values except false for bools.
            // GlobalId also has to come before the relation branch, because IsGlobalRelation
            // matches "GlobalId" as well.
            if (p.Name == "GlobalId")
            {
                result["pk"] = this.SerializePk(value);
            }
            else if (p.Name == "LocalId")
            {
                fields["internal_id"] = new JValue(value);
            }
            else if (value.Equals(nullValue) && p.PropertyType != typeof(bool))
            {
                return;
            }
            else if (IsGlobalRelation(p))
            {
                // GlobalCompanyId is sent under the snake-cased "Company", the inverse of the
                // mapping DeserializeRelation uses.
                var key = GlobalRelationToJsonPropertyName(p);
                fields[key] = new JValue(value);
            }
            else if (IsDateSerialization(p))
            {
                // Properties marked SerializeDateOnly are sent as a calendar date such as
                // 2020-03-05, with no time or offset.
                fields[p.Name.ToSnakeCase()] = this.SerializeDate((DateTime)value);
            }
            else if (p.PropertyType == typeof(DateTime))
            {
                // Other DateTime values use the round-trip "o" format.
                fields[p.Name.ToSnakeCase()] = new JValue(this.SerializeDateTime((DateTime)value));
            }
            else
            {
                fields[p.Name.ToSnakeCase()] = new JValue(value);
            }

        }

        private bool IsSerializable(PropertyInfo p)
        {
            //shouldn't be marked with IgnoreSerialization attr
            if (p.HasAttribute(typeof(IgnoreSerialization)))
            {
                return false;
            }

            var propType = p.PropertyType;

            //shouldn't be a class
            if (propType.GetTypeInfo().IsClass && propType != typeof(string))
            {
                return false;
            }
            return true;
        }

        private JValue SerializePk(object value)
        {
            // A GlobalId of 0 means the server has not assigned one yet, so pk is left null.
            if (int.Parse(value.ToString()) == 0)
            {
                return null;
            }
            else
            {
                return new JValue(value);
            }
        }

        private bool IsDateSerialization(PropertyInfo p)
        {
            return p.PropertyType == typeof(DateTime) && p.HasAttribute(typeof(SerializeDateOnly));
        }

        private Newtonsoft.Json.Linq.JToken SerializeDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }

        private string SerializeDateTime(DateTime date)
        {
            // An Unspecified time is treated as local, so the "o" output carries the local offset
            // instead of none.
            if (date.Kind == DateTimeKind.Unspecified)
            {
                return DateTime.SpecifyKind(date, DateTimeKind.Local).ToString("o");
            }
            else
            {
                return date.ToString("o");
            }
        }

        internal static bool IsDatabaseColumn(PropertyInfo p)
        {
            // A property counts as a column only if it is readable and writable, has no SQLite
            // Ignore attribute and is a value type or string.
            if (!p.CanWrite || !p.CanRead)
            {
                return false;
            }
            if (p.HasAttribute(typeof(SQLite.IgnoreAttribute)))
            {
                return false;
            }

            var propType = p.PropertyType;
            if (propType.GetTypeInfo().IsClass && propType != typeof(string))
            {
                return false;
            }

            return true;
        }

        internal static bool IsGlobalRelation(PropertyInfo p)
        {
            return p.Name.StartsWith("Global") && p.Name.EndsWith("Id");
        }
        internal static bool IsLocalRelation(PropertyInfo p)
        {
            return p.Name.StartsWith("Local") && p.Name.EndsWith("Id");
        }

        internal static bool IsDualPrimaryKeyColumn(PropertyInfo p)
        {
            return p.Name == "LocalId" || p.Name == "GlobalId";
        }

        internal static string GlobalRelationToJsonPropertyName(PropertyInfo p)
        {
            // "GlobalCompanyId" loses "Global" and then its last two characters, leaving
            // "Company", which is then snake-cased. Names that are not global relations are not
            // supported here.
            var key = p.Name.Substring("Global".Length);
            key = key.Substring(0, key.Length - 2);
            return key.ToSnakeCase();
        }

        internal static string GetJsonPropertyName(PropertyInfo prop)
        {
            if (IsGlobalRelation(prop))
            {
                return GlobalRelationToJsonPropertyName(prop);
            }
            return prop.Name.ToSnakeCase();
        }
    }
}
