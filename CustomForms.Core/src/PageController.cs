/*
 * Runs one page of the form. It parses the page JSON, merges any stored media for the page into
 * its data, and validates it. Fields are created separately by CreateFields, and each field change
 * is copied into Data and then back into Context.Data under the page name. Validate rebuilds
 * Errors from the "required_fields" expressions first and the "validations" expressions second,
 * keyed by field name.
 */
namespace CustomForms.Core
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CustomForms.Core.Expressions;
    using CustomForms.Core.Fields;
    using Extensions;
    using System.Collections;

    public class PageController : IDisposable
    {
        public Context Context { get; private set; }
        protected JToken PageDefinition { get; set; }
        public List<CustomField> Fields { get; private set; }
        protected JToken FieldsJson { get; set; }
        protected List<KeyValuePair<string, Node>> Validations { get; set; }
        protected List<KeyValuePair<string, Node>> RequiredFields { get; set;}
        public List<KeyValuePair<string, string>> Errors { get; private set; }
        public string Name { get; private set; }
        public string Title { get; private set; }
        public JObject Data { get; private set; }
        public bool IsValid { get; private set; }

        public event EventHandler ValidationFailed;
        public event EventHandler FieldCreated;

        /// <summary>
        /// Data is Context.Data[Name] when that is an object, otherwise a new detached object.
        /// Validate runs before any field exists and before ValidationFailed can have a subscriber,
        /// so only Errors and IsValid record the result, and required-field errors carry the
        /// generic message.
        /// </summary>
        public PageController(Context context, string name, string formDefinition)
        {
            Context = context;
            PageDefinition = JObject.Parse(formDefinition);

            FieldsJson = PageDefinition["fields"];
            Title = PageDefinition.Value<string>("title");
            Name = name;

            Data = this.Context.Data[Name] as JObject ?? new JObject();

            var media = GetMedia();

            if (media != null)
            {
                Data.UpdateKey("media", media);
            }

            // Attaches Data to Context.Data only when it holds something, such as merged media. An
            // empty new page stays detached until its first field change.
            if (!Data.IsNullOrEmpty())
            {
                this.Context.Data.UpdateKey(Name, Data);
            }

            RequiredFields = Expression.ParseExpressions(context, PageDefinition["required_fields"]);
            Validations = Expression.ParseExpressions(context, PageDefinition["validations"]);
            Errors = new List<KeyValuePair<string, string>>();

			Fields = new List<CustomField>();

            Validate ();
        }

        /// <summary>
        /// Storing Data under the page name again makes a page whose Data started detached part of
        /// Context.Data.
        /// </summary>
        void OnFieldChanged(object sender, EventArgs args)
        {
            (sender as CustomField).Update(Data);

            this.Context.Data.UpdateKey(Name, Data);
        }

        /// <summary>
        /// Each call appends a new set of fields, so calling it twice duplicates every field. A
        /// field has already loaded its value before it is subscribed, so that first load does not
        /// pass through OnFieldChanged.
        /// </summary>
        public void CreateFields()
        {
            foreach (JToken field in FieldsJson)
            {
                var customField = CustomField.CreateField(this.Context, Name, field);

                customField.ValueChanged += OnFieldChanged;

                FieldCreated.Raise(customField, EventArgs.Empty);

                Fields.Add(customField);
            }
        }

        /// <summary>
        /// ValidationFailed fires after Errors is filled but before IsValid is updated, so handlers
        /// reading IsValid still see the previous result.
        /// </summary>
        public bool Validate()
        {
            Errors.Clear();

            ValidateRequired();

            ValidateFields();

            bool isValid = Errors.Count == 0;

            if (!isValid)
            {
                ValidationFailed.Raise(this, new EventArgs());
            }

            IsValid = isValid;

            return IsValid;
        }

        /// <summary>
        /// Returns null when the name has no required-field expression, since First throws
        /// InvalidOperationException on no match.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> ValidateRequiredField(string fieldName)
        {
            try
            {
                var required = RequiredFields.First( item => item.Key.Equals(fieldName) );

                return ValidateRequiredField (required);
            }
            catch (InvalidOperationException)
            {
                //field isn't in list
                return null;
            }
        }

        /// <summary>
        /// An error is added only when the expression evaluates to true and Data has no value under
        /// that key. The message names the matching field's label; when no created field matches,
        /// as during the constructor's validation, the generic text is used.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> ValidateRequiredField(KeyValuePair<string, Node> field)
        {
            List<KeyValuePair<string, string>> ret = new List<KeyValuePair<string, string>> ();

            //if field is required and has no value, add error
            if ((bool)field.Value.Evaluate(field.Key, Data) && Data[field.Key].IsNullOrEmpty())
            {
				var customField = Fields.FirstOrDefault(f => f.Name == field.Key);
				string message;

				if (customField != null)
				{
					message = $"O campo \"{customField.Label}\" é obrigatório";
				}
				else
				{
					message = "Campo obrigatório.";
				}

				ret.Add(new KeyValuePair<string, string>(field.Key, message));
            }

            return ret;
        }

        IEnumerable<KeyValuePair<string, string>> ValidateField(string fieldName)
        {
            try
            {
                var validation = Validations.First( item => item.Key.Equals(fieldName) );

                return ValidateField (validation);
            }
            catch (InvalidOperationException)
            {
                //field isn't in list
                return null;
            }
        }

        /// <summary>
        /// Each element of an IEnumerable result becomes one error keyed by the field name; a null
        /// or non-enumerable result adds none. A string is itself enumerable, so a string result
        /// yields one entry per character.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> ValidateField(KeyValuePair<string, Node> item)
        {
            List<KeyValuePair<string, string>> ret = new List<KeyValuePair<string, string>> ();

            //add an error for each message returned by the validation
            var result = item.Value.Evaluate(item.Key, Data) as IEnumerable;

            if (result != null)
            {
                foreach (var error in result)
                    ret.Add(new KeyValuePair<string, string>(item.Key, error.ToString()));
            }

            return ret;
        }

        void ValidateRequired ()
        {
            //if required fields is null, return
            if (RequiredFields == null)
                return;

            foreach (var field in RequiredFields)
            {
                var result = ValidateRequiredField(field);

                if (result != null)
                    Errors.AddRange(result);
            }
        }

        void ValidateFields ()
        {
            //if validations is null, return
            if (Validations == null)
                return;

            foreach (var item in Validations)
            {
                var result = ValidateField (item);

                if (result != null)
                    Errors.AddRange(result);
            }
        }

        /// <summary>
        /// For page "page1" this builds "media.page1", the same place where
        /// WorkflowController.UpdateData stores the page's media.
        /// </summary>
        JObject GetMedia ()
		{
			string path = $"{"media"}.{Name}";

			return Context.Data.SelectToken(path) as JObject;
		}

        public void Dispose()
        {
            foreach (var field in Fields)
            {
                field.ValueChanged -= OnFieldChanged;
                field.Dispose();
            }
        }
    }
}
