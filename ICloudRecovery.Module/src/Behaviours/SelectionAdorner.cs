/*
 * Adorner that draws a drag-selection rectangle over its adorned element. A caller sets
 * StartPosition and EndPosition during a mouse drag and toggles IsDragging. All three are
 * registered with AffectsRender, so each change re-runs OnRender, which draws only while dragging.
 * OnIsDraggingChanged shows the adorner when dragging starts and collapses it when dragging ends.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Clipboard=System.Windows.Forms.Clipboard;

namespace ICloudRecovery.Module.Behaviours
{
    /// <summary>
    /// 鼠标拖拽框选
    /// </summary>
    public class SelectionAdorner:Adorner
    {
        /// <summary>
        /// Defaults to false. Its change callback drives Visibility.
        /// </summary>
        public static DependencyProperty IsDraggingProperty = DependencyProperty.Register("IsDragging", typeof(bool), typeof(SelectionAdorner), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnIsDraggingChanged));

        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }

        /// <summary>
        /// Corner positions in the adorner's coordinates. They may be given in either order,
        /// because Rect(Point, Point) normalizes them.
        /// </summary>
        public static DependencyProperty StartPositionProperty = DependencyProperty.Register("StartPosition", typeof(Point), typeof(SelectionAdorner), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender));

        public Point StartPosition
        {
            get { return (Point)GetValue(StartPositionProperty); }
            set { SetValue(StartPositionProperty, value); }
        }

        public static DependencyProperty EndPositionProperty = DependencyProperty.Register("EndPosition", typeof(Point), typeof(SelectionAdorner), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender));

        public Point EndPosition
        {
            get { return (Point)GetValue(EndPositionProperty); }
            set { SetValue(EndPositionProperty, value); }
        }

        /// <summary>
        /// Fill for the rectangle. The default is a semi-transparent blue with alpha 0x50 out of
        /// 0xFF, so the content underneath stays visible. That default brush instance is shared by
        /// every adorner that leaves Cover unset.
        /// </summary>
        public static readonly DependencyProperty CoverProperty =
            DependencyProperty.Register("Cover", typeof(Brush), typeof(SelectionAdorner), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x50, 0xAD, 0xD8, 0xE6))));

        public Brush Cover
        {
            get { return (Brush)GetValue(CoverProperty); }
            set { SetValue(CoverProperty, value); }
        }

        public const int KEYEVENTF_KEYDOWN = 0x0; //键盘按下
        public const int KEYEVENTF_KEYUP = 0x2; //键盘释放
        public const byte VK_SHIFT = 0x10; // SHIFT key
        public const byte VK_CONTROL = 0x11; //CTRL key

        /// <summary>
        /// P/Invoke of user32 keybd_event, which takes a virtual-key code such as the constants
        /// above together with a KEYEVENTF flag.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]

        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        public SelectionAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // Assigning false equals the default, so OnIsDraggingChanged does not run here.
            // Visibility keeps its initial value until the first real change.
            this.IsDragging = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn while not dragging, so old positions never show.
            if (this.IsDragging)
            {
                var fromPoint = new Point(StartPosition.X, StartPosition.Y);
                var endPoint = new Point(EndPosition.X, EndPosition.Y);
                if (endPoint.Y > fromPoint.Y)
                    endPoint.Y -= 0;
                else
                    endPoint.Y += 0;
                if (endPoint.X > fromPoint.X)
                    fromPoint.X -= 0;
                else
                    endPoint.X += 0;
                var t = new SolidColorBrush(System.Windows.Media.Colors.LightBlue);

                // Start (100,50) and End (40,80) give a rectangle at (40,50) sized 60x30. The
                // border is a 1-unit light blue pen over the Cover fill.
                drawingContext.DrawRectangle(this.Cover, new System.Windows.Media.Pen(t, 1), new Rect(fromPoint, endPoint));
            }
            base.OnRender(drawingContext);
        }

        private static void OnIsDraggingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var adorner = sender as SelectionAdorner;
            if ((bool)e.NewValue)
            {
                // Visibility is assigned only when it differs, which avoids a needless property
                // change.
                if (adorner.Visibility != Visibility.Visible)
                    adorner.Visibility = Visibility.Visible;
            }
            else
            {
                if (Visibility.Collapsed != adorner.Visibility)
                    adorner.Visibility = Visibility.Collapsed;
            }
        }
    }
}
