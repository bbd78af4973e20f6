namespace CustomForms.Core.Constants
{
  /// <summary>
  /// Determines the type of the text input field.
  /// </summary>
  public enum TextInputType
  {
    /// <summary>
    /// Displays a integer field.
    /// </summary>
    Integer, 
    /// <summary>
    /// Displays a numeric value.
    /// </summary>
    Numeric, 
    /// <summary>
    /// Displays a field with input being obstruced, replacing the actual character with another, most commonly: *
    /// </summary>
    Password, 
    /// <summary>
    /// Displays an email field.
    /// </summary>
    Email, 
    /// <summary>
    /// Displays a multiple-line field
    /// </summary>
    Multiline, 
    /// <summary>
    /// Displays an open text field.
    /// </summary>
    Text
  };
}
