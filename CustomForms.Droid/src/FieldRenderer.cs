/*
 * Abstract bridge between a CustomField and its Android views. The constructor builds the root
 * view, then the input element, then subscribes to the field's ValueChanged and applies the
 * read-only rule, so subclasses must have Element set by the end of CreateElement. User edits go
 * through OnElementChanged into Field.UpdateValue, tagged as coming from the element. Dispose
 * removes the field subscription.
 */
using System;
using CustomForms.Core.Fields;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using Android.Support.V7.Widget;
using Android.Support.V7.App;
using CustomForms.Core.Events;
using TaskStackBuilder = Android.Support.V4.App.TaskStackBuilder;
using Android.Support.V4.Widget;
using Android.Runtime;
using Android.Content.Res;
using Newtonsoft.Json.Linq;

namespace CustomForms.Droid
{
	public abstract class FieldRenderer : Java.Lang.Object
	{
        protected abstract void CreateElement();

        public Context Context { get; private set; }
        public View RootElement { get; protected set; }
        public virtual View Element { get; protected set; }
        public CustomField Field { get; private set; }
        public string Name => Field.Name;
        public string Label => Field.Label;

        /// <summary>
        /// By default reads and writes straight through to the field; subclasses may override it to
        /// read from their view.
        /// </summary>
        public virtual Object Value {
            get { return Field.Value; }
            protected set { Field.Value = value; }
        }

        /// <summary>
        /// The virtual Create methods run here, before the subclass constructor body, so subclasses
        /// add child views only afterwards.
        /// </summary>
        public FieldRenderer(Context context, CustomField field)
		{
            Field = field;
            Context = context;
            CreateRootElement();
            CreateElement();
            Field.ValueChanged += OnFieldChanged;
            SetReadOnly();
        }

        public virtual void OnElementChanged(object sender, EventArgs args)
        {
            // Actor.Element marks the update as coming from the UI.
            Field.UpdateValue(Value, CustomForms.Core.Events.Actor.Element);
        }

        public virtual void OnFieldChanged(object sender, ValueChangedArgs args)
        {
        }

        public void SetReadOnly()
        {
            // The field's ReadOnly rule is evaluated against its name and the context data and
            // must yield a bool; a true result disables Element.
            Element.Enabled = !(bool)Field.ReadOnly.Evaluate(Field.Name, Field.Context.Data);
        }

        protected virtual void CreateRootElement()
        {
            var root = new LinearLayout(Context);
            root.Orientation = Orientation.Vertical;
            RootElement = root;
        }

        internal virtual void OnPause()
        { }

        protected override void Dispose(bool disposing)
        {
            // Removes the constructor's subscription so the field no longer calls this renderer.
            Field.ValueChanged -= OnFieldChanged;
            base.Dispose(disposing);
        }
    }
}
