using System;
using Newtonsoft.Json.Linq;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
	public class KeepAliveInfoRemoteModel : RemoteModel<KeepAliveInfo>
	{
		public KeepAliveInfoRemoteModel(string remoteResourceName) : base(remoteResourceName)
		{
			SkipInitialSync = true;
			ExpectsPublishResponse = false;
		}

		public override JObject Serialize(object obj)
		{
			if (obj is KeepAliveInfo)
			{
				FixSerializingObject ((KeepAliveInfo)obj);
				return base.Serialize (obj);
			}
			throw new ArgumentException();
		}

		/// <summary>
		/// This changes the caller's object. Timing is relabelled as UTC without shifting its
		/// value, so it must already hold UTC time.
		/// </summary>
		private void FixSerializingObject(KeepAliveInfo k)
		{
			// KeepAliveInfo's datetime is supposed to be in UTC, but its Kind is local,
			// so we fix it ourselves
			k.Timing = DateTime.SpecifyKind(k.Timing, DateTimeKind.Utc);
		}
	}
}
