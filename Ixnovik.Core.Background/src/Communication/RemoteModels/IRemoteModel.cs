using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    /// <summary>
    /// Conversion contract between one server resource and its local record type.
    /// </summary>
    public interface IRemoteModel
    {
        /// <summary>
        /// Name of the resource on the server.
        /// </summary>
        string RemoteModelName { get; }

        /// <summary>
        /// Indica como identificar os dados recebidos através do nome do método da API chamado.
        /// </summary>
        string MessageType { get; }

        /// <summary>
        /// Indica que os dados desta entidade não buscarão sincronizar nos primeiros minutos de funcionamento do serviço MQTT.
        /// </summary>
        bool SkipInitialSync { get; set; }

        /// <summary>
        /// Indica que este dado deverá ter uma confirmação de publicação posterior. Isto faz com que o Ixnovik guarde uma correspondência entre este ID e o que virá na resposta.
        /// </summary>
        bool ExpectsPublishResponse { get; set; }

        /// <summary>
        /// Retorna o tipo de modelo local correspondente ao modelo remoto.
        /// </summary>
        Type LocalModel { get; }

        /// <summary>
        /// Recebo o objeto em formato Json e retorno a entidade local.
        /// </summary>
        object Deserialize(JObject json);

        /// <summary>
        /// Recebo a entidade local e retorno o objeto em formato Json.
        /// </summary>
        JObject Serialize(object obj);

        /// <summary>
        /// Per-column value readers for writing JSON straight into SQL; each returns the value to
        /// store in its named column.
        /// </summary>
        IEnumerable<JsonToSqlCustomDeserializer> CustomJsonToSqlDeserializers();
    }
}
