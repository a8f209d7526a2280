/*
 * Shows an image with a loading grid in place until a non-null Source arrives, and puts the grid
 * back when Source returns to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;

namespace ICloudRecovery.Module.Controls
{
    /// <summary>
    /// PhotoCtrol.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoCtrol : UserControl
    {
        public PhotoCtrol()
        {
            this.InitializeComponent();
            // The Contains check guards the Add, since adding an element that is already in the
            // panel's children throws.
            if (!gridLayOut.Children.Contains(gridLoading))
            {
                gridLayOut.Children.Add(gridLoading);
            }
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty SourceProperty =
          DependencyProperty.Register("Source", typeof(ImageSource), typeof(PhotoCtrol), new PropertyMetadata(null, OnImageSourceChanged));

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as PhotoCtrol;
            if (e.NewValue != null)
            {
                if (control.gridLayOut.Children.Contains(control.gridLoading))
                {
                    control.gridLayOut.Children.Remove(control.gridLoading);
                }
                var newvalue = e.NewValue as ImageSource;
                // The image is assigned at Background priority after the loading grid has already
                // been removed, so the grid disappears before the picture shows; when Source
                // becomes null, img keeps its previous image.
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    control.img.Source = newvalue;
                }));
            }
            else
            {
                if (!control.gridLayOut.Children.Contains(control.gridLoading))
                {
                    control.gridLayOut.Children.Add(control.gridLoading);
                }
            }
        }
    }
}
