using System.Collections.Generic;

namespace Ixnovik.Core.Validations
{
    /// <summary>
    /// A form checked by FormValidation; Errors holds the failing rules by property name.
    /// </summary>
    public interface IFormValidate
    {
        Dictionary<string, ValidationItem> Errors { get; set; }
    }
}
