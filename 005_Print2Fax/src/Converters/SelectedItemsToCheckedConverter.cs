using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace Print2Fax.Converters
{
    /// <summary>
    /// A row's check box is ticked while its item (the first value) is in the grid's selected
    /// items (the second value). The selection's count, bound as a third value, makes the box
    /// follow every change of the selection.
    /// </summary>
    public class SelectedItemsToCheckedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values[1] is IList selectedItems && selectedItems.Contains(values[0]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
