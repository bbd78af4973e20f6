/*
 * Scans model types for properties marked with the SQLiteNetExtensions ForeignKeyAttribute and
 * turns each one into a Dependency. Each Dependency pairs the Local...Id key with its Global...Id
 * twin and its navigation property. AddModel may be called any number of times before
 * GetDependencies, which returns a copy of what has been gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cirrious.CrossCore;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel.DataIntegrity
{
	internal class DependencySetBuilder
	{
		private List<Dependency> dependencies = new List<Dependency>();

		public DependencySetBuilder()
		{
		}
		
		internal void AddModel<T>()
		{
			AddModel(typeof(T));
		}

		internal void AddModel(Type modelType)
		{
			foreach (var prop in modelType.GetRuntimeProperties())
			{
				var fkAttribute = GetAttribute<ForeignKeyAttribute>(prop);
				if (fkAttribute != null)
				{
					AddDependency(modelType, fkAttribute.ForeignType, prop);
				}
			}
		}

		private void AddDependency(Type modelType, Type foreignType, PropertyInfo localFkProperty)
		{
			string localFKName = localFkProperty.Name;

			// Keys not named Local<Name>Id are skipped with only a warning, so they never appear
			// in the set.
			if (!localFKName.StartsWith("Local") || !localFKName.EndsWith("Id"))
			{
				Mvx.Warning("DependencySetBuilder - Foreign Key does not conform to Dual Foreign Key naming convention.");
				return;
			}

			// Strips the five-letter Local prefix and the two-letter Id suffix. For example,
			// LocalAccountId has 14 characters, so Substring(5, 7) gives Account, which leads to
			// GlobalAccountId and the navigation property Account.
			string foreignKeyName = localFKName.Substring(5, localFKName.Length - 7);
			string globalFKName = string.Format("Global{0}Id", foreignKeyName);

			PropertyInfo globalFkProperty = modelType.GetProperty(globalFKName);

			if (globalFkProperty == null)
			{
				Mvx.Warning("DependencySetBuilder - No global property for {0} in model {1}", localFKName, modelType.Name);
				// A missing global twin stops the build, while a missing navigation property below
				// only logs a warning.
				throw new MissingMemberException(string.Format("No global property for {0} in model {1}", localFKName, modelType.Name));
			}

			PropertyInfo foreignProperty = modelType.GetProperty(foreignKeyName);

			if (foreignProperty == null)
			{
				Mvx.Warning("DependencySetBuilder - No object property for {0} in model {1}", localFKName, modelType.Name);
			}
			
			dependencies.Add(new Dependency(modelType, foreignType, localFkProperty, globalFkProperty, foreignProperty));
		}

		public List<Dependency> GetDependencies()
		{
			return new List<Dependency>(dependencies);
		}

		private static T GetAttribute<T>(PropertyInfo property) where T : Attribute
		{
			var attributes = (T[])property.GetCustomAttributes(typeof(T), true);

			return attributes.Length > 0 ? attributes[0] : null;
		}
	}
}
