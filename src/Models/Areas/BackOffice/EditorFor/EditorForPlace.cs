/*
 * Editor model for a place: the entity with name, address, capacity and external id boxes, and a
 * type drop-down.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForPlace
    {
        public EntityPlace Place { get; set; }
        public VMTextBox Name { get; set; }
        public VMTextBox Address { get; set; }
        public VMTextBox Capacity { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMDropDownList Type { get; set; }
    }
}
