/*
 * Passes only when the member holds a BaseModel whose LocalId is greater than zero. A null value,
 * a non-model value or a model with LocalId 0 fails.
 */
using System;
using System.Linq.Expressions;
using Ixnovik.Core.Shared;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Validations
{
    public class ModelValidation : BaseValidation
    {
        public ModelValidation(Expression<Func<object>> property) : base(Localization.LocalizeText("validate_required"), property) { }

        public override bool Validate(IFormValidate form)
        {
            BaseModel model = IxnovikUtil.GetPropertyValue(form, Property) as BaseModel;

            if (model != null)
            {
                return model.LocalId > 0;
            }

            return false;
        }
    }
}
