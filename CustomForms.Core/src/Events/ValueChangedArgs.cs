/*
 * Event data for a field value change, carrying the Actor that caused it.
 */
namespace CustomForms.Core.Events
{
    using System;

    public class ValueChangedArgs : EventArgs
    {
        public Actor Actor { get; private set; }

        public ValueChangedArgs(Actor actor)
        {
            this.Actor = actor;
        }
    }
}
