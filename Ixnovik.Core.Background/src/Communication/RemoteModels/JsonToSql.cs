/*
 * Turns server records into rows for a SQL bulk insert without building model objects.
 * JsonToSqlDeserializer builds one ordered list of column handlers per remote model: the model's
 * custom deserializers first, then one handler for each remaining database column property.
 * MakeInsertStatement and GetInsertArguments both walk that same list after a leading GlobalId, so
 * each placeholder lines up with its argument. The three handler classes differ only in how
 * GetValue picks a value from a record's fields object.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
	public class JsonToSqlDeserializer
	{
		public string TableName { get; private set;}

		private Type ModelType;
		private List<IJsonToSqlProperty> propertyDeserializationMap;

		internal JsonToSqlDeserializer(IRemoteModel remoteModel)
		{
			ModelType = remoteModel.LocalModel;
			TableName = ModelType.Name;
			PreparePropertyDeserializationMap (remoteModel);
		}

		private void PreparePropertyDeserializationMap(IRemoteModel remoteModel)
		{
			propertyDeserializationMap = new List<IJsonToSqlProperty> ();

			// Custom handlers go in first, so the name check below lets them replace the generic
			// handler for a property with the same name.
			foreach (var customDeserializer in remoteModel.CustomJsonToSqlDeserializers())
				propertyDeserializationMap.Add (customDeserializer);
			
			foreach (var prop in ModelType.GetRuntimeProperties())
			{
				// Skip non column properties
				if (!ReflectionConverter.IsDatabaseColumn(prop) || ReflectionConverter.IsDualPrimaryKeyColumn(prop))
					continue;

				// Skip properties which were set earlier 
				if (propertyDeserializationMap.Any(x => x.ColumnName == prop.Name))
					continue;
				
				// Local relation columns are always inserted empty (0, or null when nullable),
				// because the server has no local ids.
				if (ReflectionConverter.IsLocalRelation(prop)) {
					// Set the default
					propertyDeserializationMap.Add (new JsonToSqlStaticValue (prop));
				} else {
					// Prepare to deserialize
					propertyDeserializationMap.Add (new JsonToSqlPropertyDeserializer (prop));
				}
			}
		} 


		/// <summary>
		/// With a map of Name and Email on a Contact model, this gives "INSERT OR IGNORE INTO
		/// Contact (GlobalId, Name, Email) VALUES (?, ?, ?)". OR IGNORE makes SQLite skip a row
		/// that conflicts with an existing one.
		/// </summary>
		public string MakeInsertStatement()
		{
			int argCount = InsertArgumentCount ();
			var columnNames = new string[argCount];
			var qs = new string[argCount];

			// adding the global id, which has no entry in the deserialization map
			columnNames [0] = "GlobalId";
			qs [0] = "?";

			int idx = 0;
			foreach (var prop in propertyDeserializationMap)
			{
				idx++;
				columnNames[idx] = prop.ColumnName;
				qs [idx] = "?";
			}

			return string.Format("INSERT OR IGNORE INTO {0} ({1}) VALUES ({2})", TableName, string.Join (", ", columnNames), string.Join (", ", qs));
		}

		public object[] GetInsertArguments(JObject item)
		{
			// Load the object into an array containing the parameters
			var args = new object[InsertArgumentCount()];

			// Slot 0 holds the record's pk as GlobalId, matching the first column of
			// MakeInsertStatement; the map handlers fill slots 1 onward in list order.
			args [0] = item ["pk"].Value<int> ();

			var fields = (JObject)item ["fields"];
			int idx = 0;
			foreach (var prop in propertyDeserializationMap)
			{
				idx++;
				args [idx] = prop.GetValue (fields);
			}

			return args;
		}

		private int InsertArgumentCount()
		{
			return propertyDeserializationMap.Count + 1;
		}
	}


	internal class JsonToSqlPropertyDeserializer : IJsonToSqlProperty
	{
		public string JsonName { get; private set;}
		public string ColumnName { get; private set;}
		public object DefaultValue { get; private set;}
		public Type PropertyType { get; private set;}

		public JsonToSqlPropertyDeserializer(PropertyInfo prop)
		{
			ColumnName = prop.Name;
			JsonName = ReflectionConverter.GetJsonPropertyName (prop);
			DefaultValue = GetDefaultValue (prop);
			PropertyType = prop.PropertyType;
		}

		/// <summary>
		/// A missing key and an explicit JSON null both yield the type's default.
		/// </summary>
		public object GetValue(JObject fields)
		{
			var jToken = fields [JsonName];
			if (jToken != null && jToken.Type != JTokenType.Null)
				return DeserializeValue (jToken);

			return DefaultValue;
		}

		/// <summary>
		/// Any conversion error is caught and the default is returned in its place. DateTime
		/// results pass through TimeZoneInfo.ConvertTime to local time, so a Utc value is shifted
		/// and a Local value is unchanged.
		/// </summary>
		private object DeserializeValue(JToken value)
		{
			try
			{
				var tmp = value.ToObject (PropertyType);

				// Convert the time to local
				if (PropertyType == typeof(DateTime))
				{
					return TimeZoneInfo.ConvertTime((DateTime)tmp, TimeZoneInfo.Local);
				}

				return tmp;
			}
			catch (Exception)
			{
				return DefaultValue;
			}
		}

		private object GetDefaultValue(PropertyInfo prop)
		{
			return prop.PropertyType.GetNullOrDefault ();
		}

		public string GetValueType ()
		{
			return PropertyType.Name;
		}
	}


	// This class is responsible for adding a custom value to the expected value at some point
	internal class JsonToSqlStaticValue : IJsonToSqlProperty
	{
		public string ColumnName { get; private set;}

		private object DefaultValue { get; set;}


		/// <summary>
		/// Ignores the record, so every row gets the value fixed at construction.
		/// </summary>
		public object GetValue(JObject fields)
		{
			return DefaultValue;
		}

		internal JsonToSqlStaticValue(PropertyInfo prop)
		{
			ColumnName = prop.Name;
			DefaultValue = prop.PropertyType.GetNullOrDefault ();
		}

		internal JsonToSqlStaticValue(PropertyInfo prop, object defaultValue)
		{
			ColumnName = prop.Name;
			DefaultValue = defaultValue;
		}

		/// <summary>
		/// Reports "null" when the fixed value is null, and otherwise that value's runtime type
		/// name.
		/// </summary>
		public string GetValueType ()
		{
			return DefaultValue == null ? "null" : DefaultValue.GetType ().Name;
		}
	}

	/// <summary>
	/// Wraps a function that computes one column from a record's fields object; remote models
	/// return these from CustomJsonToSqlDeserializers.
	/// </summary>
	public class JsonToSqlCustomDeserializer : IJsonToSqlProperty
	{
		public string ColumnName { get; private set;}

		private Func<JObject, object> Deserializer;

		public object GetValue(JObject fields)
		{
			return Deserializer.Invoke (fields);
		}

		internal JsonToSqlCustomDeserializer(PropertyInfo prop, Func<JObject, object> deserializer)
		{
			ColumnName = prop.Name;
			Deserializer = deserializer;
		}

		/// <summary>
		/// propName must equal the model property name exactly; otherwise the property also gets
		/// its generic handler.
		/// </summary>
		internal JsonToSqlCustomDeserializer(string propName, Func<JObject, object> deserializer)
		{
			ColumnName = propName;
			Deserializer = deserializer;
		}

		public string GetValueType ()
		{
			return "?";
		}
	}
}
