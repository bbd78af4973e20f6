/*
 * Turns IDualPrimaryKey entities into JSON and back. Serialize first builds a shallow copy holding
 * only scalar properties, so the JSON carries an entity's own fields and ids but none of its
 * related objects or lists. Deserialize checks the target type before handing the text to
 * Json.NET.
 */
using System;

using Newtonsoft.Json;
using System.Reflection;

namespace Ixnovik.Core.DataModel.Serializers
{
	public class JsonEntitySerializer
	{
		public static string Serialize(IDualPrimaryKey entity)
		{
			return JsonConvert.SerializeObject (Clone (entity));
		}

		/// <summary>
		/// Needs a public parameterless constructor on the runtime type, since
		/// Activator.CreateInstance builds the copy.
		/// </summary>
		private static IDualPrimaryKey Clone(IDualPrimaryKey entity)
		{
			var type = entity.GetType ();
			var clonedEntity = (IDualPrimaryKey) Activator.CreateInstance (type);
			 
			// GetRuntimeProperties also yields inherited properties, so base-class fields such as
			// ids are copied.
			foreach(var prop in type.GetRuntimeProperties ()) {
				var propType = prop.PropertyType;
			
				// Strings, enums, DateTime and nullable ints pass because they are not classes.
				// Navigation properties and List relationships are classes and stay null in the
				// copy.
				if (propType == typeof(string) || ! propType.GetTypeInfo().IsClass) {
					
					// Getter-only properties, for example User.FullName, have no setter and are
					// skipped.
					if (prop.CanRead && prop.CanWrite && ! propType.IsArray) {
						prop.SetValue (clonedEntity, prop.GetValue (entity, null), null);
					}
				}
			}

			return clonedEntity;
		}

		public static IDualPrimaryKey Deserialize(string objectJson, Type entityType)
		{
			// Rejects a target type that does not implement IDualPrimaryKey, so the cast on the
			// result cannot fail on type grounds.
			if (! typeof(IDualPrimaryKey).GetTypeInfo().IsAssignableFrom(entityType.GetTypeInfo()))
			{
				throw new ArgumentException ("entityType must be assignable from IDualPrimaryKey");
			}

			return (IDualPrimaryKey) JsonConvert.DeserializeObject (objectJson, entityType);
		}
	}
}
