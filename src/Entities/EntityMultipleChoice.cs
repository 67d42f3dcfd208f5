/*
 * Setup for a multiple-choice question; Choices has no initializer and stays null until assigned.
 */
using System.Collections.Generic;

namespace Entities
{
    public class EntityMultipleChoice
    {
        public int QuestionId { get; set; }
        public bool IsMultipleSelection { get; set; }
        public bool IsRandomize { get; set; }
        public List<EntityMultipleChoiceItem> Choices { get; set; }
    }
}
