using CustomForms.Core.Extensions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// Field that hosts a modal: the definition's "content" names an entry in Context.Modals, from
    /// which a ModalController is built under the name &lt;page&gt;.&lt;field&gt;. Dispose releases
    /// that modal before the field itself.
    /// </summary>
    public class ModalField : CustomField
    {
        public ModalController Modal { get; private set; }
        public string ModalName { get; private set; }

        public ModalField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
            ModalName = fieldDefinition["content"].ToString();
            var sourceData = Context.Modals[ModalName];
            var theName = $"{pageName}.{Name}";
            Modal = new ModalController(Context, theName, sourceData);
        }

        public override void Dispose()
        {
            Modal.Dispose();
            base.Dispose();
        }
    }
}
