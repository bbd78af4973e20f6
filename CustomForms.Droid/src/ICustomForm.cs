using System;

namespace CustomForms.Droid
{
    /// <summary>
    /// The form activity as the app registers it; Stopped is raised once the form is destroyed.
    /// </summary>
    public interface ICustomForm
    {
        event EventHandler Stopped;
    }
}
