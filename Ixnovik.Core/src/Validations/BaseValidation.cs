/*
 * Base for form-field checks. Each check holds an error message and a member taken from a lambda
 * such as () => Name, and Validate reads that member's value from the form and returns true when
 * it is valid. ValidationItem pairs a message with a focus flag.
 */
using System;
using System.Linq.Expressions;
using Ixnovik.Core.Shared;
using System.Reflection;

namespace Ixnovik.Core.Validations
{
    public class ValidationItem
    {
        public string ErrorMessage { get; private set; }
        public bool RequestFocus { get; private set; }

        public ValidationItem(string errorMessage, bool requestFocus)
        {
            ErrorMessage = errorMessage;
            RequestFocus = requestFocus;
        }
    }

    public abstract class BaseValidation
    {
        public string ErrorMessage;

        public MemberInfo Property;

        /// <summary>
        /// Leaves the message and member null so a subclass can set them itself.
        /// </summary>
        public BaseValidation() { }

        public BaseValidation(string errorMessage, Expression<Func<object>> property)
        {
            this.ErrorMessage = errorMessage;
            this.Property = IxnovikUtil.GetMemberInfo(property);
        }

        public abstract bool Validate(IFormValidate form);
    }
}
