/*
 * Sends an ArbitraryMessage by parsing its Message text as a JSON object and returning that object
 * as the payload.
 */
using System;
using Newtonsoft.Json.Linq;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
	public class ArbitraryMessageRemoteModel : RemoteModel<ArbitraryMessage>
	{
		public ArbitraryMessageRemoteModel() : base("-") {
            MessageType = "UNDEFINED";
			SkipInitialSync = true;
			ExpectsPublishResponse = false;
        }

		public override JObject Serialize (object obj)
		{
			if (obj is ArbitraryMessage)
			{
				var arb = obj as ArbitraryMessage;
				// A null or empty Message falls through to the ArgumentException, the same as a
				// wrong argument type.
				if (!string.IsNullOrEmpty (arb.Message)) {
					return JObject.Parse (arb.Message);
				}
			}

			throw new ArgumentException ("argument of unexpected type");
		}
	}
}
