/*
 * Minimal model with two text fields, built through a static factory; saving one publishes a plain
 * BaseModelMessage.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SQLite;

namespace Ixnovik.Core.DataModel {
	public class DummyModel : BaseModel {
		public string ContentValue { get; set; }

		public string Label { get; set; }

		public static DummyModel CreateDummy (string contentValue, string label) {
			return new DummyModel { ContentValue = contentValue, Label = label };
		}
	}
}
