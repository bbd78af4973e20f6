/*
 * Stores a JSON object as compact, unindented text in Message, keyed by an auto-incremented local
 * id and an indexed global id.
 */
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.CrossCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Ixnovik.Core.DataModel
{
	public class ArbitraryMessage : IDualPrimaryKey
	{
		[PrimaryKey, AutoIncrement]
		public int LocalId{ get; set; }

		[Indexed]
		public int GlobalId{ get; set; }

		public string Message{ get; set; }

		public static ArbitraryMessage FromJson(JObject obj)
		{
			return new ArbitraryMessage() { Message = obj.ToString(Formatting.None) };
		}
	}
}
