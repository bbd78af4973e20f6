/*
 * Passes only when the DateTime member is strictly later than the current local time. The unboxing
 * cast throws if the value is null or not a DateTime.
 */
using System;
using System.Linq.Expressions;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Validations
{
    public class DateTimeValidation : BaseValidation
    {
        public DateTimeValidation(Expression<Func<object>> property) : base(Localization.LocalizeText("validate_start_time"), property) { }

        public override bool Validate(IFormValidate form)
        {
            DateTime date = (DateTime) IxnovikUtil.GetPropertyValue(form, Property);

            return date > DateTime.Now;
        }
    }
}
