/*
 * Collects the string keys used to look up parts of a form definition and its data. They fall into
 * groups: form identity, sections, field lists, the page title and workflow markers.
 */
namespace CustomForms.Core.Constants
{
  public abstract class CustomFormKeys
  {
    public const string FORM_DEFINITION = "formDefinition";
    public const string FORM_ID = "formId";
    public const string FORM_NAME = "formName";
    public const string FORM_IDENTIFICATION = "formIdentification";

    public const string PAGES = "pages";
    public const string WORKFLOW = "workflow";
    public const string CONTEXT = "context";
    public const string TEMPORARY = "temporary";
    public const string MODALS = "modals";

    public const string FIELDS = "fields";
    public const string VALIDATIONS = "validations";
    public const string REQUIRED_FIELDS = "required_fields";

    public const string PAGE_TITLE = "title";

    /// <summary>
    /// Begins with '#', a prefix Node.IsVariable accepts; END_WORKFLOW does not.
    /// </summary>
    public const string START_WORKFLOW = "#start";
    public const string END_WORKFLOW = "end";
    public const string LAST_PAGE = "#last_page";
    public const string MEDIA = "media";
  }
}
