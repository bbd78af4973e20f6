/*
 * Assembly-level attributes that map renderer types to the elements and the form they draw, plus
 * the exception that event handlers throw to cancel a page move in WorkflowController.
 */
using System;
using System.Reflection;

namespace CustomForms.Core
{
    /// <summary>
    /// Several may be applied to one assembly, one per handler and target pair.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ElementRendererAttribute : Attribute
    {
        public ElementRendererAttribute(Type handler, Type target)
        {
            this.TargetType = target;
            this.HandlerType = handler;
        }

        public Type HandlerType { get; private set; }
        public Type TargetType { get; private set; }
    }

    /// <summary>
    /// At most one form renderer may be declared per assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class FormRendererAttribute : Attribute
    {
        public FormRendererAttribute(Type handler)
        {
            this.Handler = handler;
        }

        public Type Handler { get; private set; }
    }

    public class AbortPageChangeException : Exception
    {
        public AbortPageChangeException() : base()
        {
        }
    }
}
