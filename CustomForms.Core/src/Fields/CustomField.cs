/*
 * Base class and factory for form fields. CreateField picks a subclass from the definition's
 * "type". The constructor reads name and label, builds the ReadOnly node, and loads the starting
 * value from Context.Data at "page.field", or else from the "initial" expression. Later changes go
 * through UpdateValue, which raises ValueChanged; page and modal controllers subscribe to it and
 * answer by calling Update to copy Value into their own data object.
 */
namespace CustomForms.Core.Fields
{
    using Newtonsoft.Json.Linq;
    using CustomForms.Core.Events;
    using CustomForms.Core.Expressions;
    using System;
    using CustomForms.Core.Extensions;

    public abstract class CustomField : IDisposable
    {
        protected JToken FieldDefinition { get; set; }
        protected Actor Source { get; set; }

        public Context Context { get; private set; }
        public string PageName { get; private set; }
        public string Name { get; private set; }
        public string Label { get; protected set; }
		public Node ReadOnly { get; private set; }

        private object val;
		public object Value
		{
			get
			{
                return val;
			}
			set {
				val = value;
			}
		}

        public event ValueChangedHandler ValueChanged;

        /// <summary>
        /// ParseReadOnly runs before LoadData. Both run inside the base constructor, so an
        /// overriding LoadData executes before the derived constructor body and cannot rely on
        /// state that body sets.
        /// </summary>
        public CustomField (Context context, string pageName, JToken fieldDefinition)
        {
            Context = context;
            FieldDefinition = fieldDefinition;
            Name = fieldDefinition.Value<string>("name");
            Label = fieldDefinition.Value<string>("label");
            PageName = pageName;
            ParseReadOnly ();

            LoadData (pageName);
        }

		/// <summary>
		/// Case labels match exactly, so a missing type or one such as "Text" falls through to a
		/// plain TextField.
		/// </summary>
		public static CustomField CreateField (Context context, string pageName, JToken fieldDefinition)
		{
			var type = fieldDefinition.Value<string>("type");

			switch (type)
			{
			case "text":
				return new TextField (context, pageName, fieldDefinition);
			case "email":
				return new EmailField (context, pageName, fieldDefinition);
			case "boolean":
				return new SwitchField (context, pageName, fieldDefinition);
			case "checkbox":
				return new CheckboxField (context, pageName, fieldDefinition);
			case "timer":
				return new TimerField (context, pageName, fieldDefinition);
			case "message":
				return new MessageField (context, pageName, fieldDefinition);
			case "rating":
				return new RatingField (context, pageName, fieldDefinition);
			case "dropdown":
				return new DropdownField (context, pageName, fieldDefinition);
			case "single-choice":
				return new SingleChoiceField (context, pageName, fieldDefinition);
			case "multiple-choice":
				return new MultipleChoiceField (context, pageName, fieldDefinition);
			case "date":
				return new DateField (context, pageName, fieldDefinition);
			case "time":
                return new TimeField (context, pageName, fieldDefinition);
			case "datetime":
                return new DateTimeField (context, pageName, fieldDefinition);
			case "button":
				return new ButtonField (context, pageName, fieldDefinition);
			case "photo":
                return new PhotoField (context, pageName, fieldDefinition);
			case "signature":
                return new SignatureField (context, pageName, fieldDefinition);
			case "video":
                return new VideoField (context, pageName, fieldDefinition);
			case "audio":
                return new AudioField (context, pageName, fieldDefinition);
			case "opportunity-list":
                return new OpportunityListField (context, pageName, fieldDefinition);
            case "modal":
                return new ModalField (context, pageName, fieldDefinition);
			}

			return new TextField (context, pageName, fieldDefinition);
		}

        protected void OnValueChanged(ValueChangedArgs args)
        {
            ValueChanged.Raise (this, args);
        }

        public virtual void Update (JObject data)
        {
            data.UpdateKey (Name, Value);
        }

        /// <summary>
        /// Sets the backing field and raises ValueChanged with the given actor. The Value setter
        /// raises nothing, so only changes made here reach the containing page's data.
        /// </summary>
        public virtual void UpdateValue (object value, Actor actor)
        {
            this.val = value;

            OnValueChanged (new ValueChangedArgs (actor));
        }

        /// <summary>
        /// Keeps per-page scratch values under the page name. Both assignments matter: a page
        /// object created here is not yet inside TempData, and TempData itself is a detached new
        /// object when the JSON had no "temporary" entry, so reassigning Data["temporary"] puts the
        /// values into Context.Data.
        /// </summary>
        protected virtual void UpdateTemporary (object value)
        {
            var data = this.Context.TempData[PageName] as JObject ?? new JObject ();

            data.UpdateKey (Name, value);

            this.Context.TempData[PageName] = data;
            this.Context.Data["temporary"] = this.Context.TempData;
        }

        /// <summary>
        /// A stored value wins over the "initial" expression. For page "p1" and field "age",
        /// Context.Data.p1.age is read first, and only when it is absent is the initial node
        /// evaluated with the path "p1.age"; with neither, the value is null.
        /// </summary>
        protected virtual void LoadData(string pageName)
        {
            var temporary = FieldDefinition.SelectToken("initial");
            Node node = null;

            if (temporary != null)
            {
                node = Factory.CreateNode(this.Context, temporary);
            }

            var path = $"{pageName}.{Name}";

            var data = GetData(path);

            if (data != null)
            {
                this.val = data.ToObject<object>();
            }
            else
            {
                this.val = node != null ? node.Evaluate(path, this.Context.Data) : null;
            }

            // When run from the constructor, this raise comes before PageController or
            // ModalController subscribe, so it does not copy the loaded value into their data.
            UpdateValue(this.val, Actor.Automatic);
        }

        protected JToken GetData (string path)
        {
            return this.Context.Data.SelectToken (path);
        }

        protected virtual JToken GetTemporaryData(string path)
        {
            return Context.TempData.SelectToken(path);
        }

        /// <summary>
        /// Without a "readonly" entry the field gets a literal false node instead of none;
        /// otherwise Factory builds the node the entry describes.
        /// </summary>
        void ParseReadOnly ()
        {
            var temporary = FieldDefinition.SelectToken("readonly");

            if (temporary == null)
            {
                temporary = JToken.FromObject(false);

                this.ReadOnly = new BooleanLiteral(Context, temporary);

                return;
            }

            this.ReadOnly = Factory.CreateNode(this.Context, temporary);
        }

        public virtual void Dispose()
        {
        }
    }
}
