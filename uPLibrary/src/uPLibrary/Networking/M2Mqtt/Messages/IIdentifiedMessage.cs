namespace uPLibrary.Networking.M2Mqtt.Messages
{
	/// <summary>
	/// Represent a Message with a unique identifier 
	/// </summary>
	public interface IIdentifiedMessage
	{
		/// <summary>
		/// Message type ( inherited from MqttMessage )
		/// </summary>
		byte Type { get; }

		/// <summary>
		/// Message Identifier
		/// </summary>
		ushort MessageId { get; }
	}
}
