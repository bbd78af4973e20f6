// Stand-in for MvvmCross 3's Cirrious.CrossCore: the static Mvx entry point (IoC and tracing),
// the trace levels, the main-thread dispatcher contract and the framework's exception types.
using System;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;

namespace Cirrious.CrossCore
{
    public static class Mvx
    {
        public static T Resolve<T>() where T : class
        {
            return (T)MvxSimpleIoCContainer.Instance.Resolve(typeof(T));
        }

        public static object Resolve(Type type)
        {
            return MvxSimpleIoCContainer.Instance.Resolve(type);
        }

        public static T GetSingleton<T>() where T : class
        {
            return Resolve<T>();
        }

        public static bool CanResolve<T>() where T : class
        {
            return MvxSimpleIoCContainer.Instance.CanResolve(typeof(T));
        }

        public static bool TryResolve<T>(out T resolved) where T : class
        {
            object value;
            var found = MvxSimpleIoCContainer.Instance.TryResolve(typeof(T), out value);
            resolved = (T)value;
            return found;
        }

        public static void RegisterSingleton<TInterface>(TInterface service) where TInterface : class
        {
            MvxSimpleIoCContainer.Instance.RegisterSingleton(typeof(TInterface), service);
        }

        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            MvxSimpleIoCContainer.Instance.RegisterSingleton(typeof(TInterface), () => constructor());
        }

        public static void ConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            RegisterSingleton<TInterface>((TInterface)IocConstruct(typeof(TType)));
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            MvxSimpleIoCContainer.Instance.RegisterSingleton(typeof(TInterface), () => IocConstruct(typeof(TType)));
        }

        public static void RegisterType<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            MvxSimpleIoCContainer.Instance.RegisterType(typeof(TInterface), typeof(TType));
        }

        public static T IocConstruct<T>() where T : class
        {
            return (T)IocConstruct(typeof(T));
        }

        public static object IocConstruct(Type type)
        {
            return MvxSimpleIoCContainer.Instance.IoCConstruct(type);
        }

        public static void Trace(string message, params object[] args)
        {
            Trace(MvxTraceLevel.Diagnostic, message, args);
        }

        public static void Trace(MvxTraceLevel level, string message, params object[] args)
        {
            // A message without arguments is written as it is, so braces in it (JSON) stay text.
            var text = args == null || args.Length == 0 ? message : string.Format(message, args);
            // This stub writes each trace straight to the console with an "mvx:" prefix and the
            // level, and errors go to standard error; MvvmCross instead hands traces to the
            // registered IMvxTrace.
            var line = "mvx:" + level + ": " + text;
            if (level == MvxTraceLevel.Error)
                Console.Error.WriteLine(line);
            else
                Console.WriteLine(line);
        }

        public static void Warning(string message, params object[] args)
        {
            Trace(MvxTraceLevel.Warning, message, args);
        }

        public static void Error(string message, params object[] args)
        {
            Trace(MvxTraceLevel.Error, message, args);
        }
    }
}

namespace Cirrious.CrossCore.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error
    }
}

namespace Cirrious.CrossCore.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }
}

namespace Cirrious.CrossCore.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message) : base(message)
        {
        }

        public MvxException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message) : base(message)
        {
        }
    }
}
