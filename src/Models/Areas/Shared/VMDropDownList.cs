/*
 * A drop-down list whose Value matches a key of List; the one-argument constructor sets only the
 * value and leaves List null.
 */
using System.Collections.Generic;

namespace Models.Areas.Shared
{
    public class VMDropDownList
    {
        public VMDropDownList()
        {
        }

        public VMDropDownList(string value)
        {
            Value = value;
        }

        public string Label { get; set; }
        public string Value { get; set; }
        /// <summary>Choices: value to displayed text.</summary>
        public Dictionary<string, string> List { get; set; }
        public string OnChange { get; set; }
    }
}
