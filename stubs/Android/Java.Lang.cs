// Stands in for Java.Lang (Mono.Android): the Java object base and the few java.lang types called.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public IntPtr Handle { get { return IntPtr.Zero; } }

        public virtual void Dispose()
        {
        }
    }
}
