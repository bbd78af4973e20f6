/*
 * One entry of the workflow's page menu: a running Id from 0 in workflow order, the page name and
 * its title.
 */
namespace CustomForms.Core
{
    public class PageMenuItem
    {
        public int Id { get; private set; }
        public string PageName { get; private set; }
        public string Label { get; private set; }

        public PageMenuItem(int id, string pageName, string label)
        {
            PageName = pageName;
            Label = label;

            Id = id;
        }
    }
}
