/*
 * Passes if any inner validation passes, trying them in order. Before each try it copies that
 * validation's member and message, so a failure reports the last one tried. An empty list fails
 * and leaves both null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.Validations
{
    public class SharedValidation : BaseValidation
    {
        List<BaseValidation> validations;

        public SharedValidation(params BaseValidation[] v)
        {
            this.validations = v.ToList();
        }

        public override bool Validate(IFormValidate form)
        {
            foreach (var validation in this.validations)
            {
                Property = validation.Property;
                ErrorMessage = validation.ErrorMessage;

                if (validation.Validate(form))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
