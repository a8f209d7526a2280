/*
 * Shows DisplayText with every character after the first ShowLength replaced by an asterisk,
 * rebuilding the TextBlock's Inlines from scratch on each DisplayText change.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace ICloudRecovery.Module.Controls
{
    public class UnRegisterTextBlock : System.Windows.Controls.TextBlock
    {


        /// <summary>
        /// Defaults to 0, which masks the whole text, and has no change callback, so a new value
        /// takes effect only at the next DisplayText change.
        /// </summary>
        public static readonly DependencyProperty ShowLengthProperty =
              DependencyProperty.Register(
                      "ShowLength",
                      typeof(int), // dependency's data type
                      typeof(UnRegisterTextBlock), // above type's declarer
                      new PropertyMetadata(0)
              );
        public static readonly DependencyProperty DisplayTextProperty =
             DependencyProperty.Register(
                     "DisplayText",
                     typeof(string), // dependency's data type
                     typeof(UnRegisterTextBlock), // above type's declarer
                     new PropertyMetadata(string.Empty, OnDisplayTextChanged)
             );
        public UnRegisterTextBlock()
        {
        }

        private void UnRegisterTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UnRegisterTextBlock tb = sender as UnRegisterTextBlock;
            HandlerSizeChange(tb);
        }

        public int ShowLength
        {
            get { return (int)GetValue(ShowLengthProperty); }
            set { SetValue(ShowLengthProperty, value); }
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        private static void OnDisplayTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UnRegisterTextBlock tb = (UnRegisterTextBlock)d;
            HandlerSizeChange( tb);
        }
        private static void HandlerSizeChange(UnRegisterTextBlock tb) {
            // Inlines is cleared first so runs from an earlier text do not pile up.
            tb.Inlines.Clear();
            if (string.IsNullOrEmpty(tb.DisplayText))
            {
                tb.Inlines.Add(new Run() { Text = string.Empty });
            }
            else if (tb.DisplayText.Length > tb.ShowLength)
            {
                // ShowLength must not be negative, since Substring throws on a negative length.
                tb.Inlines.Add(new Run() { Text = tb.DisplayText.Substring(0, tb.ShowLength) });
                tb.Inlines.Add(new Run() { Text = tb.GetStarString(tb.DisplayText.Length - tb.ShowLength) });
            }
            else
            {
                tb.Inlines.Add(new Run() { Text = tb.DisplayText });
            }
        }
        /// <summary>
        /// Returns count asterisks; a count of zero or less gives an empty string.
        /// </summary>
        private string GetStarString(int count)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                builder.Append("*");
            }
            return builder.ToString();
        }


    }
}
