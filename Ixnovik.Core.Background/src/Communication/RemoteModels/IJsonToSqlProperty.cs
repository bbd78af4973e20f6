/*
 * Maps a SQL column to its value in a JSON fields object.
 */
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    internal interface IJsonToSqlProperty
    {
        string ColumnName { get; }
        object GetValue(JObject fields);

        string GetValueType();
    }
}
