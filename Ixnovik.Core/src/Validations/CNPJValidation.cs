/*
 * Checks a CNPJ text field through IxnovikInfo.ValidateCNPJ. With WhenFilled set, a null or empty
 * value passes and only a filled value is checked; a non-string value is read as null.
 */
using System;
using System.Linq.Expressions;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Validations
{
    public class CNPJValidation : BaseValidation
    {
        public bool WhenFilled { get; set; }

        public CNPJValidation(Expression<Func<object>> property) : base(Localization.LocalizeText("validate_vat"), property) { }

        public override bool Validate(IFormValidate form)
        {
            var form_text = IxnovikUtil.GetPropertyValue(form, Property) as string;

            if (WhenFilled)
            {
                return String.IsNullOrEmpty(form_text) || (String.IsNullOrEmpty(form_text) == false && IxnovikInfo.ValidateCNPJ(form_text));
            }

            return IxnovikInfo.ValidateCNPJ(form_text);
        }
    }
}
