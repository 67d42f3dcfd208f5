/*
 * Backs the back-office session editor. It holds the EntityEvent session and its EntityIdea
 * resource, flags for saving the descriptive, parameter and extended-property parts, and a parent
 * flag. Controls cover address, capacity, duration, speaker and format details, type and place
 * drop-downs, a Former list box, destinations, a date range, and display checkboxes that include a
 * planning colour.
 */
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForSession
    {
        public EntityEvent Session { get; set; }
        public EntityIdea Resource { get; set; }
        /// <summary>
        /// Nullable, unlike the other ids here, so a session can carry no resource id.
        /// </summary>
        public int? ResourceId { get; set; }
        /// <summary>
        /// These three flags, one per part of the form, tell which parts may be saved.
        /// </summary>
        public bool CanSaveDescriptif { get; set; }
        public bool CanSaveParameters { get; set; }
        public bool CanSaveExtentedProperties { get; set; }
        public bool HasParent { get; set; }
        public VMTextBox Title { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox ExternalLink { get; set; }
        public VMTextBox Capacity { get; set; }
        public VMTextBox City { get; set; }
        public VMTextBox PostalCode { get; set; }
        public VMTextBox Location { get; set; }
        public VMTextBox LocationAccuracy { get; set; }
        public VMTextBox NumberDays { get; set; }
        public VMTextBox NumberHours { get; set; }
        public VMTextBox Speaker { get; set; }
        public VMTextBox ToolUsed { get; set; }
        public VMTextBox Format { get; set; }
        public VMTextBox Precision { get; set; }
        public VMTextBox Recipient { get; set; }
        public VMCkeditor Content { get; set; }
        public VMDropDownList Type { get; set; }
        public VMDropDownList Places { get; set; }
        public VMListBox Former { get; set; }
        public VMDestinations Destinations { get; set; }
        public VMDateFromTo DateFromTo { get; set; }
        public VMCheckbox LimitedCapacity { get; set; }
        public VMCheckbox FreeAddress { get; set; }
        public VMCheckbox EnableMap { get; set; }
        public VMCheckbox EnableCommunity { get; set; }
        public VMCheckboxAndColor ShowInPlanning { get; set; }
    }
}
