/*
 * Extends the standard radio button with seven extra dependency properties (selection state, outer
 * size, image size, image source and a count) so that styles, templates and bindings can read and
 * set them. None of them has a change callback, coercion or validation, so the class adds no
 * behaviour of its own. Every value is stored and returned exactly as assigned. Until something
 * sets them, the defaults are UnSelect, zero for the numbers and null for the image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.Controls
{
    public class ExRadioButton : RadioButton
    {
        /// <summary>
        /// Defaults to DataSelectedType.UnSelect, so a button with no binding reports the
        /// unselected state rather than the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty SelectTypeProperty =
            DependencyProperty.Register("SelectType", typeof(DataSelectedType), typeof(ExRadioButton),
                new PropertyMetadata(DataSelectedType.UnSelect));

        /// <summary>
        /// The getter's cast is safe because SetValue rejects values that are not DataSelectedType.
        /// </summary>
        public DataSelectedType SelectType
        {
            get { return (DataSelectedType)GetValue(SelectTypeProperty); }
            set { SetValue(SelectTypeProperty, value); }
        }

        /// <summary>
        /// The (double) cast on the default matters: WPF throws at registration when the metadata
        /// default's type differs from the property type, and a bare 0 is an int.
        /// </summary>
        public static readonly DependencyProperty ExWidthProperty =
            DependencyProperty.Register("ExWidth", typeof(double), typeof(ExRadioButton),
                new PropertyMetadata((double) 0));

        public double ExWidth
        {
            get { return (double)GetValue(ExWidthProperty); }
            set { SetValue(ExWidthProperty, value); }
        }

        public static readonly DependencyProperty ExHeightProperty =
            DependencyProperty.Register("ExHeight", typeof(double), typeof(ExRadioButton),
                new PropertyMetadata((double) 0));

        public double ExHeight
        {
            get { return (double)GetValue(ExHeightProperty); }
            set { SetValue(ExHeightProperty, value); }
        }

        /// <summary>
        /// Image size is kept apart from ExWidth and ExHeight so a template can size the picture
        /// independently of the button's outer box.
        /// </summary>
        public static readonly DependencyProperty ImgWidthProperty =
            DependencyProperty.Register("ImgWidth", typeof(double), typeof(ExRadioButton),
                new PropertyMetadata((double) 0));

        public double ImgWidth
        {
            get { return (double)GetValue(ImgWidthProperty); }
            set { SetValue(ImgWidthProperty, value); }
        }

        public static readonly DependencyProperty ImgHeightProperty =
            DependencyProperty.Register("ImgHeight", typeof(double), typeof(ExRadioButton),
                new PropertyMetadata((double) 0));

        public double ImgHeight
        {
            get { return (double)GetValue(ImgHeightProperty); }
            set { SetValue(ImgHeightProperty, value); }
        }

        /// <summary>
        /// A null default means no image is shown until a source is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty ImgSourceProperty =
            DependencyProperty.Register("ImgSource", typeof(ImageSource), typeof(ExRadioButton),
                new PropertyMetadata(null));

        public ImageSource ImgSource
        {
            get { return (ImageSource)GetValue(ImgSourceProperty); }
            set { SetValue(ImgSourceProperty, value); }
        }

        /// <summary>
        /// This property is typed int, so the plain 0 default matches without a cast.
        /// </summary>
        public static readonly DependencyProperty DatasCountProperty =
            DependencyProperty.Register("DatasCount", typeof(int), typeof(ExRadioButton),
                new PropertyMetadata(0));

        public int DatasCount
        {
            get { return (int)GetValue(DatasCountProperty); }
            set { SetValue(DatasCountProperty, value); }
        }
    }
}
