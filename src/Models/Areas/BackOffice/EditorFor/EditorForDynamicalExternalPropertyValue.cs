/*
 * Edits one value of an external property definition; ExtPropDefId names the definition the value
 * belongs to.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForDynamicalExternalPropertyValue
    {
        public int ExtPropDefId { get; set; }
        public EntityExtPropDefValue ExternalPropertyValue { get; set; }
        public VMTextBox Value { get; set; }
    }
}
