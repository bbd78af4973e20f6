/*
 * Holds one foreign-key link found by reflection: the model that holds the key, the model it
 * points to, and the property handles for the local key, the global key and the navigation object.
 * Each name property reads Name from the stored Type or PropertyInfo on every call.
 */
using System;
using System.Reflection;

namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class Dependency
	{
		public Dependency(Type modelType, Type foreignType, PropertyInfo localFkProperty, PropertyInfo globalFkProperty, PropertyInfo foreignObjectProperty)
		{
			ReferencingModelType = modelType;
			ReferencedModelType = foreignType;
			LocalForeignKeyProperty = localFkProperty;
			GlobalForeignKeyProperty = globalFkProperty;
			ForeignObjectProperty = foreignObjectProperty;
		}

		public Type ReferencingModelType { get; private set; }
		public string ReferencingModelName { get { return ReferencingModelType.Name; } }

		public Type ReferencedModelType { get; private set; }
		public string ReferencedModelName { get { return ReferencedModelType.Name; } }

		public PropertyInfo LocalForeignKeyProperty { get; private set; }
		public string LocalForeignKeyName { get { return LocalForeignKeyProperty.Name; } }

		public PropertyInfo GlobalForeignKeyProperty { get; private set; }
		public string GlobalForeignKeyName { get { return GlobalForeignKeyProperty.Name; } }

		/// <summary>
		/// Unlike the other properties this one can be reassigned, and it is null when the model
		/// has no navigation property of the expected name.
		/// </summary>
		public PropertyInfo ForeignObjectProperty { get; set; }
	}
}
