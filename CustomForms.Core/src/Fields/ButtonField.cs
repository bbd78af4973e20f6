using System;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// Button field that forwards clicks to subscribers: RaiseClicked invokes ClickedEvent, and the
    /// public Clicked event adds or removes handlers on it inside a lock.
    /// </summary>
    public class ButtonField : CustomField
    {
        public event EventHandler Clicked
        {
            add
            {
                lock (ClickedEvent)
                {
                    ClickedEvent += value;
                }
            }
            remove
            {
                lock (ClickedEvent)
                {
                    ClickedEvent -= value;
                }
            }
        }

        /// <summary>
        /// Starts with an empty delegate, so it is never null; both the lock target and
        /// RaiseClicked depend on this when no handlers are attached.
        /// </summary>
        protected event EventHandler ClickedEvent = delegate {};

        public ButtonField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
        }

        public void RaiseClicked()
        {
            ClickedEvent.Invoke(this, new EventArgs());
        }
    }
}
