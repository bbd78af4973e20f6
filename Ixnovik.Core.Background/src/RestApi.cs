/*
 * Builds authenticated API addresses and adds the API user name and key to parameter dictionaries
 * or HTTP headers.
 */
using System;
using System.Net;
using System.Security;
using System.Collections.Generic;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Background
{
	public class RestApi
	{
		public static string GetRequestUrl(string relativeAddress, IEnumerable<string> parameters)
		{
			// For the relative address "/items" and the parameters "a=1" and "b=2", this yields
			// the base address followed by "/items?username=…&api_key=…&a=1&b=2"; with no
			// parameters the result ends in "&".
			return "https://api.example" + relativeAddress + "?" + Credentials + "&" + String.Join("&", parameters);
		}

		public static string Credentials
		{
			get
			{
				return String.Format("username={0}&api_key={1}", IxnovikInfo.ApiUserName, IxnovikInfo.ApiKey);
			}
		}

		// Will add the credentials to the givrn dictionary
		public static void AddCredentials(Dictionary<string, string> parameters)
		{
			// Dictionary.Add throws if either key is already present.
			parameters.Add ("username", IxnovikInfo.ApiUserName);
			parameters.Add ("api_key", IxnovikInfo.ApiKey);
		}

		// Will add the credentials to the given headers
		public static void AddCredentials(WebHeaderCollection headers)
		{
			headers.Add ("username", IxnovikInfo.ApiUserName);
			headers.Add ("api_key", IxnovikInfo.ApiKey);
		}
	}
}
