// Stands in for the Ixnovik back office: the people who, while the back end runs, send a message
// to a user, a device or every device, or store a row that the account's devices then get. It takes
// their actions as typed lines, from standard input or from a file (or named pipe) it follows.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Ixnovik.StubServer
{
    public class BackOffice
    {
        const string Usage = "back office: lines are 'send user <user id> {json}', 'send device <device id> {json}', 'send all {json}' or 'save <model> [<pk>] {fields}'";

        readonly StubServer server;

        public BackOffice(StubServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Takes the reader's lines until it ends (standard input with nothing behind it ends at once).
        /// </summary>
        public void Read(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
                Run(line);
        }

        /// <summary>
        /// Takes each line added to the file from now on, as "tail -f" shows them; the file is made,
        /// writable by everyone, when missing.
        /// </summary>
        public void Follow(string path)
        {
            if (!File.Exists(path))
            {
                File.WriteAllText(path, "");
                File.SetUnixFileMode(path, (UnixFileMode)0b110_110_110);
            }
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                if (stream.CanSeek)
                    stream.Seek(0, SeekOrigin.End);
                var buffer = new char[4096];
                var pending = new StringBuilder();
                while (true)
                {
                    var read = reader.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    pending.Append(buffer, 0, read);
                    int end;
                    while ((end = pending.ToString().IndexOf('\n')) >= 0)
                    {
                        Run(pending.ToString(0, end));
                        pending.Remove(0, end + 1);
                    }
                }
            }
        }

        public void Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return;
            try
            {
                var match = Regex.Match(line, @"^send\s+(user\s+(\d+)|device\s+(\S+)|all)\s+(\{.*\})$");
                if (match.Success)
                {
                    Send(match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : (int?)null,
                        match.Groups[3].Success ? match.Groups[3].Value : null, BackEndState.Parse(match.Groups[4].Value));
                    return;
                }
                match = Regex.Match(line, @"^save\s+(\S+)\s+(?:(\d+)\s+)?(\{.*\})$");
                if (match.Success)
                {
                    Save(match.Groups[1].Value, match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : (int?)null, BackEndState.Parse(match.Groups[3].Value));
                    return;
                }
                server.Trace(Usage);
            }
            catch (Exception e)
            {
                server.Trace("back office: " + e.Message);
            }
        }

        // To a user's devices, to one device, or (neither given) to every device of every account.
        void Send(int? userId, string deviceId, JObject message)
        {
            string topic;
            if (userId != null)
            {
                var user = server.State.User(userId.Value) ?? throw new ArgumentException("no user " + userId);
                topic = Broker.UserTopic(user.Account, user.Pk);
            }
            else if (deviceId != null)
            {
                var device = server.State.Device(deviceId) ?? throw new ArgumentException("no device " + deviceId);
                topic = Broker.DeviceTopic(device.Account, device.DeviceId);
            }
            else
                topic = "control/system/all";
            server.Broker.Publish(topic, message).GetAwaiter().GetResult();
            server.Trace("back office: sent " + message.Value<string>("message_type") + " on " + topic);
        }

        // A user's own rows (those with a "user" field) go to that user's devices, the others to
        // the devices of the row's account, or of every account for rows without one.
        void Save(string model, int? pk, JObject fields)
        {
            var (record, account) = server.State.Store(model, pk, fields);
            record.AddFirst(new JProperty("message_type", "MODEL_SAVE"));
            var topics = record["fields"]["user"] != null && account != null
                ? new[] { Broker.UserTopic(account.Value, record["fields"].Value<int>("user")) }
                : (account != null ? new[] { account.Value } : server.State.Accounts().ToArray()).Select(a => a + "/data/" + model).ToArray();
            foreach (var topic in topics)
                server.Broker.Publish(topic, record).GetAwaiter().GetResult();
            server.Trace("back office: saved " + model + " " + record["pk"] + ", sent on " + string.Join(", ", topics));
        }
    }
}
