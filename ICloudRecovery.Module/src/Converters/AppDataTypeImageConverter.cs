/*
 * Picks the drawing image shown for a data category in a list view by looking it up in the
 * application resources. The value is matched against a fixed set of category keys, and the
 * conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
  public class AppDataTypeImageConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The value is matched by its string form. A null value gives null, and it falls to the
      // default app-data image along with any unknown key.
      switch (value?.ToString()) {
        case "ICR_ListView_Document_Phone":
          return App.Current.FindResource("ICR_DocDrawingImage");
        case "ICR_ListView_Document_Photos":
          return App.Current.FindResource("ICR_PictureDrawingImage");
        case "ICR_ListView_Document_Videos":
          return App.Current.FindResource("ICR_VideoDrawingImage");
        case "ICR_ListView_Document_Audios":
          return App.Current.FindResource("ICR_AudioDrawingImage");
        case "ICR_Archives":
          return App.Current.FindResource("ICR_FileDrawingImage");
        case "ICR_ListView_Document_Others":
          return App.Current.FindResource("ICR_OtherDrawingImage");
        default:
          return App.Current.FindResource("ICR_Image_AppData");
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
