/*
 * Holds a subject-prefix box and a template text area, with no entity behind them.
 */
using Models.Areas.Shared;

namespace Models.Areas.BackOffice.EditorFor
{
    public class EditorForEmailConfiguration
    {
        public VMTextBox SubjectPrefix { get; set; }
        public VMTextArea Template { get; set; }
    }
}
