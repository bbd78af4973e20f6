// Stands in for MvvmCross 3's Cirrious.MvvmCross.Binding.Droid binding context and target bindings:
// a binding context that inflates layouts with the context's inflater and, where the app ships the
// layout as a file (Resources/layout/<name in Resource.Layout>.axml beside the app), adds the file's
// view to that content and binds each MvxBind through the registered custom binding factories to
// the data context, one way; and the base of the Android target bindings.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;

namespace Cirrious.MvvmCross.Binding.Droid.BindingContext
{
    public interface IMvxLayoutInflater
    {
        LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflater LayoutInflater { get; set; }
        View BindingInflate(int resourceId, ViewGroup viewGroup);
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        readonly Context droidContext;

        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflater layoutInflater, object source = null)
            : base(source)
        {
            this.droidContext = droidContext;
            LayoutInflater = layoutInflater;
        }

        public IMvxLayoutInflater LayoutInflater { get; set; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup)
        {
            return BindingInflate(resourceId, viewGroup, viewGroup != null);
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var inflater = LayoutInflater != null && LayoutInflater.LayoutInflater != null
                ? LayoutInflater.LayoutInflater
                : Android.Views.LayoutInflater.From(droidContext);
            var view = inflater.Inflate(resourceId, viewGroup, attachToRoot);
            var file = LayoutFile(resourceId);
            if (file != null)
            {
                var content = view == viewGroup ? viewGroup.GetChildAt(viewGroup.ChildCount - 1) : view;
                ((ViewGroup)content).AddView(Create(XDocument.Load(file).Root));
            }
            return view;
        }

        /// <summary>The file of the layout named by that id in the app's Resource.Layout, if the app ships one.</summary>
        string LayoutFile(int resourceId)
        {
            var name = droidContext.GetType().Assembly.GetTypes()
                .Where(t => t.Name == "Layout" && t.DeclaringType != null && t.DeclaringType.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Where(f => f.IsLiteral && Equals(f.GetRawConstantValue(), resourceId)).Select(f => f.Name).FirstOrDefault();
            var file = name == null ? null : Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml");
            return file != null && File.Exists(file) ? file : null;
        }

        /// <summary>The view of the element, named by its class's full name, bound as its MvxBind says.</summary>
        View Create(XElement element)
        {
            var name = element.Name.LocalName;
            var type = Cirrious.MvvmCross.Droid.Views.MvxTypes.Find(name);
            var view = (View)Activator.CreateInstance(type, droidContext, new MvxLayoutAttributes(element));
            var bind = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "MvxBind");
            foreach (var description in bind == null ? new string[0] : bind.Value.Split(';'))
            {
                var parts = description.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                var target = Mvx.Resolve<IMvxTargetBindingFactoryRegistry>().CreateBinding(view, parts[0]);
                if (target == null)
                    MvxBindingTrace.Warning("No binding for {0} on {1}", parts[0], name);
                else
                    RegisterBinding(view, new MvxSourceBinding(this, parts[1].Trim(), target.SetValue, target.Dispose));
            }
            return view;
        }
    }

    /// <summary>The attributes of a layout element, handed to its view's constructor.</summary>
    sealed class MvxLayoutAttributes : Java.Lang.Object, IAttributeSet
    {
        public MvxLayoutAttributes(XElement element)
        {
            Element = element;
        }

        public XElement Element { get; private set; }
    }

    public static class MvxAndroidBindingContextHelpers
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            return ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup);
        }

        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            return ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, attachToRoot);
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Target
{
    public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
    {
        protected MvxAndroidTargetBinding(object target) : base(target)
        {
        }
    }
}
