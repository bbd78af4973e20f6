using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Ixnovik.Core.Migrations
{
	/// <summary>
	/// The migrations of this namespace by the database version they bring to: MgNNN... is version NNN.
	/// </summary>
	public static class Migrations
	{
		public static Dictionary<int, Type> GetAll()
		{
			var migrations = new SortedDictionary<int, Type>();

			foreach (var type in typeof(IDbMigration).GetTypeInfo().Assembly.GetTypes())
			{
				var match = Regex.Match(type.Name, @"^Mg(\d+)");
				if (match.Success && type.Namespace == typeof(IDbMigration).Namespace && typeof(IDbMigration).IsAssignableFrom(type))
				{
					migrations.Add(int.Parse(match.Groups[1].Value), type);
				}
			}

			return migrations.ToDictionary(m => m.Key, m => m.Value);
		}
	}
}
