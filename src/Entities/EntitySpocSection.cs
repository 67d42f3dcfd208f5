/*
 * Describes one section of a spoc: title, description, illustration, position and author details.
 * Creation and last modification each appear both as a DateTime and as a separate age string, set
 * independently, and nothing here derives the strings from the dates.
 */
using System;

namespace Entities
{
    public class EntitySpocSection
    {
        public int SectionId { get; set; }
        public int SpocId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Illustration { get; set; }
        public int Position { get; set; }
        public int AuthorId { get; set; }
        public string AuthorEmail { get; set; }
        public string AuthorFName { get; set; }
        public string AuthorLName { get; set; }
        public DateTime CreationDate { get; set; }
        public string CreationAge { get; set; }
        public DateTime LastModificationDate { get; set; }
        public string LastModificationAge { get; set; }
    }
}
