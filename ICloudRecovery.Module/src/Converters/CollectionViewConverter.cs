/*
 * A multi-binding converter that adds or clears grouping and sorting on the ListCollectionView in
 * values[0], then returns that same view so the target binds to it. values[1] is a bool switch:
 * true applies the PropertyGroupDescription and SortDescription items found from values[2] onward,
 * and false clears both collections. Descriptions are added only while the view has none, so
 * repeated true conversions do not stack them.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class CollectionViewConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With fewer than two values or a view without a source there is nothing to configure,
            // so Binding.DoNothing leaves the target's current value in place.
            if (values == null || values.Length < 2)
                return Binding.DoNothing;

            var collectionView = values[0] as System.Windows.Data.ListCollectionView;

            if (collectionView == null || collectionView.SourceCollection == null)
                return Binding.DoNothing;

            if (collectionView != null)
            {
                // A switch value that is not a bool leaves the view untouched but still returns
                // it.
                if (values[1] is bool)
                {
                    var groupOrSort = (bool)values[1];

                    if (groupOrSort == true)
                    {
                        if (collectionView.GroupDescriptions.Count == 0 && collectionView.SortDescriptions.Count == 0)
                        {
                            for (int i = 2; i < values.Length; i++)
                            {
                                if (values[i] is PropertyGroupDescription)
                                {
                                    var pgd = values[i] as PropertyGroupDescription;

                                    if (collectionView.CanGroup)
                                    {
                                        // Only PropertyName is carried into the new description,
                                        // and a view with CanGroup false skips it without notice.
                                        collectionView.GroupDescriptions.Add(new PropertyGroupDescription(pgd.PropertyName));
                                    }
                                }
                                else if (values[i] is SortDescription)
                                {
                                    var sortDescription = (SortDescription)values[i];

                                    if (collectionView.CanSort)
                                    {
                                        collectionView.SortDescriptions.Add(new SortDescription(sortDescription.PropertyName, sortDescription.Direction));
                                    }
                                }
                            }

                            // Refresh runs whenever description arguments were passed, even if
                            // CanGroup or CanSort caused every one of them to be skipped.
                            if (values.Length > 2)
                            {
                                collectionView.Refresh();
                            }
                        }
                    }
                    else
                    {
                        // Clearing both collections lets the next true conversion apply the
                        // descriptions again, because the emptiness check passes once more.
                        collectionView.GroupDescriptions.Clear();
                        collectionView.SortDescriptions.Clear();
                    }
                }
            }

            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
