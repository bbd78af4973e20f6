namespace CustomForms.Core.Fields
{
    using Newtonsoft.Json.Linq;
    using CustomForms.Core.Abstractions;

    /// <summary>
    /// Dynamic list field with no members of its own; selection and Source handling come from
    /// BaseDynamicListField.
    /// </summary>
    public class OpportunityListField : BaseDynamicListField
    {
        public OpportunityListField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
        }
    }
}
