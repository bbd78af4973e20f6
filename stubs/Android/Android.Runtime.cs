// Stands in for Android.Runtime (Mono.Android): the Java object interface, JavaCast, JNI handle ownership, [GeneratedEnum] and the resource id manager.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    /// <summary>A .NET object handed where a Java object is expected.</summary>
    public sealed class JavaObject : Java.Lang.Object
    {
        public JavaObject(object inst)
        {
            Instance = inst;
        }

        public object Instance { get; private set; }

        public override string ToString()
        {
            return Instance == null ? "null" : Instance.ToString();
        }
    }

    public static class Extensions
    {
        /// <summary>No Java peers here: the object is the instance of the type asked for.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null)
            {
                return null;
            }
            var result = instance as TResult;
            if (result == null)
            {
                throw new InvalidCastException(instance.GetType().FullName + " is not " + typeof(TResult).FullName);
            }
            return result;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Resource ids are plain constants here: a library's ids need no update at start.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
