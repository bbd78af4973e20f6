// Stands in for the portable part of MvvmCross 3's binding (Cirrious.MvvmCross.Binding): binding modes,
// target bindings and their factory registry, binding contexts and their owners, fluent binding sets
// (a source property copied to a target property on each change) and value converters. The MvxBind
// of the layouts that the app ships as files is bound by the Android binding context (Binding.Droid.cs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;

namespace Cirrious.MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource
    }

    public static class MvxBindingTrace
    {
        public static void Warning(string message, params object[] args)
        {
            Mvx.Warning(message, args);
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Attributes
{
    /// <summary>Marks a view property that a binding sets to null once it has been read.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MvxSetToNullAfterBindingAttribute : Attribute
    {
    }
}

namespace Cirrious.MvvmCross.Binding.Binders
{
    /// <summary>Only imported by the app; the namespace needs a type to exist.</summary>
    public interface IMvxBindingDescriptionParser
    {
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings
{
    public interface IMvxBinding : IDisposable
    {
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        protected MvxTargetBinding(object target)
        {
            Target = target;
        }

        public object Target { get; private set; }

        public abstract Type TargetType { get; }

        public virtual MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        public abstract void SetValue(object value);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    /// <summary>Sets the value on the target through SetValueImpl, while the target is alive.</summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object target) : base(target)
        {
        }

        /// <summary>
        /// Unlike the real MvxConvertingTargetBinding, which first turns the value into a safe
        /// value through MakeSafeValue and then calls SetValueImpl, this stub passes the value to
        /// SetValueImpl unchanged.
        /// </summary>
        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null)
                return;
            SetValueImpl(target, value);
        }

        protected abstract void SetValueImpl(object target, object value);
    }
}

namespace Cirrious.MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactory
    {
        IMvxTargetBinding CreateBinding(object target, string targetName);
    }

    public interface IMvxTargetBindingFactoryRegistry : IMvxTargetBindingFactory
    {
        void AddOrOverwrite(Type type, string name, Func<object, IMvxTargetBinding> factory);
    }

    /// <summary>
    /// Custom factories by target type and property name; a target takes the factory registered
    /// for its own type or the nearest base type.
    /// </summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        readonly Dictionary<string, Func<object, IMvxTargetBinding>> factories = new Dictionary<string, Func<object, IMvxTargetBinding>>();

        public void AddOrOverwrite(Type type, string name, Func<object, IMvxTargetBinding> factory)
        {
            lock (factories)
                factories[type.FullName + "." + name] = factory;
        }

        /// <summary>
        /// A target with no custom factory for its own type or a base type gets null in this stub,
        /// while the real registry falls back to a binding made by reflection on the named
        /// property. A null target also throws here, at target.GetType().
        /// </summary>
        public IMvxTargetBinding CreateBinding(object target, string targetName)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                Func<object, IMvxTargetBinding> factory;
                lock (factories)
                    factories.TryGetValue(type.FullName + "." + targetName, out factory);
                if (factory != null)
                    return factory(target);
            }
            return null;
        }
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class
        {
            registry.AddOrOverwrite(typeof(TView), customName, target => creator((TView)target));
        }
    }
}

