/*
 * Decides visibility for parts of the format-conversion page. A ConvertProcedureType value is
 * matched against the parameter naming a page section (before, during, success or fail). A string
 * value is treated as an image path and sorted into packed-resource images or local ones. Every
 * unmatched value or parameter, and any exception, leaves the result Collapsed.
 */
using System;
using System.Windows.Data;
using AppService.Component;
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 格式转换页面切换
    /// </summary>
    public class FormatConvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed is the default, so an unknown parameter or a value of any other type hides
            // the element.
            var visible = System.Windows.Visibility.Collapsed;
            try
            {
                if (value is ConvertProcedureType procedureType)
                {
                    switch (parameter)
                    {
                        // The before and during sections are exact opposites: QueueWaiting and
                        // Converting show the during section and hide the before section, and
                        // every other status does the reverse.
                        case string s when s.Equals("beforeConvert", StringComparison.CurrentCultureIgnoreCase):
                            visible = (procedureType == ConvertProcedureType.QueueWaiting || procedureType == ConvertProcedureType.Converting) ?
                                System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                            break;
                        case string s when s.Equals("duringConvert", StringComparison.CurrentCultureIgnoreCase):
                            visible = (procedureType == ConvertProcedureType.QueueWaiting || procedureType == ConvertProcedureType.Converting) ?
                                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                            break;
                        case string s when s.Equals("successConvert", StringComparison.CurrentCultureIgnoreCase):
                            visible = (procedureType == ConvertProcedureType.ConvertSuccess) ?
                                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                            break;
                        case string s when s.Equals("failConvert", StringComparison.CurrentCultureIgnoreCase):
                            visible = (procedureType == ConvertProcedureType.ConvertFail) ?
                                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                            break;
                    }
                }
                else
                {
                    switch (value)
                    {
                        case string imagePath:
                            // A null or non-string parameter leaves the result Collapsed.
                            string pattern = parameter as string;
                            if (pattern == null)
                            {
                                break;
                            }
                            // A path counts as a packed image when it starts with "pack:" or
                            // carries the assembly component segment; SmallPictureConverter
                            // applies the same test to load such paths from their URI.
                            bool isAssemblyImage = imagePath.StartsWith("pack:") || imagePath.Contains("UltData;component");
                            if (pattern.Equals("assemblyImage", StringComparison.CurrentCultureIgnoreCase))
                            {
                                visible = isAssemblyImage ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                            }
                            else if (pattern.Equals("localImage", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // localImage is the inverse of assemblyImage, so for any given
                                // path exactly one of the two image elements is visible.
                                visible = isAssemblyImage ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
