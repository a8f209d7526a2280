/*
 * Computes the left margin of a delete button from a conversion status in values[0] and a measured
 * tip width in values[1], within a fixed 228-wide button. It uses a 24-wide delete button and a 16
 * margin. Fewer than two values, wrongly typed values, or a status without a case all yield a zero
 * Thickness.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.Converters
{
    public class DelBtnPosConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var thickness = new Thickness(0, 0, 0, 0);

            if (values != null && values.Length > 1)
            {
                if (values[0] is ConvertProcedureType status && values[1] is double tipWidth)
                {
                    const int btnWidth = 228;
                    // Truncates the double width, and all the arithmetic below uses integer
                    // division.
                    int curTipWidth = (int)tipWidth;
                    const int margin = 16;
                    const int delBtnWidth = 24;

                    int width = 0;

                    switch (status)
                    {
                        case ConvertProcedureType.QueueWaiting:
                            // (228 - 24) / 2 = 102, which centers the 24-wide button in the 228
                            // width.
                            thickness.Left = (btnWidth - delBtnWidth) / 2;
                            break;
                        case ConvertProcedureType.ConvertSuccess:
                            // With a tip width of 100.7: curTipWidth is 100, width is (228 - 100)
                            // / 2 = 64, and Left is 64 - 24 - 16 = 24.
                            width = (btnWidth - curTipWidth) / 2;
                            thickness.Left = width - delBtnWidth - margin;
                            break;
                        case ConvertProcedureType.ConvertFail:
                            // (228 - 16) / 2 = 106, so Left is 106 - 24 - 16 = 66 whatever the tip
                            // width is.
                            width = (btnWidth - margin) / 2;
                            thickness.Left = width - delBtnWidth - margin;
                            break;
                        default:
                            break;
                    }
                }
            }

            return thickness;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
