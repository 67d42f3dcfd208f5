/*
 * A document built as a PDF for a trainee: the key/value pairs to fill in, the keys for each page,
 * the orientation, the footer, and flags for regenerating it or assigning it to everyone.
 */
using System;
using System.Collections.Generic;

namespace Entities
{
    public class EntityDocumentPdf : EntityDocument
    {
        public int TraineeProjectMemberId { get; set; }
        public bool AssignToAll { get; set; }
        public Dictionary<string, string> Dictionary { get; set; }
        /// <summary>
        /// Each tuple pairs a page's string with the dictionary of keys for that page.
        /// </summary>
        public List<Tuple<string, Dictionary<string, string>>> PagesAndKeys { get; set; }
        public bool LandScape { get; set; }
        public bool Regenerate { get; set; }
        public bool WithFooter { get; set; }
        public string FooterString { get; set; }
        public bool SetAvailable { get; set; }
    }
}
