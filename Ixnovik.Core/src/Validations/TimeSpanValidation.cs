/*
 * Fails for a zero TimeSpan and passes for any other. The unboxing cast throws if the value is
 * null or not a TimeSpan.
 */
using System;
using System.Linq.Expressions;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core.Validations
{
    public class TimeSpanValidation : BaseValidation
    {
        public TimeSpanValidation(Expression<Func<object>> property) : base(Localization.LocalizeText("validate_required"), property) { }

        public override bool Validate(IFormValidate form)
        {
            TimeSpan date = (TimeSpan) IxnovikUtil.GetPropertyValue(form, Property);

            return date != default(TimeSpan);
        }
    }
}
