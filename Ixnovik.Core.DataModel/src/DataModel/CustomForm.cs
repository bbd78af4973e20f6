/*
 * Stores a form's name and its JSON definition text. The helpers parse the definition and pick
 * forms from the table by name, id, GlobalId or alphabetical order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class CustomForm : BaseModel
	{
		[MaxLength(128)]
		public string Name { get; set; }

		public string Definition { get; set; }

		public override string ToString()
		{
			return this.Name;
		}

		public JObject DefinitionToJson()
		{
			return JObject.Parse (this.Definition);
		}

		/// <summary>
		/// Uses the definition's "title" value and falls back to Name if the definition cannot be
		/// parsed, the title cannot be read, or the title is null.
		/// </summary>
		public string GetDisplayName()
		{
			try
			{
				return JObject.Parse (this.Definition) ["title"].Value<string>() ?? this.Name;
			}
			catch (Exception)
			{
				return this.Name;
			}
		}

		/// <summary>
		/// Includes deleted forms, while Count leaves them out.
		/// </summary>
		public static List<CustomForm> All()
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				return conn.Table<CustomForm>().Evaluate();
			}
		}

		public static CustomForm GetForm(string formName)
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				var query = from f in conn.Table<CustomForm> ()
					where f.WasDeleted == false
					&& f.Name == formName
					select f;

				// With several undeleted forms of that name, the last row the query returns wins;
				// with none, Last throws InvalidOperationException.
				return query.Last ();
			}
		}

		public static CustomForm GetForm(int? localId)
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				// Unlike the lookup by name, this one does not skip deleted forms.
				var query = from f in conn.Table<CustomForm> ()
					where f.LocalId == localId
					select f;

				return query.Last ();
			}
		}

		public static CustomForm GetLastForm()
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				// Returns the undeleted form with the highest GlobalId.
				return conn.Table<CustomForm>()
					.OrderBy(item => item.GlobalId)
					.Where(f => f.WasDeleted == false).Last();
			}
		}

		public static CustomForm GetFirstForm()
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				return conn.Table<CustomForm>()
					.Where (f => f.WasDeleted == false)
					.OrderBy (c => c.Name)
					.First ();
			}
		}

		public static int Count()
		{
			using (var conn = IxnovikDatabase.GetConnection ())
			{
				return conn.Table<CustomForm> ().Where (form => form.WasDeleted == false).Count ();
			}
		}

	}
}
