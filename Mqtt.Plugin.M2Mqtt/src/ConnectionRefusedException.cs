/*
 * Turns the byte code of a refused connection into a ConnectionException whose message is a
 * readable reason, and keeps the raw code in ErrorCode so callers can branch on it.
 */
namespace Mqtt.Plugin.M2Mqtt
{
    public class ConnectionRefusedException : ConnectionException
    {
        public byte ErrorCode { get; private set; }

        /// <summary>
        /// The message is looked up during base construction, before ErrorCode is assigned, so it
        /// depends only on the argument.
        /// </summary>
        public ConnectionRefusedException(byte errorCode) 
            : base(GetErrorCodeMeaning(errorCode)) 
        {
            ErrorCode = errorCode;
        }

        static string GetErrorCodeMeaning(byte errorCode)
        {
            switch (errorCode)
            {
                case 1:
                    return "Connection refused: unacceptable protocol version";
                case 2:
                    return "Connection refused: identifier rejected";
                case 3:
                    return "Connection refused: server unavailable";
                case 4:
                    return "Connection refused: bad user name or password";
                case 5:
                    return "Connection refused: not authorized";
                // Zero and every code above 5 land here; for example, 7 yields the unknown reason
                // text.
                default:
                    return "Connection refused: unknown reason";
            }
        }
    }
}
