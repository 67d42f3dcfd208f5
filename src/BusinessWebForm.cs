/*
 * Converts web form control values into lists of distinct integer ids, dropping entries that do
 * not parse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace Business
{
    public static class BusinessWebForm
    {

        /// <summary>
        /// Splits the hidden value on commas and keeps the first occurrence of each parsable
        /// integer, e.g. "3,x,5,3" gives [3, 5]; a null control gives an empty list.
        /// </summary>
        public static List<int> ConvertHiddenFieldValuesToIntList(HiddenField hiddenField)
        {
            var lstIds = new List<int>();

            if (hiddenField != null)
            {
                string[] listSelectedItems = hiddenField.Value.Split(',');
                foreach (string currentItemId in listSelectedItems)
                {
                    int currentId;
                    bool isInt = int.TryParse(currentItemId, out currentId);
                    if (isInt && !lstIds.Contains(currentId))
                        lstIds.Add(currentId);
                }
            }

            return lstIds;
        }

        /// <summary>
        /// Keeps selected items whose value parses as an int, in list order and without repeats;
        /// unselected items are ignored.
        /// </summary>
        public static List<int> ConvertListBoxValuesToIntList(ListBox listBox)
        {
            var lstIds = new List<int>();

            if (listBox != null)
            {
                foreach (ListItem currentItem in listBox.Items)
                {
                    int currentId;
                    bool isInt = int.TryParse(currentItem.Value, out currentId);

                    if (currentItem.Selected && !string.IsNullOrWhiteSpace(currentItem.Value) && isInt && !lstIds.Contains(currentId))
                        lstIds.Add(currentId);
                }
            }
            return lstIds;
        }
    }
}
