/*
 * Maps the selected view-size item of a RadComboBox to a thumbnail list style. The item's Tag
 * picks a style by key from the ListViewStyle.xaml resource dictionary.
 */
using Telerik.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;



namespace Print2Fax.Converters
{
    class ThumbnailListViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            
            // The direct cast throws for a value that is not a RadComboBoxItem, so the null check
            // below only matters for a null item.
            RadComboBoxItem viewTemplate = ((RadComboBoxItem)value) as RadComboBoxItem;

            if (viewTemplate != null)
            {
                string viewTag = ((FrameworkElement)viewTemplate).Tag.ToString();
                // The dictionary is loaded again on each conversion.
                ResourceDictionary resourceDic = (ResourceDictionary)Application.LoadComponent(new Uri("/Style/ListViewStyle.xaml", UriKind.Relative));
                if (viewTag.Equals("Large"))
                {
                    return resourceDic["LargeThumbnailStyle"] as Style;
                }
                else if (viewTag.Equals("Medium"))
                {
                    return resourceDic["MediumThumbnailStyle"] as Style ;
                }
                else if (viewTag.Equals("Small"))
                {
                    return resourceDic["SmallThumbnailStyle"] as Style ;
                }
            }
            // Tags other than "Large", "Medium" or "Small" give no style.
            return null;
           
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
