/*
 * Parses the whole form JSON once and exposes its sections. When "context" or "context.temporary"
 * is missing, Data and TempData fall back to new empty objects that are not attached to the parsed
 * tree. Pages, Workflow and Modals are null when absent.
 */
namespace CustomForms.Core
{
    using Newtonsoft.Json.Linq;

    public class Context
    {
        protected JObject FormDefinition { get; set; }
        public JObject Data { get; private set; }
        public JObject TempData { get; private set; }
        public JToken Pages { get; private set; }
        public JToken Workflow { get; private set; }
        public JToken Modals { get; private set; }

        public Context(string formDefinition)
        {
            FormDefinition = JObject.Parse(formDefinition);

            Data = FormDefinition["context"] as JObject ?? new JObject();
            TempData = Data["temporary"] as JObject ?? new JObject();

            Pages = FormDefinition["pages"];
            Workflow = FormDefinition["workflow"];
            Modals = FormDefinition["modals"];
        }
    }
}
