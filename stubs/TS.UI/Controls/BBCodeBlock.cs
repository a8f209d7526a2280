// Stand-in for the UI library's BBCode text block (TS.UI.Controls.BBCodeBlock): shows [b], [i] and
// [u] tags as formatting, other text as is.
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TS.UI.Controls
{
    public class BBCodeBlock : TextBlock
    {
        private static readonly Regex Tag = new Regex(@"\[(/?)([biu])\]", RegexOptions.IgnoreCase);

        public static readonly DependencyProperty BBCodeProperty = DependencyProperty.Register(nameof(BBCode), typeof(string), typeof(BBCodeBlock),
            new PropertyMetadata(null, (d, e) => ((BBCodeBlock)d).Parse((string)e.NewValue)));

        public string BBCode
        {
            get { return (string)GetValue(BBCodeProperty); }
            set { SetValue(BBCodeProperty, value); }
        }

        private void Parse(string code)
        {
            Inlines.Clear();
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            bool bold = false, italic = false, underline = false;
            int index = 0;
            foreach (Match m in Tag.Matches(code))
            {
                Add(code.Substring(index, m.Index - index), bold, italic, underline);
                bool on = m.Groups[1].Value.Length == 0;
                switch (char.ToLowerInvariant(m.Groups[2].Value[0]))
                {
                    case 'b': bold = on; break;
                    case 'i': italic = on; break;
                    default: underline = on; break;
                }
                index = m.Index + m.Length;
            }
            Add(code.Substring(index), bold, italic, underline);
        }

        private void Add(string text, bool bold, bool italic, bool underline)
        {
            if (text.Length == 0)
            {
                return;
            }
            Inline run = new Run(text);
            if (bold) run = new Bold(run);
            if (italic) run = new Italic(run);
            if (underline) run = new Underline(run);
            Inlines.Add(run);
        }
    }
}
