using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Print2Fax.Helpers
{
    /// <summary>
    /// Check-box selection in a grid: select all, one row, or a range with Shift.
    /// </summary>
    public static class GridViewHelpers
    {
        public static void ProcessSelectAllChecked(RadGridView gridView, bool isChecked)
        {
            if (isChecked)
            {
                gridView.SelectAll();
            }
            else
            {
                gridView.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// A click toggles the row and makes it the anchor. A Shift-click selects the rows from the
        /// anchor to this row, in place of the previous Shift range.
        /// </summary>
        public static void ProcessRowChecked<T>(RadGridView gridView, GridViewRow row, IList<T> items, ref int startIndex, ref List<object> shiftSelectionItems)
        {
            int index = items.IndexOf((T)row.Item);
            if (Keyboard.Modifiers == ModifierKeys.Shift && startIndex >= 0)
            {
                foreach (object item in shiftSelectionItems ?? new List<object>())
                {
                    gridView.SelectedItems.Remove(item);
                }

                shiftSelectionItems = items.Skip(Math.Min(startIndex, index)).Take(Math.Abs(index - startIndex) + 1).Cast<object>().ToList();
                foreach (object item in shiftSelectionItems.Where(i => !gridView.SelectedItems.Contains(i)))
                {
                    gridView.SelectedItems.Add(item);
                }
            }
            else
            {
                if (!gridView.SelectedItems.Remove(row.Item))
                {
                    gridView.SelectedItems.Add(row.Item);
                }

                startIndex = index;
                shiftSelectionItems = null;
            }
        }
    }
}
