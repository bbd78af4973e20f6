using System;
using System.IO;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Shared;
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
                IxnovikInfo.CreateDatabase();
                ready = true;
            }
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<Database> { }
}
