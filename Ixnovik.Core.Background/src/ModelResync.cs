/*
 * Handles a resync request for one model. It reads the model name and the optional global_id and
 * internal_id, checks them and loads the matching local rows. Each row goes into
 * PublishingMessagesQueue unless an equal entry is already queued. Any error in the request is
 * reported to App Center together with the request JSON and is not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixnovik.Core.Background.Communication.RemoteModels;
using Ixnovik.Core.DataModel;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background
{
    public class ModelResync
    {
        internal void Run(JObject request)
        {
            try
            {
                var modelName = request.Value<string>("model");
                // -1 marks an id absent from the request.
                var globalId = -1;
                var localId = -1;

                JToken jtoken;
                if (request.TryGetValue("global_id", out jtoken)) {
                    globalId = (int) jtoken;
                }

                JToken jtokenLocal;
                if (request.TryGetValue("internal_id", out jtokenLocal))
                {
                    localId = (int)jtokenLocal;
                }

                Run(modelName, globalId, localId);
            }
            catch (Exception e)
            {
                // Reported and swallowed; the caller gets no sign of failure.
                var properties = new Dictionary<string, string>()
                {
                    { "ModelResync", "Resync request failed" },
                    { "request", request.ToString(Newtonsoft.Json.Formatting.None) }

                };

                Crashes.TrackError(e, properties);
            }
        }

        private void Run(string modelName, int globalId, int localId)
        {
            if (String.IsNullOrEmpty(modelName))
            {
                throw new ArgumentException("modelName is required");
            }

            // Passes when a global id is present (any value but -1, including 0) or the local id
            // is at least 1: {"global_id": 0} alone passes, while {"internal_id": 0} alone is
            // rejected.
            if (globalId == -1 && localId < 1)
            {
                throw new ArgumentException("globalId or localId should be provided");
            }

            var remoteModel = RemoteModelSet.Instance.GetByRemoteModelName(modelName);
            if (remoteModel == null)
            {
                throw new ArgumentException("Invalid model name");
            }

            Process(remoteModel, globalId, localId);
        }

        private void Process(IRemoteModel remoteModel, int globalId, int localId)
        {
            var resyncObjects = FindResyncObjects(remoteModel, globalId, localId);

            foreach (var resyncObject in resyncObjects)
            {
                var type = resyncObject.GetType();
                // True when the row's GlobalId is 0; the same value is used for the queue check
                // and for Add.
                var sentBefore = resyncObject.GlobalId == 0;

                // Skips objects already queued under the same type name, local id and flag, so
                // repeated requests add no duplicates.
                if (PublishingMessagesQueue.IsEnqueued(type.Name, resyncObject.LocalId, sentBefore))
                    continue;

                PublishingMessagesQueue.Add(resyncObject, sentBefore);
            }
        }

        private List<IDualPrimaryKey> FindResyncObjects(IRemoteModel remoteModel, int globalId, int localId)
        {
            using (var conn = IxnovikDatabase.GetConnection())
            {
                var mapping = conn.GetMapping(remoteModel.LocalModel);
                string commandText;
                object[] args;

                // Both ids narrow the query to both columns; a local id alone selects by LocalId;
                // otherwise only GlobalId is used. For example, global_id 7 with internal_id 5
                // matches GlobalId 7 and LocalId 5, while internal_id 5 alone ignores GlobalId.
                if (globalId > -1 && localId > 0)
                {
                    commandText = "SELECT * FROM {0} WHERE GlobalId = ? AND LocalId = ?";
                    args = new object[] { globalId, localId };
                }
                else if (localId > 0)
                {
                    commandText = "SELECT * FROM {0} WHERE LocalId = ?";
                    args = new object[] { localId };
                }
                else
                {
                    commandText = "SELECT * FROM {0} WHERE GlobalId = ?";
                    args = new object[] { globalId };
                }

                // Only the table name is formatted into the SQL; the ids are passed as ?
                // parameters.
                commandText = String.Format(commandText, mapping.TableName);

                var query = conn.Query(mapping, commandText, args);

                return query.Select(item => (IDualPrimaryKey)item).ToList();
            }
        }
    }
}
