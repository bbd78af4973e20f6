/*
 * Reads MvvmCross navigation data from an Intent: the launch data string under "MvxLaunchData"
 * and, nested in it, a "Params" string, each parsed into a string dictionary.
 */
using Android.Content;
using Cirrious.MvvmCross.Binding.JavaResourceWrapper;
using Cirrious.MvvmCross.Parse.StringDictionary;
using System.Collections.Generic;

namespace Ixnovik.Android.ExtensionMethods
{
	public static class IntentExtensionMethods
	{
		public static IDictionary<string, string> GetMvvmCrossRequestData(this Intent intent)
		{
			try
			{
				var bundle = intent.Extras;
				return new MvxStringDictionaryParser().Parse(bundle.GetString("MvxLaunchData"));
			}
			catch
			{
				// Any failure, such as missing extras, a missing key or a bad format, yields null
				// instead of an exception.
				return null;
			}
		}

		public static IDictionary<string, string> GetMvvmCrossRequestParams(this Intent intent)
		{
			try
			{
				var data = intent.GetMvvmCrossRequestData();
				// A null result from the first call also fails here and ends as null.
				return new MvxStringDictionaryParser().Parse(data["Params"]);
			}
			catch
			{
				return null;
			}

		}
    }
}
