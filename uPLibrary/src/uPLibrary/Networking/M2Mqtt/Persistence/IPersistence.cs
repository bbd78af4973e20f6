using System;
using System.Collections.Generic;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt.Transactions;

namespace uPLibrary.Networking.M2Mqtt.Persistence
{
	/// <summary>
	/// interface for auxiliary class for reliability
	/// </summary>
	public interface IPersistence
	{
		/// <summary>
		/// Were errors encountered while doing async read / writes
		/// </summary>
		bool AnyErrors { get; }

		/// <summary>
		/// the Errors encountered while doing async read / writes
		/// </summary>
		/// <returns></returns>
		IEnumerable<Exception> GetErrors();

		/// <summary>
		/// Gets the number of messages that have been sent to the broker but haven't been confirmed.
		/// </summary>
		int PendingPublishesCount { get; }

		/// <summary>
		/// Open the persistence client
		/// <param name="brokerAddress">Broker addess being used</param>
		/// <param name="clientId">Client id being used</param>
		/// </summary>
		void Open(string brokerAddress, string clientId);

		/// <summary>
		/// Next message ID available (ID available inside a session)
		/// </summary>
		/// <returns></returns>
		ushort NextMessageId();

		/// <summary>
		/// Current outbound transaction
		/// </summary>
		OutboundPublishTransaction CurrentOutboundTransaction { get; }

		/// <summary>
		/// Store a new published message outgoing from client to server
		/// </summary>
		/// <param name="message"></param>
		void StoreOutboundPublishTransaction(OutboundPublishTransaction message);

		/// <summary>
		/// Remove an outbound transaction
		/// </summary>
		/// <param name="transaction"></param>
		void RemoveOutboundPublishTransaction(OutboundPublishTransaction transaction);

		/// <summary>
		/// Remove an outbound transaction
		/// </summary>
		/// <param name="messageId"></param>
		void RemoveOutboundPublishTransaction(ushort messageId);

		/// <summary>
		/// Check if the message was already received with a PUBLISH from server and PUBREC sent (waiting for a PUBREL to confirm)
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		bool WasInboundPublishReceived(MqttMsgPublish message);

		/// <summary>
		/// Store a new published message incoming from a server and PUBREC sent (waiting for a PUBREL to confirm)
		/// </summary>
		/// <param name="transaction"></param>
		void StoreInboundPublishTransaction(InboundPublishTransaction transaction);
		
		/// <summary>
		/// Retrieve and remove an inbound transaction generating the MqttMsgPublish message using the message identifier
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		InboundPublishTransaction RetrieveInboundPublishTransaction(MqttMsgPublish message);

		/// <summary>
		/// Retrieve and remove an inbound transaction given its message identifier
		/// </summary>
		/// <param name="messageId"></param>
		/// <returns></returns>
		InboundPublishTransaction RetrieveInboundPublishTransaction(ushort messageId);
		
		/// <summary>
		/// Gets all the stored InboundPublishTransaction, so iPublishes whose QoSLevel is 2 and that haven't been processed yet.
		/// </summary>
		List<InboundPublishTransaction> GetUnprocessedInboundPublishes();

		/// <summary>
		/// Removes the inbound publish from the persistance, so that a reoccurring publish won't be seen as a doublicate.
		/// </summary>
		/// <param name="transaction"></param>
		void InboundPublishProcessed(InboundPublishTransaction transaction);

		/// <summary>
		/// Gets all the OutboundTransactions.
		/// </summary>
		List<OutboundPublishTransaction> GetOutboundTransactions();

		/// <summary>
		/// Clear all data from the persistance
		/// </summary>
		void Clear();
	}
}
