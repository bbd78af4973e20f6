/*
 * Applies a downloaded journal to the local database, one JSON object per line, inserting records
 * that are new locally and updating ones that already exist; Progress reports the fraction of
 * lines handled.
 */
using System;
using System.IO;
using Ixnovik.Core.Background.Communication.RemoteModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background
{
    public class JournalSync
    {
        private int totalLines;
        private int currentLine;

        public float Progress
        {
            get
            {
                if (totalLines > 0)
                    return (float)currentLine / totalLines;

                return 0;
            }
        }

        public void Process(StreamReader reader)
        {
            // The whole journal is read into memory and split on '\n'; a trailing newline yields a
            // final empty entry, so "a\nb\n" gives 3 entries, of which 2 are saved.
            string text = reader.ReadToEnd();
            string[] lines = text.Split('\n');
            totalLines = lines.Length;

            foreach (var line in lines)
            {
                // Counted before the empty check, so skipped lines still advance Progress and it
                // reaches 1 at the end.
                currentLine++;
                if (String.IsNullOrEmpty(line))
                    continue;

                // A parse error is thrown here, outside Save's try, so it is not reported to App
                // Center but still stops Process.
                Save(JObject.Parse(line));
            }
        }

        private void Save(JObject json)
        {
            try
            {
                IRemoteModel remoteModel = RemoteModelSet.Instance.GetByRemoteModelName(json.GetString("model"));
                // Lines for models not registered locally are skipped.
                if (remoteModel != null)
                {
                    var deserializedObject = (IDualPrimaryKey)remoteModel.Deserialize(json);

                    using (var conn = IxnovikDatabase.GetConnection())
                    {
                        DualKeyHelper.ReloadLocalId(conn, deserializedObject);

                        // After ReloadLocalId, a LocalId above 0 selects Update; otherwise the
                        // record is inserted.
                        if (deserializedObject.LocalId > 0)
                        {
                            conn.Update(deserializedObject);
                        }
                        else 
                        {
                            conn.Insert(deserializedObject);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reported to App Center and rethrown, so the first failed line stops Process.
                Crashes.TrackError(e);
                throw;
            }
        }
    }
}
