/*
 * Editor model for a newsletter: the entity and its component entities, plus controls for
 * identification, body, destination and periodicity. Three parallel groups numbered 1 to 3 each
 * hold a quantity box, a tag drop-down and a component-type drop-down.
 */
using System.Collections.Generic;
using Entities;
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForNewsLetter
    {
        public EntityNewsLetter NewsLetter { get; set; }
        /// <summary>
        /// This is a plain entity list, not a control, and it is null until assigned because it has
        /// no initializer.
        /// </summary>
        public List<EntityNewsLetterCompo> NewsLetterCompos { get; set; }
        public VMTextBox Id { get; set; }
        public VMTextBox Label { get; set; }
        public VMTextBox Subject { get; set; }
        public VMTextBox ExternalId { get; set; }
        public VMTextBox ActionDestExtra { get; set; }
        public VMTextBox tDayDateRB { get; set; }
        public VMTextBox Quantity1 { get; set; }
        public VMTextBox Quantity2 { get; set; }
        public VMTextBox Quantity3 { get; set; }
        public VMTextArea Description { get; set; }
        public VMCkeditor Body { get; set; }
        public VMDropDownList Periodicity { get; set; }
        public VMDropDownList TagId1 { get; set; }
        public VMDropDownList TagId2 { get; set; }
        public VMDropDownList TagId3 { get; set; }
        public VMDropDownList TypeComponent1 { get; set; }
        public VMDropDownList TypeComponent2 { get; set; }
        public VMDropDownList TypeComponent3 { get; set; }
        public VMListBox ActionDest { get; set; }
    }
}
