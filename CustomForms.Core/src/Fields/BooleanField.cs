using System;
using Newtonsoft.Json.Linq;
using CustomForms.Core.Extensions;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// Base for on/off fields that reads the stored value as a bool: the getter applies
    /// Convert.ToBoolean to the base Value and treats values that cannot be converted, such as
    /// "yes", as false.
    /// </summary>
    public abstract class BooleanField : CustomField
    {
        public BooleanField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
        }

        public new bool Value 
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(base.Value);
                }
                catch(Exception)
                {
                    return false;
                }
            }

            set 
            {
                base.Value = value;
            }
        }
    }
}
