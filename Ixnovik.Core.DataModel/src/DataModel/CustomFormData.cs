/*
 * Stores one filled-in custom form as JSON text. On save it moves the file entries under its
 * "media" key out of that text and into separate CustomFormDataMedia rows.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class CustomFormData : BaseModel
	{
		public string Data { get; set; }

		[ForeignKey(typeof(CustomForm))]
		public int LocalFormId { get; set; }

		[Indexed]
		public int GlobalFormId { get; set; }

		[ManyToOne("LocalFormId")]
		public CustomForm Form { get; set; }

		public override void Save(bool sync = true, bool forceCreate = false, bool saveChildren = false, bool doResolve = true,
			bool autoSync = false, bool publish = true, bool notify = true, bool overrideChanged = true)
		{
			// JObject.Parse throws when Data is not a JSON object. Data is rewritten only if a
			// "temporary" key was actually removed.
			var jobj = JObject.Parse (Data);
			var hasTemporary = jobj ["temporary"] != null;
			RemoveTemporary (jobj);
			if (hasTemporary)
				Data = jobj.ToString ();

			// Example: {"p1":{"photo":"image"},"media":{"p1":{"photo":"a.jpg"}}} is stored as
			// {"p1":{"photo":"image"}}, and one media row gets page p1, field photo, file a.jpg
			// and MediaType image.
			var mediaObj = jobj ["media"];
			if (mediaObj != null)
			{
				jobj.Remove ("media");
				Data = jobj.ToString ();
			}

			// This record is stored before its media rows are built, so that they point at a saved
			// row.
			base.Save (sync, forceCreate, saveChildren, doResolve, autoSync, publish, notify, overrideChanged);

			if (mediaObj != null)
			{
				foreach (var x in mediaObj)
				{
					var pageName = (x as JProperty).Name;
					foreach (var y in x.First)
					{
						var prop = ((JProperty)y);
						var media = new CustomFormDataMedia
						{
							Account=this.Account,
							FormData = this,
							File = prop.Value.ToString (),
							FieldName = prop.Name,
							PageName = pageName,
							MediaType = GetMediaType(jobj, pageName, prop.Name)
						};
						media.Save ();
					}
				}
			}
		}

		void RemoveTemporary(JObject data)
		{
			if (data ["temporary"] != null)
				data.Remove ("temporary");
		}

		/// <summary>
		/// A missing page or field, or a value that cannot be cast to a string, yields null.
		/// </summary>
		static string GetMediaType(JObject data, string pageName, string fieldName)
		{
			try
			{
				return (string) data [pageName] [fieldName];
			}
			catch
			{
				return null;
			}
		}
	}
}
