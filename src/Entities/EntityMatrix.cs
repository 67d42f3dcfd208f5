/*
 * Setup for a matrix question; Rows and Columns have no initializer and stay null until assigned,
 * and IsMultipleSelection sets single or multiple selection.
 */
using System.Collections.Generic;

namespace Entities
{
    public class EntityMatrix
    {
        public int QuestionId { get; set; }
        public bool IsMultipleSelection { get; set; }
        public List<EntityMatrixRow> Rows { get; set; }
        public List<EntityMatrixColumn> Columns { get; set; }
    }
}
