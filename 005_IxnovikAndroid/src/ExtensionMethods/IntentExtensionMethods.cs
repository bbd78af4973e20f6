using Android.Content;
using Cirrious.MvvmCross.Binding.JavaResourceWrapper;
using Cirrious.MvvmCross.Parse.StringDictionary;
using System.Collections.Generic;

namespace Ixnovik.Android.ExtensionMethods
{
	public static class IntentExtensionMethods
	{
		/// <summary>
		/// Any missing extras or unparsable launch data yields null instead of an exception.
		/// </summary>
		public static IDictionary<string, string> GetMvvmCrossRequestData(this Intent intent)
		{
			try
			{
				var bundle = intent.Extras;
				var data = new MvxStringDictionaryParser().Parse(bundle.GetString("MvxLaunchData"));
				return data;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Null when the launch data or its "Params" entry is missing or unparsable.
		/// </summary>
		public static IDictionary<string, string> GetMvvmCrossRequestParams(this Intent intent)
		{
			try
			{
				var data = intent.GetMvvmCrossRequestData();
				var requestParams = new MvxStringDictionaryParser().Parse(data["Params"]);
				return requestParams;
			}
			catch
			{
				return null;
			}

		}
    }
}
