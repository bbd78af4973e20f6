namespace CustomForms.Core.Extensions
{
    using Newtonsoft.Json.Linq;

    //extensions to write form data into its json objects and to check a json value for content
    public static class JsonExtensions
    {
        //sets the key to the value, adding the key when it is not there yet
        public static void UpdateKey(this JObject json, string key, object value)
        {
            json[key] = value == null ? JValue.CreateNull() : value as JToken ?? JToken.FromObject(value);
        }

        //true for a missing or null value, an empty string, an empty array and an empty object
        public static bool IsNullOrEmpty(this JToken token)
        {
            return token == null
                || token.Type == JTokenType.Null
                || token.Type == JTokenType.Undefined
                || (token.Type == JTokenType.String && token.ToString() == string.Empty)
                || (token.Type == JTokenType.Array && !token.HasValues)
                || (token.Type == JTokenType.Object && !token.HasValues);
        }
    }
}
