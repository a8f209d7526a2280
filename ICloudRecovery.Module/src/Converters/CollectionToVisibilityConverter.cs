/*
 * Maps whether a bound collection has any items to a Visibility. The converter parameter chooses
 * which state hides the element and whether it collapses or is only hidden.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class CollectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only IEnumerable<object> is recognised, so null, a non-enumerable value or a
            // value-type sequence such as List<int> counts as empty.
            var collection = value as System.Collections.Generic.IEnumerable<object>;
            Visibility returnVisibility = Visibility.Visible;

            // With no matching parameter, an empty collection collapses and a non-empty one shows.
            // "Inverse" collapses a non-empty collection, and "Hidden" hides an empty one while
            // keeping its layout space. "InverseAndHidden" or "HiddenAndInverse" hides a non-empty
            // one, and any unknown or null parameter uses the default.
            switch (parameter as string)
            {
                case "Inverse":
                    if (collection != null && collection.Count() > 0)
                        returnVisibility = Visibility.Collapsed;
                    break;

                case "Hidden":
                    if (!(collection != null && collection.Count() > 0))
                        returnVisibility = Visibility.Hidden;
                    break;

                case "InverseAndHidden":
                case "HiddenAndInverse":
                    if (collection != null && collection.Count() > 0)
                        returnVisibility = Visibility.Hidden;
                    break;

                default:
                    if (collection == null || collection.Count() == 0)
                    {
                        returnVisibility = Visibility.Collapsed;
                    }
                    break;
            }

            return returnVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
