// Stand-in for MvvmCross 3's Cirrious.CrossCore.IoC: a container of singletons, lazy singletons and
// types with constructor injection, and the CreatableTypes().EndingWith().AsInterfaces()
// .RegisterAsLazySingleton() registration chain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.CrossCore.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve(Type type);
        bool TryResolve(Type type, out object resolved);
        object Resolve(Type type);
        void RegisterSingleton(Type type, object instance);
        void RegisterSingleton(Type type, Func<object> constructor);
        void RegisterType(Type type, Type implementation);
        object IoCConstruct(Type type);
    }

    public class MvxSimpleIoCContainer : IMvxIoCProvider
    {
        private static readonly object InstanceLock = new object();
        private static IMvxIoCProvider instance;

        private readonly object registryLock = new object();
        private readonly Dictionary<Type, Func<object>> resolvers = new Dictionary<Type, Func<object>>();

        public static IMvxIoCProvider Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    // Here the first read builds a container, while in MvvmCross, Instance stays
                    // null until a container has been constructed.
                    return instance ?? (instance = new MvxSimpleIoCContainer());
                }
            }
        }

        /// <summary>
        /// Starts over with an empty container; a setup calls this before registering anything.
        /// </summary>
        public static IMvxIoCProvider Initialize()
        {
            lock (InstanceLock)
            {
                instance = new MvxSimpleIoCContainer();
                return instance;
            }
        }

        public bool CanResolve(Type type)
        {
            lock (registryLock)
            {
                return resolvers.ContainsKey(type);
            }
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (registryLock)
            {
                resolvers.TryGetValue(type, out resolver);
            }
            resolved = resolver == null ? null : resolver();
            return resolver != null;
        }

        public object Resolve(Type type)
        {
            object resolved;
            if (!TryResolve(type, out resolved))
                throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
            return resolved;
        }

        public void RegisterSingleton(Type type, object instance)
        {
            Set(type, () => instance);
        }

        public void RegisterSingleton(Type type, Func<object> constructor)
        {
            var lazy = new Lazy<object>(constructor, true);
            Set(type, () => lazy.Value);
        }

        public void RegisterType(Type type, Type implementation)
        {
            Set(type, () => IoCConstruct(implementation));
        }

        public object IoCConstruct(Type type)
        {
            // MvvmCross 3's container takes only the first public constructor and throws when any
            // of its parameters fails to resolve. This stub tries every public constructor, those
            // with the most parameters first, and gives an unresolved parameter its default value
            // where it has one.
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                                   .OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                object[] arguments;
                if (TryResolveParameters(constructor.GetParameters(), out arguments))
                    return constructor.Invoke(arguments);
            }
            throw new MvxIoCResolveException("Failed to construct " + type.FullName
                                             + ": no public constructor whose parameters all resolve");
        }

        private bool TryResolveParameters(ParameterInfo[] parameters, out object[] arguments)
        {
            arguments = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                object value;
                if (TryResolve(parameters[i].ParameterType, out value))
                    arguments[i] = value;
                else if (parameters[i].HasDefaultValue)
                    arguments[i] = parameters[i].DefaultValue;
                else
                    return false;
            }
            return true;
        }

        private void Set(Type type, Func<object> resolver)
        {
            lock (registryLock)
            {
                resolvers[type] = resolver;
            }
        }
    }

    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }

        public List<Type> ServiceTypes { get; private set; }
        public Type ImplementationType { get; private set; }
    }

    public static class MvxTypeExtensions
    {
        /// <summary>
        /// The concrete classes of the assembly that have a public constructor.
        /// </summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            return assembly.GetTypes()
                           .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                           .Where(t => t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Any());
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
        {
            return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        }

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));
        }

        /// <summary>
        /// Each implementation is constructed once, on the first resolve of any of its interfaces.
        /// </summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var container = MvxSimpleIoCContainer.Instance;
            foreach (var pair in pairs)
            {
                if (!pair.ServiceTypes.Any())
                    continue;
                var implementation = pair.ImplementationType;
                var lazy = new Lazy<object>(() => container.IoCConstruct(implementation), true);
                foreach (var serviceType in pair.ServiceTypes)
                    container.RegisterSingleton(serviceType, () => lazy.Value);
            }
        }
    }
}
