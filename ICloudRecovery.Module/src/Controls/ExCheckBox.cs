/*
 * Adds dependency properties to a WPF CheckBox so that a control template or style can bind
 * selection state, sizes, images, a badge and a count. Each one is a static DependencyProperty
 * registered against ExCheckBox, with a CLR wrapper that only calls GetValue or SetValue. None
 * registers a change callback, validation or coercion, so setting a value only notifies bindings
 * and triggers.
 */
using ICloudRecovery.Module.Enum;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ICloudRecovery.Module.Controls
{
    /// <summary>
    /// CheckBox carrying selection state, sizes, icons, a new-app badge and an item count for
    /// templates to bind. It has no logic of its own.
    /// </summary>
    public class ExCheckBox : CheckBox
    {
        /// <summary>
        /// Defaults to UnSelect. Template triggers can use this in place of IsChecked to show more
        /// than two states.
        /// </summary>
        public static readonly DependencyProperty SelectTypeProperty = DependencyProperty.Register(nameof(SelectType), typeof(DataSelectedType), typeof(ExCheckBox), new PropertyMetadata(DataSelectedType.UnSelect));
        /// <summary>
        /// SelectType and IsChecked are stored separately. Setting one does not change the other,
        /// so a template that reads both depends on the caller keeping them in step.
        /// </summary>
        public DataSelectedType SelectType
        {
            // The cast cannot fail because the property is registered with
            // typeof(DataSelectedType), and WPF rejects values of any other type when SetValue is
            // called.
            get { return (DataSelectedType)GetValue(SelectTypeProperty); }
            set { SetValue(SelectTypeProperty, value); }
        }

        /// <summary>
        /// The size properties default to 0, so a template binding them directly renders nothing
        /// until a value is set.
        /// </summary>
        public static readonly DependencyProperty ExWidthProperty = DependencyProperty.Register(nameof(ExWidth), typeof(double), typeof(ExCheckBox), new PropertyMetadata((double)0));
        /// <summary>
        /// ExWidth and ExHeight form one size pair and ImgWidth and ImgHeight another. Nothing here
        /// links them, so an image larger than the outer size is not clamped.
        /// </summary>
        public double ExWidth
        {
            get { return (double)GetValue(ExWidthProperty); }
            set { SetValue(ExWidthProperty, value); }
        }

        public static readonly DependencyProperty ExHeightProperty = DependencyProperty.Register(nameof(ExHeight), typeof(double), typeof(ExCheckBox), new PropertyMetadata((double)0));
        public double ExHeight
        {
            get { return (double)GetValue(ExHeightProperty); }
            set { SetValue(ExHeightProperty, value); }
        }


        public static readonly DependencyProperty ImgWidthProperty = DependencyProperty.Register(nameof(ImgWidth), typeof(double), typeof(ExCheckBox), new PropertyMetadata((double)0));
        public double ImgWidth
        {
            get { return (double)GetValue(ImgWidthProperty); }
            set { SetValue(ImgWidthProperty, value); }
        }

        public static readonly DependencyProperty ImgHeightProperty = DependencyProperty.Register(nameof(ImgHeight), typeof(double), typeof(ExCheckBox), new PropertyMetadata((double)0));
        public double ImgHeight
        {
            get { return (double)GetValue(ImgHeightProperty); }
            set { SetValue(ImgHeightProperty, value); }
        }

        /// <summary>
        /// Empty PropertyMetadata leaves the default at null, so an Image in the template bound to
        /// ImgSource draws nothing until a source is assigned.
        /// </summary>
        public static readonly DependencyProperty ImgSourceProperty = DependencyProperty.Register(nameof(ImgSource), typeof(ImageSource), typeof(ExCheckBox), new PropertyMetadata());
        public ImageSource ImgSource
        {
            get { return (ImageSource)GetValue(ImgSourceProperty); }
            set { SetValue(ImgSourceProperty, value); }
        }


        /// <summary>
        /// IsNewAppFlag defaults to false. It has no callback, so toggling it changes no other
        /// property here.
        /// </summary>
        public static readonly DependencyProperty IsNewAppFlagProperty = DependencyProperty.Register(nameof(IsNewAppFlag), typeof(bool), typeof(ExCheckBox), new PropertyMetadata(false));
        public bool IsNewAppFlag
        {
            get { return (bool)GetValue(IsNewAppFlagProperty); }
            set { SetValue(IsNewAppFlagProperty, value); }
        }


        /// <summary>
        /// ImgNewWidth, ImgNewHeight and ImgNewSource size and fill the badge image. They are
        /// separate from the main image properties and default to 0, 0 and null.
        /// </summary>
        public static readonly DependencyProperty ImgNewWidthProperty = DependencyProperty.Register(nameof(ImgNewWidth), typeof(double), typeof(ExCheckBox), new PropertyMetadata((double)0));
        public double ImgNewWidth
        {
            get { return (double)GetValue(ImgNewWidthProperty); }
            set { SetValue(ImgNewWidthProperty, value); }
        }

        public static readonly DependencyProperty ImgNewHeightProperty = DependencyProperty.Register(nameof(ImgNewHeight), typeof(double), typeof(ExCheckBox), new PropertyMetadata((double)0));
        public double ImgNewHeight
        {
            get { return (double)GetValue(ImgNewHeightProperty); }
            set { SetValue(ImgNewHeightProperty, value); }
        }

        public static readonly DependencyProperty ImgNewSourceProperty = DependencyProperty.Register(nameof(ImgNewSource), typeof(ImageSource), typeof(ExCheckBox), new PropertyMetadata());
        public ImageSource ImgNewSource
        {
            get { return (ImageSource)GetValue(ImgNewSourceProperty); }
            set { SetValue(ImgNewSourceProperty, value); }
        }

        /// <summary>
        /// The badge is collapsed by default and is separate from IsNewAppFlag. Setting the flag
        /// alone does not show the badge.
        /// </summary>
        public static readonly DependencyProperty VisibilityNewImagProperty = DependencyProperty.Register(nameof(VisibilityNewImag), typeof(Visibility), typeof(ExCheckBox), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// A template usually binds Visibility directly, so Hidden keeps the badge's layout space
        /// while Collapsed frees it.
        /// </summary>
        public Visibility VisibilityNewImag
        {
            get { return (Visibility)GetValue(VisibilityNewImagProperty); }
            set { SetValue(VisibilityNewImagProperty, value); }
        }

        /// <summary>
        /// DatasCount has no validation, so negative values are stored and passed to the template
        /// unchanged.
        /// </summary>
        public static readonly DependencyProperty DatasCountProperty = DependencyProperty.Register(nameof(DatasCount), typeof(int), typeof(ExCheckBox), new PropertyMetadata(0));
        public int DatasCount
        {
            // Unboxing to int is safe because the registered type is int, and a value of any other
            // type fails at SetValue, not at this cast.
            get { return (int)GetValue(DatasCountProperty); }
            set { SetValue(DatasCountProperty, value); }
        }
    }
}
