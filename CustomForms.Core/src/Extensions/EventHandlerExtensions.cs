namespace CustomForms.Core.Extensions
{
    using System;
    using CustomForms.Core.Events;


    //extensions to null check and raise Handle Type event
    public static class EventHandlerExtensions
    {
        //extension for handlers with args
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
        {
            // handler is a parameter copy, so an unsubscribe after the null check cannot make the
            // call fail.
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        //extension for handlers without args
        public static void Raise(this EventHandler handler, object sender, EventArgs args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        //extensions for event handles
        public static void Raise(this ValueChangedHandler handler, object sender, ValueChangedArgs args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
