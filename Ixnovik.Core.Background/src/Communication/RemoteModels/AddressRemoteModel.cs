/*
 * Maps Address records with the generic RemoteModel behaviour; the Deserialize override returns
 * the base result unchanged.
 */
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    public class AddressRemoteModel : RemoteModel<Address>
    {
        public AddressRemoteModel(string remoteResourceName) : base(remoteResourceName)
        {
        }

        public override object Deserialize(JObject json)
        {
            return base.Deserialize(json);
        }
    }
}
