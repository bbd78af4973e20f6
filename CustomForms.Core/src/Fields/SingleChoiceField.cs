/*
 * Choice field that exposes the position of its current value among Values.
 */
namespace CustomForms.Core.Fields
{
    using Newtonsoft.Json.Linq;

    public class SingleChoiceField : BaseChoiceField
    {
        /// <summary>
        /// Falls back to 0, the first option, when IndexOf does not find Value.
        /// </summary>
        public int SelectedIndex
        {
            get 
            {
                var index = Values.IndexOf(Value);

                return index >= 0 ? index : 0;
            }
        }

		public SingleChoiceField (Context context, string pageName, JToken fieldDefinition) : base (context, pageName, fieldDefinition)
		{
		}
    }
}
