/*
 * Opens a CustomForm activity on a two-page JSON definition. It checks that each field on the
 * first page gets the renderer for its type and that advancing moves the workflow to the notes
 * page. Text entered before advancing must read back when the same form id is opened again, while
 * a different id starts without it. The saved file is named after the form id in the activity's
 * files folder and is deleted at the end.
 */
using System.IO;
using Android.Content;
using CustomForms.Droid;
using Xunit;

namespace Ixnovik.Tests.CustomFormsDroid
{
    public class FormActivityTests
    {
        const string Definition = @"{
          'workflow': { '#start': '#visit', 'visit': '#notes', 'notes': 'end' },
          'pages': {
            'visit': { 'title': 'Visit', 'fields': [
              { 'name': 'outcome', 'type': 'single-choice', 'label': 'Outcome',
                'options': [ { 'option': 'Sale', 'value': 'sale' }, { 'option': 'None', 'value': 'none' } ] },
              { 'name': 'contacted', 'type': 'boolean', 'label': 'Contacted' },
              { 'name': 'mood', 'type': 'rating', 'label': 'Mood' },
              { 'name': 'remark', 'type': 'text', 'label': 'Remark' } ] },
            'notes': { 'title': 'Notes', 'fields': [ { 'name': 'text', 'type': 'text', 'label': 'Notes' } ] }
          }
        }";

        /// <summary>
        /// Passes the form id and definition as intent extras, then runs the activity's create step
        /// with no saved state.
        /// </summary>
        static CustomForm Open(string id)
        {
            var form = new CustomForm { Intent = new Intent().PutExtra("formIdentification", id).PutExtra("formDefinition", Definition) };
            form.PerformCreate(null);
            return form;
        }

        [Fact]
        public void Form_renders_each_field_by_its_type_and_resumes_from_the_data_saved_on_advance()
        {
            CustomForm.Initialize();
            // A random suffix keeps this run's saved data apart from any file left by an earlier
            // run.
            var id = "visit-" + Path.GetRandomFileName();

            var form = Open(id);
            var page = (CustomPage)form.FragmentManager.FindFragmentById(Resource.Id.fragment_area);
            Assert.IsType<SingleChoiceFieldRenderer>(page["outcome"]);
            Assert.IsType<SwitchFieldRenderer>(page["contacted"]);
            Assert.IsType<RatingFieldRenderer>(page["mood"]);
            Assert.IsType<TextFieldRenderer>(page["remark"]);

            ((global::Android.Widget.TextView)page["remark"].Element).Text = "call back on Monday";
            form.Controller.Next();
            Assert.Equal("notes", form.Controller.CurrentPage.Name);

            var resumed = Open(id);
            Assert.Equal("call back on Monday", (string)resumed.Controller.Context.Data["visit"]["remark"]);
            Assert.Null(Open(id + "-other").Controller.Context.Data["visit"]?["remark"]);
            File.Delete(Path.Combine(form.FilesDir.Path, id + ".json"));
        }
    }
}
