/*
 * Editor model for an iframe package: the entity with label and code text boxes.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForIframePackage
    {
        public EntityIframePackage IframePackage { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox Code { get; set; }
    }
}
