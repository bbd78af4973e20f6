/*
 * Validate reads the named property from the form, and a value that is not a string becomes null
 * and fails. The localized invalid-email message goes to the base class.
 */
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Validations
{
    /// <summary>
    /// Accepts one address of the form name@domain.tld, with no spaces; empty or missing fails.
    /// </summary>
    public class EmailValidation : BaseValidation
    {
        public EmailValidation(Expression<Func<object>> property) : base(Localization.LocalizeText("validate_invalid_email"), property) { }

        public static bool IsValid(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            return Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
        }

        public override bool Validate(IFormValidate form)
        {
            return IsValid(IxnovikUtil.GetPropertyValue(form, Property) as string);
        }
    }
}
