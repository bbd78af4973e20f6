/*
 * String values of the "message_type" field in MQTT payloads.
 */
namespace Ixnovik.Core.Background
{
    public class MqttMessageType
    {
        /// <summary>
        /// When a device is registered by the Device Announcement service.
        /// this message is received by app.
        /// </summary>
        public const string DEVICE_REGISTERED = "DEVICE_REGISTERED";
        /// <summary>
        /// Receive dispatches only MODEL_SAVE, MODEL_RESYNC, COUPLE_DPK, CHANGE_SETTINGS and
        /// CHANGE_ACCOUNT_SETTINGS; any other value reaches its unknown-type error branch.
        /// </summary>
        public const string MODEL_SAVE = "MODEL_SAVE";
        public const string MODEL_RESYNC = "MODEL_RESYNC";
        public const string COUPLE_DPK = "COUPLE_DPK";
        public const string REQUEST_DATABASE = "REQUEST_DATABASE";
        public const string RELOAD_DATABASE = "RELOAD_DATABASE";
        public const string RESET_APP_DATA = "RESET_APP_DATA";
        public const string STORE_LOST_MESSAGE = "STORE_LOST_MESSAGE";

        public const string APP_VERSION = "APP_VERSION";
        /// <summary>
        /// Its payload nests a model under "settings", unlike CHANGE_SETTINGS, whose "settings"
        /// properties are applied one by one.
        /// </summary>
        public const string CHANGE_ACCOUNT_SETTINGS = "CHANGE_ACCOUNT_SETTINGS";
        public const string CHANGE_SETTINGS = "CHANGE_SETTINGS";
        public const string DEVICE_SPECIFIC_DATA_REQUEST = "DEVICE_SPECIFIC_DATA_REQUEST";
    }
}
