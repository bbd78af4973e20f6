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

        static CustomForm Open(string id)
        {
            var form = new CustomForm { Intent = new Intent().PutExtra("formIdentification", id).PutExtra("formDefinition", Definition) };
            form.PerformCreate(null);
            return form;
        }

        [Fact]
        public void Form_renders_each_field_by_its_type_and_resumes_from_the_data_saved_on_advance()
        {
            Context.DataDirectory = Path.Combine(Path.GetTempPath(), "ixnovik-forms-" + Path.GetRandomFileName());
            CustomForm.Initialize();

            var form = Open("visit-1");
            var page = (CustomPage)form.FragmentManager.FindFragmentById(Resource.Id.fragment_area);
            Assert.IsType<SingleChoiceFieldRenderer>(page["outcome"]);
            Assert.IsType<SwitchFieldRenderer>(page["contacted"]);
            Assert.IsType<RatingFieldRenderer>(page["mood"]);
            Assert.IsType<TextFieldRenderer>(page["remark"]);

            ((Android.Widget.TextView)page["remark"].Element).Text = "call back on Monday";
            form.Controller.Next();
            Assert.Equal("notes", form.Controller.CurrentPage.Name);

            var resumed = Open("visit-1");
            Assert.Equal("call back on Monday", (string)resumed.Controller.Context.Data["visit"]["remark"]);
            Assert.Null(Open("visit-2").Controller.Context.Data["visit"]?["remark"]);
        }
    }
}
