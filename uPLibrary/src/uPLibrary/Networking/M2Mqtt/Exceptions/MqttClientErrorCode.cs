/*
 * Numbered error codes for client-side failures, each with a fixed integer value starting at 1.
 */
namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
	public enum MqttClientErrorCode : int
	{
		WillTopicWrong = 1,
		KeepAliveWrong = 2,
		TopicWildcard = 3,
		TopicLength = 4,
		QosNotAllowed = 5,
		TopicsEmpty = 6,
		QosLevelsEmpty = 7,
		TopicsQosLevelsNotMatch = 8,
		WrongBrokerMessage = 9
	}

}
