/*
 * Holds the fields of one modal dialog. Data comes from Context.Data at the modal's name, or is a
 * new detached object. Fields are created at once with the modal name as their page name, so each
 * loads its value from "<modal>.<field>". Field changes are written into Data only; unlike
 * PageController, nothing here stores Data back into Context.Data.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using CustomForms.Core.Fields;
using System;
using CustomForms.Core.Extensions;

namespace CustomForms.Core
{
    public class ModalController : IDisposable
    {
        public Context Context { get; private set; }
        public string Name { get; private set; }
        protected JToken FieldsJson { get; set; }
        public List<CustomField> Fields { get; private set; }
        public JObject Data { get; private set; }

        public ModalController(Context context, string name, JToken modalDefinition)
        {
            Name = name;
            Context = context;

            Data = this.Context.Data.SelectToken(name) as JObject ?? new JObject();

            FieldsJson = modalDefinition ["fields"];

            Fields = new List<CustomField>();

            CreateFields ();
        }

        void OnFieldChanged(object sender, EventArgs args)
        {
            (sender as CustomField).Update(Data);
        }

        /// <summary>
        /// Requires a "fields" entry in the modal definition, because a null token cannot be
        /// enumerated.
        /// </summary>
        void CreateFields()
        {
            foreach (JToken field in FieldsJson)
            {
                var customField = CustomField.CreateField(this.Context, Name, field);

                customField.ValueChanged += OnFieldChanged;

                Fields.Add(customField);
            }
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
