/*
 * Produces a Visibility from whether the bound path names a file that can be read and decoded
 * through LoadImageHelper.Transform. With parameter "success" the element is shown only when
 * decoding yields a bitmap. With any other parameter, including null, the result is inverted, so
 * the element is shown when the path is empty, missing or undecodable. Two elements bound to the
 * same path with opposite parameters thus show exactly one of an image and its failure
 * placeholder. The decoded bitmap serves only as a test, so each conversion reads and decodes the
 * whole file.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System.Windows.Data;
using System.IO;

namespace ICloudRecovery.Module.Converters
{
    public class LoadImageFailedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string parameter makes this cast throw InvalidCastException, while null casts
            // fine and goes to the default branch.
            var state = (string)parameter;
            switch (state)
            {
                case "success":
                    {
                        // A value whose text is empty is hidden here. The next check also hides
                        // non-string values, because the as-cast gives null for them.
                        if (string.IsNullOrEmpty(value?.ToString()))
                        {
                            return Visibility.Collapsed;
                        }
                        var fileName = value as string;
                        if (string.IsNullOrEmpty(fileName))
                        {
                            return Visibility.Collapsed;
                        }
                        if (!File.Exists(fileName))
                        {
                            return Visibility.Collapsed;
                        }

                        BitmapImage bitmapImage = null;
                        try
                        {
                            byte[] imageBytes = File.ReadAllBytes(fileName);

                            if (imageBytes != null && imageBytes.Length != 0)
                            {
                                // A maxWidth of 0 keeps the original size, since Transform scales
                                // only when maxWidth is positive.
                                double maxWidth = 0;
                                bitmapImage = LoadImageHelper.Transform(imageBytes, maxWidth);

                            }
                        }
                        catch
                        {
                            bitmapImage = null;
                        }                        
                        return bitmapImage == null ? Visibility.Collapsed : Visibility.Visible;
                    }
                default:
                    {
                        // This branch mirrors the success branch, with each early exit returning
                        // Visible instead of Collapsed.
                        if (string.IsNullOrEmpty(value?.ToString()))
                        {
                            return Visibility.Visible;
                        }
                        var fileName = value as string;
                        if (string.IsNullOrEmpty(fileName))
                        {
                            return Visibility.Visible;
                        }
                        if (!File.Exists(fileName))
                        {
                            return Visibility.Visible;
                        }

                        BitmapImage bitmapImage = null;
                        try
                        {
                            byte[] imageBytes = File.ReadAllBytes(fileName);

                            if (imageBytes != null && imageBytes.Length != 0)
                            {
                                double maxWidth = 0;
                                bitmapImage = LoadImageHelper.Transform(imageBytes, maxWidth);

                            }
                        }
                        catch
                        {
                            bitmapImage = null;
                        }                       
                        // E.g. an existing file whose bytes System.Drawing cannot decode leaves
                        // bitmapImage null, giving Visible here and Collapsed in the "success"
                        // branch.
                        return bitmapImage == null ? Visibility.Visible : Visibility.Collapsed;
                    }
            }          
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }       
    }
}
