/*
 * Passes only for a non-empty string; null, "" or any non-string value fails. The error message is
 * either supplied by the caller or the localized required text.
 */
using System;
using System.Linq.Expressions;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Validations
{
    public class StringValidation : BaseValidation
    {
        public StringValidation(string errorMessage, Expression<Func<object>> property) : base(errorMessage, property) { }

        public StringValidation(Expression<Func<object>> property) : base(Localization.LocalizeText("validate_required"), property) { }

        public override bool Validate(IFormValidate form)
        {
            return !String.IsNullOrEmpty(IxnovikUtil.GetPropertyValue(form, this.Property) as string);
        }
    }
}
