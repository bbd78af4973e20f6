/*
 * Clears the received-remote-settings flag and queues six MODEL_RESYNC messages. The account
 * message carries the current account id, and the five gamification, goals and sales_fencing
 * models carry "*" as global_id.
 */
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Migrations
{
	public class Mg009Achievements : IDbMigration
	{
		public void Run (Ixnovik.Core.DataModel.IxnovikDatabase conn)
		{
			IxnovikSettings.DidReceiveRemoteSettings = false;

			SendMessage(conn, ResyncMessage("common.account", IxnovikInfo.CurrentAccountId));
			SendMessage(conn, ResyncMessage("gamification.achievement", "*"));
			SendMessage(conn, ResyncMessage("gamification.unlockedachievement", "*"));
			SendMessage(conn, ResyncMessage("goals.goalattributionstats", "*"));
			SendMessage(conn, ResyncMessage("sales_fencing.userstats", "*"));
			SendMessage(conn, ResyncMessage("sales_fencing.statschampions", "*"));
		}

		/// <summary>
		/// Builds the JSON shape shared by every resync message: message_type, model and global_id.
		/// </summary>
		private JObject ResyncMessage(string model, string globalId)
		{
			return new JObject { 
				["message_type"] = "MODEL_RESYNC", 
				["model"] = model, 
				["global_id"] = globalId 
			};
		}

		/// <summary>
		/// Saves the ArbitraryMessage before adding it to PublishingMessagesQueue on the same
		/// connection.
		/// </summary>
		private void SendMessage(IxnovikDatabase conn, JObject message)
		{
			var am = ArbitraryMessage.FromJson(message);	
			conn.Save(am);
			PublishingMessagesQueue.Add(am, true, conn);				
		}
	}
}
