/*
 * Declares a note display control whose code-behind only loads its XAML and registers bindable
 * properties for the text, a numeric note type and styling, each with a default used when left
 * unset.
 */
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.Helper;
using AppService;
using System.Windows.Interop;
using AppService.Component;

namespace ICloudRecovery.Module.Controls
{
    /// <summary>
    /// NoteItemCtl.xaml 的交互逻辑
    /// </summary>
    public partial class NoteItemCtl : UserControl
    {
        public NoteItemCtl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// This string Content hides the Content inherited from UserControl and has its own
        /// ContentProperty, so setting it through a NoteItemCtl reference does not replace the
        /// control's displayed child.
        /// </summary>
        public string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        /// <summary>
        /// NoteType is an int that defaults to 1 when not set.
        /// </summary>
        public int NoteType
        {
            get { return (int)GetValue(NoteTypeProperty); }
            set { SetValue(NoteTypeProperty, value); }
        }
        public string BackBrush
        {
            get { return (string)GetValue(BackBrushProperty); }
            set { SetValue(BackBrushProperty, value); }
        }
        public string ForeBrush
        {
            get { return (string)GetValue(ForeBrushProperty); }
            set { SetValue(ForeBrushProperty, value); }
        }
        public double MaxContentWidth
        {
            get { return (double)GetValue(MaxContentWidthProperty); }
            set { SetValue(MaxContentWidthProperty, value); }
        }
        public string BorderColorBrush
        {
            get { return (string)GetValue(BorderColorBrushProperty); }
            set { SetValue(BorderColorBrushProperty, value); }
        }
        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }
        public string FailedImgPath
        {
            get { return (string)GetValue(FailedImgPathProperty); }
            set { SetValue(FailedImgPathProperty, value); }
        }
        /// <summary>
        /// Registered with NoteItemCtl as owner, so this Content is a property distinct from the
        /// one on MsgCtl and the one on ContentControl, even though all share the name.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
      DependencyProperty.Register("Content", typeof(string), typeof(NoteItemCtl));
        public static readonly DependencyProperty NoteTypeProperty =
DependencyProperty.Register("NoteType", typeof(int), typeof(NoteItemCtl), new PropertyMetadata(1));
        public static readonly DependencyProperty BackBrushProperty =
          DependencyProperty.Register("BackBrush", typeof(string), typeof(NoteItemCtl), new PropertyMetadata("#FFC5C5C5"));
        public static readonly DependencyProperty ForeBrushProperty =
         DependencyProperty.Register("ForeBrush", typeof(string), typeof(NoteItemCtl), new PropertyMetadata("#FF000000"));
        /// <summary>
        /// Metadata defaults must match the registered type, hence 360.0 and 13.0 as double
        /// literals, while the NoteType default 1 is an int to match its int registration.
        /// </summary>
        public static readonly DependencyProperty MaxContentWidthProperty =
         DependencyProperty.Register("MaxContentWidth", typeof(double), typeof(NoteItemCtl), new PropertyMetadata(360.0));
        public static readonly DependencyProperty BorderColorBrushProperty =
         DependencyProperty.Register("BorderColorBrush", typeof(string), typeof(NoteItemCtl), new PropertyMetadata("#FFFFFF"));
        public static readonly DependencyProperty TextFontSizeProperty =
         DependencyProperty.Register("TextFontSize", typeof(double), typeof(NoteItemCtl), new PropertyMetadata(13.0));
        /// <summary>
        /// The default is an empty string rather than null, so bindings read an empty path when
        /// none is set.
        /// </summary>
        public static readonly DependencyProperty FailedImgPathProperty =
         DependencyProperty.Register("FailedImgPath", typeof(string), typeof(NoteItemCtl), new PropertyMetadata(string.Empty));
    }
}
