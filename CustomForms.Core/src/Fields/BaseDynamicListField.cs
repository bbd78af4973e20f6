namespace CustomForms.Core.Fields
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;
    using CustomForms.Core.Abstractions;
    using CustomForms.Core.Extensions;
    using CustomForms.Core.Events;

    /// <summary>
    /// List field whose items arrive at runtime through Source. Assigning Source re-selects the
    /// item equal to the current Value and raises DataChangedEvent. Assigning SelectedIndex stores
    /// the chosen item's Id as the field value when that item is an IDataModelField. The two
    /// properties keep each other in step through Value.
    /// </summary>
    public abstract class BaseDynamicListField : CustomField
    {
        protected event EventHandler DataChangedEvent;

        private int selectedIndex;
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                selectedIndex = value;

                if (Source == null)
                    return;

                // Items that are not IDataModelField move the index without changing Value;
                // ElementAt throws when the index lies outside Source.
                if (!(Source.ElementAt(selectedIndex) is IDataModelField field))
                    return;

                UpdateValue(field.Id, Actor.Element);
            }
        }

        /// <summary>
        /// Null while Source is unset; throws when the stored index lies outside Source.
        /// </summary>
        public object SelectedItem => Source?.ElementAt(selectedIndex);

        private IEnumerable<object> _source;
        public IEnumerable<object> Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
                if (Value != null) UpdateSelectedIndex();
                // Raised on every assignment, even when the same sequence is assigned again.
                DataChangedEvent.Raise(this, new System.EventArgs());
            }
        }

        public BaseDynamicListField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
            UpdateSelectedIndex();
        }

        private void UpdateSelectedIndex()
        {
            if (Value != null && Source != null)
            {
                // Takes the first item whose Equals accepts Value; e.g. Value 7 in [3, 7, 7]
                // selects index 1. With no match, the index is left as it was.
                var tuple = Source.Select((Item, Index) => new { Item = Item, Index = Index })
                                  .FirstOrDefault(item => item.Item.Equals(Value));

                if (tuple != null)
                    SelectedIndex = tuple.Index;
            }
        }
    }
}
