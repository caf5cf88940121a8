/*
 * Decides whether a named part of the address book view is shown for the selected address book.
 * The binding passes the selected AddressBookDisplayType as the value and a part name as the
 * parameter. A part is Visible only when its name is listed for that book's AddressBookType; every
 * other case gives Collapsed. The mapping is one-way only.
 */
using P2FModels;
using System;
using System.Windows;
using System.Windows.Data;

namespace Print2Fax.Converters
{
    public class AddAddressBookSelectedItemToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // If no book is selected, every part bound through this converter is hidden.
            if (value == null)
                return Visibility.Collapsed;
            AddressBookDisplayType addressBookDisplayType = (AddressBookDisplayType)value;

            // The part names are compared as exact, case-sensitive strings, so a parameter spelled
            // differently in XAML always yields Collapsed.
            string resultParameter = parameter.ToString();

            switch (addressBookDisplayType.AddressBookType)
            {
                #region Public contacts
                case AddressBookType.PublicFax:
                    if (resultParameter == "BookName" || resultParameter == "Import")
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                // For example, a PublicTop book with parameter "BookLocationBottom" gives Visible,
                // while the same parameter for PublicFax gives Collapsed.
                case AddressBookType.PublicTop:
                    if (resultParameter == "BookName" || resultParameter == "BookLocationBottom"
                        || resultParameter == "Import")
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                // PublicEmail shows "BookLocationTop" but not "BookName", the reverse of the
                // PublicFax and PublicTop cases.
                case AddressBookType.PublicEmail:
                    if (resultParameter == "BookLocationTop" || resultParameter == "Import")
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                #endregion

                #region Contacts
                case AddressBookType.Contacts:
                    if (resultParameter == "Accounts" || resultParameter == "LoadContacts" || resultParameter == "Import")
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;

                case AddressBookType.ExchangeContacts:
                    // Exchange and Office 365 books share "BookName_EMail", "LoadContacts" and
                    // "ExchangeAddressBooks". Office 365 adds its own user and address book parts.
                    if (resultParameter == "BookName_EMail" || resultParameter == "Users" ||
                        resultParameter == "LoadContacts" || resultParameter == "ExchangeAddressBooks")
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;

                case AddressBookType.Office365Contacts:
                    if (resultParameter == "BookName_EMail" || resultParameter == "Office365Users" ||
                        resultParameter == "LoadContacts" || resultParameter == "ExchangeAddressBooks" || resultParameter == "Office365AddressBooks")
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                    #endregion
            }
            // Book types without a case here, and any value the switch does not match, fall
            // through to hidden.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