namespace Cirrious.MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        event EventHandler DataContextChanged;
        void RegisterBinding(object target, IDisposable binding);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>Holds the data context and the bindings made against it.</summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        readonly List<KeyValuePair<object, IDisposable>> bindings = new List<KeyValuePair<object, IDisposable>>();
        object dataContext;

        public MvxBindingContext()
        {
        }

        public MvxBindingContext(object dataContext)
        {
            this.dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get { return dataContext; }
            set
            {
                if (ReferenceEquals(dataContext, value))
                    return;
                dataContext = value;
                var handler = DataContextChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        public void RegisterBinding(object target, IDisposable binding)
        {
            lock (bindings)
                bindings.Add(new KeyValuePair<object, IDisposable>(target, binding));
        }

        public void ClearAllBindings()
        {
            List<KeyValuePair<object, IDisposable>> all;
            lock (bindings)
            {
                all = new List<KeyValuePair<object, IDisposable>>(bindings);
                bindings.Clear();
            }
            foreach (var binding in all)
                binding.Value.Dispose();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this TOwningTarget self)
            where TOwningTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>(self);
        }

        public static void ClearAllBindings(this IMvxBindingContextOwner owner)
        {
            if (owner.BindingContext != null)
                owner.BindingContext.ClearAllBindings();
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        readonly TOwningTarget owner;
        readonly List<IFluentBinding> descriptions = new List<IFluentBinding>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner)
        {
            this.owner = owner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget)
            where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            descriptions.Add(description);
            return description;
        }

        /// <summary>Binds each description to the owner's data context.</summary>
        public void Apply()
        {
            foreach (var description in descriptions)
                owner.BindingContext.RegisterBinding(description.Target, description.Bind(owner.BindingContext));
        }
    }

    public interface IFluentBinding
    {
        object Target { get; }
        IDisposable Bind(IMvxBindingContext context);
    }

    /// <summary>
    /// Copies the source property of the data context to the target property now and whenever the
    /// source raises PropertyChanged for it.
    /// </summary>
    public class MvxFluentBindingDescription<TTarget, TSource> : IFluentBinding
        where TTarget : class
    {
        readonly TTarget target;
        string targetPath;
        string sourcePath;

        public MvxFluentBindingDescription(TTarget target)
        {
            this.target = target;
        }

        public object Target { get { return target; } }

        /// <summary>
        /// This stub offers only For and To, with no Mode or WithConversion as in the real fluent
        /// API. An expression such as x =&gt; x.A.B keeps only the last member name, B, where the
        /// real API builds the dotted path A.B.
        /// </summary>
        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            targetPath = MemberName(targetProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            sourcePath = MemberName(sourceProperty.Body);
            return this;
        }

        static string MemberName(Expression body)
        {
            var unary = body as UnaryExpression;
            if (unary != null)
                body = unary.Operand;
            return ((MemberExpression)body).Member.Name;
        }

        /// <summary>
        /// In this stub each binding copies values one way, from the source property to the target
        /// property, and uses Convert.ChangeType in the invariant culture instead of value
        /// converters. The real binding honours modes such as TwoWay and writes target changes back
        /// to the source.
        /// </summary>
        public IDisposable Bind(IMvxBindingContext context)
        {
            var targetProperty = target.GetType().GetProperty(targetPath ?? sourcePath);
            return new MvxSourceBinding(context, sourcePath, value =>
            {
                if (targetProperty == null)
                    return;
                if (value != null && !targetProperty.PropertyType.IsInstanceOfType(value))
                    value = Convert.ChangeType(value, targetProperty.PropertyType, CultureInfo.InvariantCulture);
                targetProperty.SetValue(target, value);
            });
        }
    }

    /// <summary>Hands the data context's source property to apply now and on each change of it.</summary>
    sealed class MvxSourceBinding : IDisposable
    {
        readonly IMvxBindingContext context;
        readonly string sourcePath;
        readonly Action<object> apply;
        readonly Action disposed;
        INotifyPropertyChanged observed;

        public MvxSourceBinding(IMvxBindingContext context, string sourcePath, Action<object> apply, Action disposed = null)
        {
            this.context = context;
            this.sourcePath = sourcePath;
            this.apply = apply;
            this.disposed = disposed;
            context.DataContextChanged += OnDataContextChanged;
            OnDataContextChanged(null, EventArgs.Empty);
        }

        void OnDataContextChanged(object sender, EventArgs e)
        {
            if (observed != null)
                observed.PropertyChanged -= OnSourceChanged;
            observed = context.DataContext as INotifyPropertyChanged;
            if (observed != null)
                observed.PropertyChanged += OnSourceChanged;
            Update();
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == sourcePath)
                Update();
        }

        void Update()
        {
            var source = context.DataContext;
            var property = source == null ? null : source.GetType().GetProperty(sourcePath);
            if (property != null)
                apply(property.GetValue(source));
        }

        public void Dispose()
        {
            context.DataContextChanged -= OnDataContextChanged;
            if (observed != null)
                observed.PropertyChanged -= OnSourceChanged;
            if (disposed != null)
                disposed();
        }
    }
}

namespace Cirrious.CrossCore.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert((TFrom)value, targetType, parameter, culture);
        }

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBack((TTo)value, targetType, parameter, culture);
        }

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
