/*
 * Fails when the member equals the default of its runtime type, such as int 0 or double 0.0, and
 * passes otherwise. A null value throws at GetType.
 */
using System;
using System.Linq.Expressions;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Validations
{
    public class NumberValidation : BaseValidation
    {
        public NumberValidation(Expression<Func<object>> property) : base(Localization.LocalizeText("validate_required"), property) { }

        public override bool Validate(IFormValidate form)
        {
            var value = IxnovikUtil.GetPropertyValue(form, this.Property);
            var defaultValue = Activator.CreateInstance(value.GetType());

            return !value.Equals(defaultValue);
        }
    }
}
