using System;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Xunit;

namespace Ixnovik.Tests.DataModel
{
    /// <summary>
    /// The app's database in a temp folder: the file store and messenger registered as the app's
    /// setup does, and every table created. The connection is process-wide, so it is made once.
    /// </summary>
    public class Database
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ixnovik-tests-" + Guid.NewGuid().ToString("N"));
        static readonly object Gate = new object();
        static bool ready;

        public Database()
        {
            lock (Gate)
            {
                if (ready) return;
                Directory.CreateDirectory(Folder);
                Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore(Folder));
                Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
                using (var db = IxnovikDatabase.GetConnection())
                {
                    db.CreateTable<PublishingMessagesQueue>();
                    foreach (var type in typeof(BaseModel).Assembly.GetTypes().Where(t => typeof(IDualPrimaryKey).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t != typeof(Device)))
                        typeof(IxnovikDatabase).GetMethod("CreateTable").MakeGenericMethod(type).Invoke(db, null);
                }
                ready = true;
            }
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<Database> { }
}
