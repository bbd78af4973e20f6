/*
 * Two-member enum in which Automatic, as zero, is the default value.
 */
namespace CustomForms.Core.Events
{
  public enum Actor
  {
    Automatic,
    Element
  }
}
