// Stands in for Android.App (Mono.Android): the application.
using System;
using Android.Content;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Context current;

        public Application()
        {
            if (current == null || current is DefaultApplication)
            {
                current = this;
            }
        }

        /// <summary>The application's context: the last Application created, or a plain one.</summary>
        public static Context Context
        {
            get { return current ?? (current = new DefaultApplication()); }
            set { current = value; }
        }

        public virtual void OnCreate()
        {
        }

        class DefaultApplication : Application
        {
        }
    }
}
