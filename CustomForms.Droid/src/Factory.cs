/*
 * Maps custom field types to the renderer types that draw them, using assembly-level attributes,
 * and creates renderers from that map. RegisterRenderers must run before CreateElement, which
 * reads the map filled there.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using CustomForms.Core;
using CustomForms.Core.Fields;
using static Android.Widget.TextView;

namespace CustomForms.Droid
{
    public static class Factory
    {
        internal static readonly Dictionary<Type, Type> fields = new Dictionary<Type, Type>();
        public static Type FormRenderer { get; private set; }

        public static void RegisterRenderers(Assembly defaultRendererAssembly)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // The default assembly is swapped to index 0 so it is scanned first. Any later
            // assembly that declares a renderer for the same field type then overrides its
            // mapping.
            int idx = Array.IndexOf(assemblies, defaultRendererAssembly);
            if (idx > 0)
            {
                assemblies[idx] = assemblies[0];
                assemblies[0] = defaultRendererAssembly;
            }

            foreach (var item in assemblies)
            {
                var typeAttrs = item.GetCustomAttributes(typeof(ElementRendererAttribute));
                if (typeAttrs != null)
                {
                    foreach (ElementRendererAttribute attr in typeAttrs)
                    {
                        fields[attr.HandlerType] = attr.TargetType;
                    }
                }

                var formAttr = item.GetCustomAttribute(typeof(FormRendererAttribute));
                if (formAttr != null)
                {
                    // Later assemblies overwrite this as well, so the last one scanned with the
                    // attribute wins.
                    FormRenderer = (formAttr as FormRendererAttribute).Handler;
                }
            }
        }

        public static FieldRenderer CreateElement(Activity activity, CustomField field)
        {
            var fieldType = field.GetType();
            // Matches the exact runtime type, and an unregistered type makes the indexer throw
            // KeyNotFoundException. The renderer type needs an (activity, field) constructor.
            var rendererType = fields[fieldType];
            return Activator.CreateInstance(rendererType, activity, field) as FieldRenderer;
        }
    }
}
