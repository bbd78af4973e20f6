// Stands in for the Ixnovik back end: its database. Holds the rows of the data file and what
// devices and the back office send, hands out global ids, keeps what changed in a state file
// across restarts, and builds the logins, bundles, journals and feeds the app downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixnovik.StubServer
{
    public class BackEndRow
    {
        public string Model;
        public int Pk;
        public JObject Fields;
        public int? Account;
        public long Seq;
    }

    public class BackEndUser
    {
        public int Pk;
        public int Account;
        public string Username;
        public string Email;
        public string Password;
        public string Key;
    }

    public class BackEndDevice
    {
        public string DeviceId;
        public int Pk;
        public int User;
        public int Account;
    }

    public class BackEndState
    {
        // Bundle sections come in the app's registry order, so tags precede tag attributions.
        static readonly string[] ModelOrder = {
            "common.account", "common.accountworkingday", "common.userprofile", "crm.company",
            "crm.companypermission", "crm.address", "geolocation.location", "crm.contact",
            "crm.opportunity", "crm.opportunityinvite", "crm.opportunityrevoke", "crm.proposal",
            "crm.proposalappraisal", "calendr.appointment", "calendr.scheduling", "calendr.visit",
            "calendr.phonecall", "common.extrainfometadata", "crm.proposalextrainfo",
            "suggestions.suggestion", "tagging.tag", "tagging.tagattribution", "crm.email",
            "crm.phone", "notes.note", "sales_fencing.keepaliveinfo", "sales_fencing.userbreakinfo",
            "sales_fencing.userinofficeevent", "customforms.customform", "customforms.customformdata",
            "customforms.customformdatamedia", "calendr.appointmentformdata",
            "goals.goalattributionstats", "sales_fencing.userstats", "sales_fencing.statschampions",
            "gamification.achievement", "gamification.unlockedachievement" };

        // Creates of these models show up in the account's feed.
        static readonly string[] FeedModels = { "crm.company", "crm.contact", "crm.opportunity", "crm.proposal", "calendr.visit", "notes.note" };

        readonly object sync = new object();
        readonly List<BackEndRow> rows = new List<BackEndRow>();
        readonly List<BackEndUser> users = new List<BackEndUser>();
        readonly Dictionary<string, BackEndDevice> devices = new Dictionary<string, BackEndDevice>();
        readonly Dictionary<string, BackEndRow> transactions = new Dictionary<string, BackEndRow>();
        readonly Dictionary<int, long> bundleSeqs = new Dictionary<int, long>();
        readonly Dictionary<int, byte[]> bundles = new Dictionary<int, byte[]>();
        readonly List<JObject> feed = new List<JObject>();
        readonly List<JObject> places = new List<JObject>();
        readonly List<JObject> lostMessages = new List<JObject>();
        readonly List<JObject> outbox = new List<JObject>();
        // The rows put after the data file was read, and the counts of users and feed items it
        // gave: what the state file keeps.
        readonly HashSet<BackEndRow> changed = new HashSet<BackEndRow>();
        readonly string stateFile;
        int dataUsers, dataFeed;
        bool loaded;
        JObject settings;
        int nextId;
        long seq;

        /// <summary>
        /// Reads the data file and then, when stateFile names one that exists, what was kept there.
        /// A field value "now" (in the data file or a back-office row) stands for the current time.
        /// </summary>
        public BackEndState(string dataFile, string stateFile = null)
        {
            this.stateFile = stateFile;
            var data = Parse(File.ReadAllText(dataFile));
            settings = (JObject)data["settings"];
            foreach (JObject row in data["rows"])
                Put(row.Value<string>("model"), row.Value<int>("pk"), (JObject)row["fields"], null);
            foreach (var row in rows)
                row.Account = AccountOf(row);
            foreach (JObject c in data["credentials"])
            {
                var profile = Find("common.userprofile", c.Value<int>("user")).Fields;
                users.Add(new BackEndUser {
                    Pk = c.Value<int>("user"), Account = profile.Value<int>("account"),
                    Username = profile.Value<string>("username"), Email = profile.Value<string>("email"),
                    Password = c.Value<string>("password"), Key = c.Value<string>("key") });
            }
            foreach (JObject item in data["feed"])
                feed.Add(item);
            foreach (JObject place in data["places"])
                places.Add(place);
            nextId = rows.Max(r => r.Pk) + 1;
            dataUsers = users.Count;
            dataFeed = feed.Count;
            loaded = true;
            if (stateFile != null && File.Exists(stateFile))
                LoadState(Parse(File.ReadAllText(stateFile)));
        }

        void LoadState(JObject state)
        {
            foreach (JObject row in state["rows"])
                Put(row.Value<string>("model"), row.Value<int>("pk"), (JObject)row["fields"], null);
            foreach (var user in state["users"].ToObject<List<BackEndUser>>())
                users.Add(user);
            foreach (var device in state["devices"].ToObject<List<BackEndDevice>>())
                devices[device.DeviceId] = device;
            foreach (var transaction in (JObject)state["transactions"])
                transactions[transaction.Key] = Find(transaction.Value.Value<string>("model"), transaction.Value.Value<int>("pk"));
            foreach (JObject item in state["feed"])
                feed.Add(item);
            nextId = Math.Max(nextId, state.Value<int>("next_id"));
        }

        // Written whole after each change, through a temporary file so a crash leaves the old one.
        void SaveState()
        {
            if (stateFile == null)
                return;
            var state = new JObject {
                ["next_id"] = nextId,
                ["rows"] = new JArray(changed.OrderBy(r => r.Seq).Select(r => Record(r, true))),
                ["users"] = JArray.FromObject(users.Skip(dataUsers)),
                ["devices"] = JArray.FromObject(devices.Values),
                ["transactions"] = new JObject(transactions.Select(t => new JProperty(t.Key, new JObject { ["model"] = t.Value.Model, ["pk"] = t.Value.Pk }))),
                ["feed"] = new JArray(feed.Skip(dataFeed)) };
            var folder = Path.GetDirectoryName(Path.GetFullPath(stateFile));
            Directory.CreateDirectory(folder);
            var temporary = stateFile + ".tmp";
            File.WriteAllText(temporary, state.ToString(Formatting.None));
            File.Move(temporary, stateFile, true);
        }

        /// <summary>
        /// Parses JSON keeping dates as the strings they were, so rows go out as they came in.
        /// </summary>
        public static JObject Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        static string Now()
        {
            return DateTimeOffset.Now.ToString("o");
        }

        BackEndRow Find(string model, int pk)
        {
            return rows.FirstOrDefault(r => r.Model == model && r.Pk == pk);
        }

        int? AccountOf(BackEndRow row)
        {
            if (row.Model == "common.account")
                return row.Pk;
            if (row.Fields["account"] != null)
                return row.Fields.Value<int>("account");
            // A location belongs to the account of its address.
            if (row.Model == "geolocation.location" && row.Fields["address"] != null)
            {
                var address = Find("crm.address", row.Fields.Value<int>("address"));
                return address == null ? null : AccountOf(address);
            }
            // Rows without an account (achievements) are shared by every account.
            return null;
        }

        BackEndRow Put(string model, int pk, JObject fields, int? account)
        {
            var row = Find(model, pk);
            if (row == null)
            {
                row = new BackEndRow { Model = model, Pk = pk, Fields = new JObject() };
                rows.Add(row);
            }
            // The app leaves out fields at their default, so an update keeps what it does not send.
            foreach (var field in fields.Properties())
                if (field.Name != "internal_id")
                    row.Fields[field.Name] = field.Value.Type == JTokenType.String && (string)field.Value == "now" ? Now() : field.Value.DeepClone();
            row.Account = account ?? AccountOf(row);
            row.Seq = ++seq;
            if (pk >= nextId)
                nextId = pk + 1;
            if (loaded)
                changed.Add(row);
            return row;
        }

        public BackEndUser Authenticate(string username, string key)
        {
            lock (sync)
                return users.FirstOrDefault(u => u.Username == username && u.Key == key);
        }

        public BackEndUser User(string username)
        {
            lock (sync)
                return users.FirstOrDefault(u => u.Username == username);
        }

        public BackEndUser AuthenticateKey(string key)
        {
            lock (sync)
                return users.FirstOrDefault(u => u.Key == key);
        }

        public BackEndUser User(int pk)
        {
            lock (sync)
                return users.FirstOrDefault(u => u.Pk == pk);
        }

        public List<int> Accounts()
        {
            lock (sync)
                return rows.Where(r => r.Model == "common.account").Select(r => r.Pk).ToList();
        }

        public BackEndDevice Device(string deviceId)
        {
            lock (sync)
                return devices.TryGetValue(deviceId ?? "", out var device) ? device : null;
        }

        /// <summary>
        /// Checks e-mail and password; on success registers the device and returns the user
        /// profile envelope the app reads, else null.
        /// </summary>
        public JObject Login(string email, string password, IDictionary<string, string> deviceFields)
        {
            lock (sync)
            {
                var user = users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) && u.Password == password);
                if (user == null)
                    return null;

                var fields = new JObject {
                    ["user"] = user.Pk,
                    ["app_version"] = deviceFields.TryGetValue("app_version", out var version) ? version : null,
                    ["os"] = deviceFields.TryGetValue("os", out var os) ? os : null,
                    ["os_version"] = deviceFields.TryGetValue("os_version", out var osVersion) ? osVersion : null,
                    ["modification_timestamp"] = Now(),
                    ["was_deleted"] = false };
                if (deviceFields.TryGetValue("app_build", out var build) && int.TryParse(build, out var buildNumber))
                    fields["app_build"] = buildNumber;
                deviceFields.TryGetValue("device_id", out var deviceId);
                var device = RegisterDevice(deviceId, null, user, fields);

                SaveState();

                var profile = (JObject)Find("common.userprofile", user.Pk).Fields.DeepClone();
                profile["account_id"] = user.Account;
                profile["key"] = user.Key;
                profile["device_id"] = device.Pk;
                return new JObject { ["pk"] = user.Pk, ["fields"] = profile };
            }
        }

        BackEndDevice RegisterDevice(string deviceId, int? pk, BackEndUser user, JObject fields)
        {
            deviceId = deviceId ?? "";
            if (!devices.TryGetValue(deviceId, out var device))
                devices[deviceId] = device = new BackEndDevice { DeviceId = deviceId };
            // A device seen only on the broker so far has no registration row yet.
            if (device.Pk == 0)
            {
                var known = rows.FirstOrDefault(r => r.Model == "mobile.device" && r.Fields.Value<string>("device_id") == deviceId);
                device.Pk = pk ?? known?.Pk ?? nextId++;
            }
            device.User = user.Pk;
            device.Account = user.Account;
            if (Find("mobile.device", device.Pk) == null)
                fields["creation_at"] = fields["creation_at"] ?? Now();
            fields["device_id"] = deviceId;
            Put("mobile.device", device.Pk, fields, user.Account);
            return device;
        }

        /// <summary>
        /// A device that connects to the broker counts as one of its user's devices.
        /// </summary>
        public void DeviceConnected(string deviceId, BackEndUser user)
        {
            lock (sync)
            {
                if (!devices.TryGetValue(deviceId, out var device))
                    devices[deviceId] = device = new BackEndDevice { DeviceId = deviceId, Pk = 0 };
                device.User = user.Pk;
                device.Account = user.Account;
                SaveState();
            }
        }

        public void SaveDeviceRegistration(JObject message, BackEndUser user, string deviceId)
        {
            lock (sync)
            {
                var fields = (JObject)message["fields"] ?? new JObject();
                var pk = message["pk"]?.Type == JTokenType.Integer ? message.Value<int>("pk") : (int?)null;
                RegisterDevice(fields.Value<string>("device_id") ?? deviceId, pk, user, fields);
                SaveState();
            }
        }

        public List<BackEndDevice> OtherDevices(int account, string deviceId)
        {
            lock (sync)
                return devices.Values.Where(d => d.Account == account && d.DeviceId != deviceId).ToList();
        }

        /// <summary>
        /// Stores a MODEL_SAVE of a device. A new row (pk null) gets the next global id, unless its
        /// transaction_uuid was seen before, in which case it keeps the id given then.
        /// Returns the stored record and whether the transaction is a repeat.
        /// </summary>
        public (JObject Record, bool Repeated) SaveModel(JObject message, BackEndUser user)
        {
            lock (sync)
            {
                var model = message.Value<string>("model");
                var uuid = message.Value<string>("transaction_uuid");
                var fields = (JObject)message["fields"] ?? new JObject();
                var repeated = uuid != null && transactions.ContainsKey(uuid);
                int pk;
                if (repeated)
                    pk = transactions[uuid].Pk;
                else if (message["pk"] != null && message["pk"].Type != JTokenType.Null && int.TryParse(message["pk"].ToString(), out var given) && given > 0)
                    pk = given;
                else
                    pk = nextId++;

                var isNew = Find(model, pk) == null;
                var row = Put(model, pk, fields, user.Account);
                if (uuid != null)
                    transactions[uuid] = row;
                if (isNew && !repeated && FeedModels.Contains(model))
                    AddFeed(row, user);
                SaveState();
                return (Record(row, true), repeated);
            }
        }

        /// <summary>
        /// Stores a row as the back office does: a new one (pk null) gets the next global id, an
        /// existing one takes the fields given over its own; the time of the change is stamped.
        /// Returns the whole record and its account (null: every account).
        /// </summary>
        public (JObject Record, int? Account) Store(string model, int? pk, JObject fields)
        {
            lock (sync)
            {
                if (pk != null && Find(model, pk.Value) == null)
                    throw new ArgumentException("no " + model + " " + pk);
                fields["modification_timestamp"] = Now();
                var row = Put(model, pk ?? nextId++, fields, null);
                SaveState();
                return (Record(row, true), row.Account);
            }
        }

        /// <summary>
        /// The rows of a model that a device asks for again with MODEL_RESYNC: the one of the
        /// given global id, or all that its user gets for "*".
        /// </summary>
        public List<JObject> Resync(BackEndUser user, string model, string globalId)
        {
            lock (sync)
                return Visible(user).Where(r => r.Model == model && (globalId == "*" || r.Pk.ToString() == globalId))
                    .OrderBy(r => r.Pk).Select(r => Record(r, true)).ToList();
        }

        void AddFeed(BackEndRow row, BackEndUser user)
        {
            var profile = Find("common.userprofile", user.Pk).Fields;
            var name = row.Fields.Value<string>("brand_name") ?? row.Fields.Value<string>("name") ?? row.Fields.Value<string>("official_name") ?? row.Fields.Value<string>("description") ?? row.Fields.Value<string>("value");
            var noun = row.Model.Substring(row.Model.IndexOf('.') + 1);
            var item = new JObject {
                ["account"] = user.Account,
                ["user"] = user.Pk,
                ["feed_time"] = Now(),
                ["rendered"] = (profile.Value<string>("first_name") + " " + profile.Value<string>("last_name")).Trim() + " added the " + noun + (name == null ? "" : " " + name),
                ["is_private"] = false };
            var company = row.Model == "crm.company" ? row.Pk : row.Fields.Value<int?>("company");
            if (company != null)
            {
                item["label"] = "C";
                item["content_id"] = company;
            }
            feed.Add(item);
        }

        /// <summary>
        /// One wire record: pk, fields and, when asked, the model name.
        /// </summary>
        public static JObject Record(BackEndRow row, bool withModel)
        {
            var record = new JObject();
            if (withModel)
                record["model"] = row.Model;
            record["pk"] = row.Pk;
            record["fields"] = row.Fields.DeepClone();
            return record;
        }

        // What a user gets of the account: every row of the account or shared by all accounts,
        // less other users' own rows (those with a "user" field) and the device registrations.
        IEnumerable<BackEndRow> Visible(BackEndUser user)
        {
            return rows.Where(r => (r.Account == null || r.Account == user.Account)
                && r.Model != "mobile.device"
                && (r.Fields["user"] == null || r.Fields.Value<int>("user") == user.Pk));
        }

        static int Rank(string model)
        {
            var rank = Array.IndexOf(ModelOrder, model);
            return rank < 0 ? ModelOrder.Length : rank;
        }

        /// <summary>
        /// The gzip bundle: an "@model" line before each model's rows, one {"pk","fields"} line
        /// per row. A download without a Range gets a fresh bundle and starts the user's journal
        /// there; a resumed download gets the bytes of the bundle it started.
        /// </summary>
        public byte[] Bundle(BackEndUser user, bool resume)
        {
            lock (sync)
            {
                if (resume && bundles.TryGetValue(user.Pk, out var started))
                    return started;

                var text = new StringBuilder();
                foreach (var group in Visible(user).GroupBy(r => r.Model).OrderBy(g => Rank(g.Key)))
                {
                    text.Append('@').Append(group.Key).Append('\n');
                    foreach (var row in group.OrderBy(r => r.Pk))
                        text.Append(Record(row, false).ToString(Formatting.None)).Append('\n');
                }

                using (var buffer = new MemoryStream())
                {
                    using (var gzip = new GZipStream(buffer, CompressionLevel.Optimal))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text.ToString());
                        gzip.Write(bytes, 0, bytes.Length);
                    }
                    bundles[user.Pk] = buffer.ToArray();
                }
                bundleSeqs[user.Pk] = seq;
                return bundles[user.Pk];
            }
        }

        /// <summary>
        /// The journal: the rows changed since the user's last bundle, one
        /// {"model","pk","fields"} line each.
        /// </summary>
        public string Journal(BackEndUser user)
        {
            lock (sync)
            {
                bundleSeqs.TryGetValue(user.Pk, out var since);
                var text = new StringBuilder();
                foreach (var row in Visible(user).Where(r => r.Seq > since).OrderBy(r => r.Seq))
                    text.Append(Record(row, true).ToString(Formatting.None)).Append('\n');
                return text.ToString();
            }
        }

        /// <summary>
        /// The rows that are the user's own, for DEVICE_SPECIFIC_DATA_REQUEST.
        /// </summary>
        public List<JObject> UserRecords(BackEndUser user)
        {
            lock (sync)
                return Visible(user).Where(r => r.Fields["user"] != null).OrderBy(r => Rank(r.Model)).Select(r => Record(r, true)).ToList();
        }

        public JObject Settings
        {
            get { lock (sync) return (JObject)settings.DeepClone(); }
        }

        public JArray Feed(BackEndUser user, int limit, int offset, string label, int? contentId, bool selfOnly)
        {
            lock (sync)
            {
                var items = feed.Where(f => f.Value<int>("account") == user.Account
                        && (!f.Value<bool>("is_private") || f.Value<int>("user") == user.Pk)
                        && (!selfOnly || f.Value<int>("user") == user.Pk)
                        && (label == null || (f.Value<string>("label") == label && f.Value<int?>("content_id") == contentId)))
                    .OrderByDescending(f => DateTimeOffset.Parse(f.Value<string>("feed_time")))
                    .Skip(offset).Take(limit);
                var result = new JArray();
                foreach (var f in items)
                    result.Add(new JObject {
                        ["feed_time"] = f["feed_time"],
                        ["rendered"] = f["rendered"],
                        ["user_picture"] = Find("common.userprofile", f.Value<int>("user"))?.Fields["picture"],
                        ["is_private"] = f.Value<bool>("is_private") });
                return result;
            }
        }

        public void StoreLostMessage(JObject message, string deviceId)
        {
            lock (sync)
                lostMessages.Add(new JObject { ["device_id"] = deviceId, ["message"] = message });
        }

        /// <summary>
        /// Keeps a confirmation e-mail the app asked for; the stand-in sends no mail.
        /// </summary>
        public void QueueEmail(JObject message, string deviceId)
        {
            lock (sync)
                outbox.Add(new JObject { ["device_id"] = deviceId, ["message"] = message });
        }

        /// <summary>
        /// Creates an account with its first user, as the registration page does. Returns the
        /// new user's PIN, or null when the e-mail is taken.
        /// </summary>
        public string Register(string accountName, string firstName, string lastName, string email, string password)
        {
            lock (sync)
            {
                if (users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                    return null;
                var account = nextId++;
                Put("common.account", account, new JObject {
                    ["account_name"] = accountName, ["timezone_name"] = TimeZoneInfo.Local.Id, ["was_deleted"] = false,
                    ["allow_proposals_creation"] = true, ["require_pin"] = true, ["company_permission_enabled"] = false,
                    ["estimate_distance"] = true, ["achievements_enabled"] = true }, account);
                var pin = RandomNumberGenerator.GetInt32(10000).ToString("0000");
                var user = new BackEndUser {
                    Pk = nextId++, Account = account, Username = email.ToLowerInvariant(), Email = email.ToLowerInvariant(),
                    Password = password, Key = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant() };
                Put("common.userprofile", user.Pk, new JObject {
                    ["account"] = account, ["username"] = user.Username, ["email"] = user.Email,
                    ["first_name"] = firstName, ["last_name"] = lastName, ["pin_code"] = pin,
                    ["is_active"] = true, ["is_manager"] = true, ["blocked"] = false,
                    ["date_joined"] = Now(), ["modification_timestamp"] = Now(), ["was_deleted"] = false }, account);
                users.Add(user);
                SaveState();
                return pin;
            }
        }

        /// <summary>
        /// The shipped place nearest to a coordinate (great-circle distance).
        /// </summary>
        public JObject NearestPlace(double lat, double lng)
        {
            lock (sync)
                return places.OrderBy(p => Distance(lat, lng, p.Value<double>("lat"), p.Value<double>("lng"))).FirstOrDefault();
        }

        static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180;
            var a = Math.Pow(Math.Sin((lat2 - lat1) * rad / 2), 2)
                + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin((lng2 - lng1) * rad / 2), 2);
            return 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
