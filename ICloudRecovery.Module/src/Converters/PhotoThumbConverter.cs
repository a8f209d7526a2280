/*
 * Multi-binding converter that returns a full-image bitmap for an iCloud contact file and ties its
 * lifetime to the target Image. It expects the DiskFile first and the Image second, with an
 * integer converter parameter that is passed on to BitmapExtensions.ToBitmap; any other shape,
 * scan type, empty path, empty reported image size or load failure yields null. The Image's
 * previous source is disposed when a new one is returned, and its Unloaded handler disposes the
 * current source when the Image leaves the tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 照片原图转换器-联系人
    /// </summary>
    public class PhotoThumbConverter : IMultiValueConverter
    {
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"> 通道号码</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // values[0] is not type-checked in this guard; anything but a DiskFile becomes
                // null below and fails the scan-type test.
                if (values == null || values.Length != 2 ||
                    !(values[1] is Image) ||
                    parameter==null || !int.TryParse(parameter.ToString(),out int cc))
                {
                    return null;
                }

                var file = values[0] as DiskFile;
                var image = values[1] as Image;
                var diskFile = file;
                if (diskFile?.ScanType != FileScanType.ICLOUD_CONTACT_SCAN || string.IsNullOrWhiteSpace(diskFile.SourcePath))
                {
                    return null;
                }

                var size = ImageSizeHelper.GetSysImageSize(diskFile.SourcePath);
                if (size.IsEmpty == false)
                {
                    var source = BitmapExtensions.ToBitmap(diskFile.SourcePath, cc);
                    if (source != null)
                    {
                        image.Source.ImageSourceDispose();
                        // Removing before adding keeps exactly one Unloaded subscription however
                        // often the binding re-evaluates.
                        image.Unloaded -= OnImageUnloaded;
                        image.Unloaded += OnImageUnloaded;
                        return source;
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// 图片卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnImageUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Image img;
                if ((img = sender as Image) == null)
                    return;
                img.Unloaded -= OnImageUnloaded;
                // Unsubscribing and clearing Source let a reloaded Image start fresh; the next
                // Convert subscribes again.
                img.Source.ImageSourceDispose();
                img.Source = null;
            }
            catch (Exception) { }
        }
    }
}
