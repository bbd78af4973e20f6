/*
 * Lists the type names a field can carry as string constants, so code can compare a field's type
 * against fixed values. The abstract class holds no instance state.
 */
namespace CustomForms.Core.Constants
{
  /// <summary>
  /// Field type container for all fields that are defined in the element system.
  /// </summary>
  public abstract class FieldType
  {
    public const string TEXT = "text";
    public const string EMAIL = "email";
    public const string BOOLEAN = "boolean";
    public const string CHECKBOX = "checkbox";
    public const string DROPDOWN = "dropdown";
    public const string TIMER = "timer";
    public const string MESSAGE = "message";
    /// <summary>
    /// Multi-word type names use lower-case hyphenated spelling, unlike the underscore-separated
    /// keys in CustomFormKeys.
    /// </summary>
    public const string SINGLE_CHOICE = "single-choice";
    public const string MULTIPLE_CHOICE = "multiple-choice";
    public const string OPPORTUNITY_LIST = "opportunity-list";
    public const string RATING = "rating";
    public const string DATE = "date";
    public const string TIME = "time";
    public const string DATETIME = "datetime";
    public const string BUTTON = "button";
    public const string PHOTO = "photo";
    public const string SIGNATURE = "signature";
    public const string VIDEO = "video";
    public const string AUDIO = "audio";
    public const string MODAL = "modal";

  }
}
