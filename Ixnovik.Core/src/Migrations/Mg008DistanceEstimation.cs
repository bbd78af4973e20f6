/*
 * Clears the received-remote-settings flag and queues two MODEL_RESYNC messages: one for the
 * current account by its id, and one for common.accountworkingday with "*" as global_id.
 */
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Migrations
{
	public class Mg008DistanceEstimation : IDbMigration
	{
		public void Run (Ixnovik.Core.DataModel.IxnovikDatabase conn)
		{
			IxnovikSettings.DidReceiveRemoteSettings = false;

			var msgAccount = new JObject();
			msgAccount["message_type"] = "MODEL_RESYNC";
			msgAccount["model"] = "common.account";
			msgAccount["global_id"] = IxnovikInfo.CurrentAccountId;
			SendMessage(conn, msgAccount);

			var msgWDs = new JObject();
			msgWDs["message_type"] = "MODEL_RESYNC";
			msgWDs["model"] = "common.accountworkingday"; 
			msgWDs["global_id"] = "*";
			SendMessage(conn, msgWDs);
		}

		/// <summary>
		/// Stores the message as an ArbitraryMessage first, then adds it to PublishingMessagesQueue
		/// through the same connection.
		/// </summary>
		private void SendMessage(IxnovikDatabase conn, JObject message)
		{
			var am = ArbitraryMessage.FromJson(message);	
			conn.Save(am);
			PublishingMessagesQueue.Add(am, true, conn);				
		}
	}
}
