/*
 * Accepts a postal code written as 12345-678 or as 12345678 and rejects everything else. With
 * WhenFilled set, a null or empty value also passes. Otherwise a null value, which includes any
 * non-string value, reaches Regex.IsMatch, and that call throws ArgumentNullException.
 */
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Validations
{
    public class ZipCodeValidation : BaseValidation
    {
        public bool WhenFilled { get; set; }

        public ZipCodeValidation(Expression<Func<object>> property) : base(Localization.LocalizeText("validate_zipcode"), property) { }

        private bool IsValid(string value)
        {
            if (Regex.IsMatch(value, @"^\d{5}-\d{3}$")) {
                return true;
            }

            if (Regex.IsMatch(value, @"^\d{8}$"))
            {
                return true;
            }

            return false;
        }

        public override bool Validate(IFormValidate form)
        {
            var form_text = IxnovikUtil.GetPropertyValue(form, Property) as string;

            if (this.WhenFilled)
            {
                // When WhenFilled is set, an empty field short-circuits to true, so for example ""
                // passes while "1234-567" is checked and fails.
                return String.IsNullOrEmpty(form_text) || (String.IsNullOrEmpty(form_text) == false && this.IsValid(form_text));
            }

            return IsValid(form_text);
        }
    }
}
