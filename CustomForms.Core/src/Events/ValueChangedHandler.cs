/*
 * Callback shape for value changes: the sender plus a ValueChangedArgs.
 */
namespace CustomForms.Core.Events
{
  public delegate void ValueChangedHandler(object sender, ValueChangedArgs args);
}
