/*
 * Holds one file from a custom form entry. CustomFormData.Save creates one row per media entry,
 * filling in the page, field, file and media type and linking the row back through FormData.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class CustomFormDataMedia : BaseModel
	{
		public string File { get; set; }

		public string FieldName { get; set; }

		public string PageName { get; set; }

		public string MediaType { get; set; }

		[ForeignKey(typeof(CustomFormData))]
		public int LocalFormDataId { get; set; }

		[Indexed]
		public int GlobalFormDataId { get; set; }

		[ManyToOne("LocalFormDataId")]
		public CustomFormData FormData { get; set; }

	}
}
