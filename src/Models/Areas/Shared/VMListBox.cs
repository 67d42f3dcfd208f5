/*
 * A list box whose Values hold chosen keys of List. The constructors set nothing, only the values,
 * or every field except AdditionalClass and OnChange.
 */
using System.Collections.Generic;

namespace Models.Areas.Shared
{
    public class VMListBox
    {
        public VMListBox()
        {
        }

        public VMListBox(List<string> values)
        {
            Values = values;
        }

        /// <summary>
        /// Stores the dictionary and list as given, not copied, so later changes by the caller show
        /// here; a null argument stays null.
        /// </summary>
        public VMListBox(Dictionary<string, string> list, string label, List<string> values, bool multiple, bool required, bool readOnly)
        {
            List = list;
            Label = label;
            Values = values;
            Multiple = multiple;
            Required = required;
            ReadOnly = readOnly;
        }

        /// <summary>Choices: value to displayed text.</summary>
        public Dictionary<string, string> List { get; set; }
        public string Label { get; set; }
        public List<string> Values { get; set; }
        /// <summary>
        /// When false, Values still holds a list, with a single entry expected.
        /// </summary>
        public bool Multiple { get; set; }
        public bool Required { get; set; }
        public bool ReadOnly { get; set; }
        public string AdditionalClass { get; set; }
        public string OnChange { get; set; }
    }
}
