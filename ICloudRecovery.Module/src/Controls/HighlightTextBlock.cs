/*
 * Shows a string with every case-insensitive occurrence of a search key in separate, coloured
 * runs, and fits the result into MaxWidth. Changing Key, DisplayText or SearchCount makes
 * CreateHighLightText build a new list of runs. Assigning that list to TextLine fires the callback
 * that shortens the first run and copies the runs into Inlines. The derived control shortens long
 * text in the middle on each size change before highlighting. The last class renders a label, a
 * full-width colon and a value as three runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ICloudRecovery.Module.Controls;

public class HighlightTextBlock : TextBlock
{
    /// <summary>
    /// Changing Key re-renders the current DisplayText, so the highlight follows the search term
    /// without the text being set again.
    /// </summary>
    public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(string), typeof(HighlightTextBlock), new PropertyMetadata(null, OnKeyPropertyChanged));
    public static readonly DependencyProperty StartMarkProperty = DependencyProperty.Register("StartMark", typeof(string), typeof(HighlightTextBlock));
    /// <summary>
    /// The callback passes the new value itself to CreateHighLightText; a null or empty value
    /// clears Text.
    /// </summary>
    public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(string), typeof(HighlightTextBlock), new PropertyMetadata(null, OnDisTextChanged, null));
    /// <summary>
    /// Colours are stored as strings and parsed by BrushConverter only when runs are built, so a
    /// value must be in a form that converter accepts.
    /// </summary>
    public static readonly DependencyProperty HighLightBrushProperty = DependencyProperty.Register("HighLightBrush", typeof(string), typeof(HighlightTextBlock), new PropertyMetadata("#EB9B17"));
    /// <summary>
    /// An empty value means a transparent background. CreateKeyItem caches the parsed brush in the
    /// static _bgb on first use, so later values, on this or any instance, do not change the
    /// background of matches it builds.
    /// </summary>
    public static readonly DependencyProperty HightLightBgBrushProperty = DependencyProperty.Register("HightLightBgBrush", typeof(string), typeof(HighlightTextBlock), new PropertyMetadata(string.Empty));
    /// <summary>
    /// Values above 1 replace the text with just the count; 0 or 1 highlight the matches inside the
    /// text.
    /// </summary>
    public static readonly DependencyProperty SearchCountProperty = DependencyProperty.Register("SearchCount", typeof(int), typeof(HighlightTextBlock), new PropertyMetadata(0, CreateHighLightText));
    public static readonly DependencyProperty IsLongTextProperty = DependencyProperty.Register("IsLongText", typeof(bool), typeof(HighlightTextBlock), new PropertyMetadata(false));
    /// <summary>
    /// CreateHighLightText assigns a new list each time, so this property's changed callback fires
    /// on every rebuild.
    /// </summary>
    public static readonly DependencyProperty TextLineProperty = DependencyProperty.Register("TextLine", typeof(List<Inline>), typeof(HighlightTextBlock), new PropertyMetadata(null, OnTextLinesPropertychangedchanged));
    private static string lastDisplaText = string.Empty;
    private static string lastKey = string.Empty;
    /// <summary>
    /// Shared by every instance and filled once, from the first control whose text gets a
    /// highlighted match.
    /// </summary>
    private static Brush _bgb = null;

    /// <summary>
    /// Resolved from the IoC container on construction; MeasureTextWidth reads its current culture
    /// to choose the flow direction.
    /// </summary>
    private AppService.Component.ILanguageService lanService;
    /// <summary>
    /// Built from the font properties on first measurement and reused afterwards, so later font
    /// changes do not alter measured widths.
    /// </summary>
    private Typeface _face;
    public HighlightTextBlock()
    {
        lanService = AppService.Core.IoC.Get<AppService.Component.ILanguageService>();
    }


    private bool IsTextTrimmed(TextBlock textBlock)
    {
        var type = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
        var formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, type, textBlock.FontSize, textBlock.Foreground);
        return formattedText.Width > textBlock.Width;
    }

    private void HighlightTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var textBlock = sender as HighlightTextBlock;

        if (IsTextTrimmed(textBlock))
        {
            System.Windows.Controls.ToolTipService.SetToolTip(textBlock, textBlock.DisplayText);
        }
        else
        {
            System.Windows.Controls.ToolTipService.SetToolTip(textBlock, null);
        }
    }
    public string Key
    {
        get => (string)GetValue(KeyProperty);
        set => SetValue(KeyProperty, value);
    }


    /// <summary>
    /// Uses the stored DisplayText, since only the key changed.
    /// </summary>
    private static void OnKeyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as HighlightTextBlock).CreateHighLightText(d as HighlightTextBlock, (d as HighlightTextBlock).DisplayText);
    }

    private void SetDefault(List<Inline> lines)
    {
        BrushConverter bc = new BrushConverter();
        System.Windows.Media.Brush brush = (System.Windows.Media.Brush)bc.ConvertFromString("#F3F6F9");
        System.Windows.Media.Brush transBrush = (System.Windows.Media.Brush)bc.ConvertFromString("Transparent");
        if (lines?.Count > 0)
            foreach (var item in lines)
            {
                if (item is Run)
                {
                    item.Foreground = brush;
                    item.Background = transBrush;
                }
            }
    }
    public string StartMark
    {
        get { return (string)GetValue(StartMarkProperty); }
        set { SetValue(StartMarkProperty, value); }
    }


    public string DisplayText
    {
        get { return (string)GetValue(DisplayTextProperty); }
        set { SetValue(DisplayTextProperty, value); }
    }



    private static void OnDisTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var text = e.NewValue as string;
        (d as HighlightTextBlock).CreateHighLightText(d as HighlightTextBlock, text);
    }

    public string HighLightBrush
    {
        get { return (string)GetValue(HighLightBrushProperty); }
        set { SetValue(HighLightBrushProperty, value); }
    }

    public string HightLightBgBrush
    {
        get { return (string)GetValue(HightLightBgBrushProperty); }
        set { SetValue(HightLightBgBrushProperty, value); }
    }

    public int SearchCount
    {
        get { return (int)GetValue(SearchCountProperty); }
        set { SetValue(SearchCountProperty, value); }
    }

    public List<Inline> TextLine
    {
        get { return (List<Inline>)GetValue(TextLineProperty); }
        set { SetValue(TextLineProperty, value); }
    }

    public bool IsLongText
    {
        get { return (bool)GetValue(IsLongTextProperty); }
        set { SetValue(IsLongTextProperty, value); }
    }

    /// <summary>
    /// Always empties Inlines first, so a null list leaves the control blank. Lists of two or more
    /// runs, as built when a match is found, are fitted to MaxWidth. A single run, such as the
    /// search count, is added unchanged.
    /// </summary>
    private static void OnTextLinesPropertychangedchanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        HighlightTextBlock html = d as HighlightTextBlock;
        if (html != null)
        {
            html.Inlines.Clear();

            var inlines = e.NewValue as List<Inline>;
            if (inlines != null)
            {
                var key = html.Key;
                if (inlines.Count >= 2 && !inlines[0].Equals(key))
                {
                    // The ellipsis width is padded by one device-independent unit as a margin.
                    var ellipsesWidth = html.MeasureTextWidth("...");
                    //省略号宽度
                    ellipsesWidth = ellipsesWidth + 1;
                    var keyWidth = html.MeasureTextWidth(key);
                    //如果搜索关键字的字符宽度超过最大宽度，则直接显示关键字...
                    if (keyWidth + ellipsesWidth >= html.MaxWidth)
                    {
                        // MaxWidth is infinite unless set, so this branch runs only for a bounded
                        // control. The first run's text is saved before the list is cleared. An
                        // ellipsis goes in front unless that text equals the key. The key is
                        // rebuilt as typed, not in the casing found in the text, falling back to
                        // #FF0AB3CB and Transparent when the colour strings are empty.
                        var keyPreviousText = string.Empty;
                        if (inlines.Count > 0)
                        {
                            keyPreviousText = ((Run)inlines[0]).Text;
                        }
                        inlines.Clear();
                        if (!keyPreviousText.Equals(key))
                            inlines.Add(new Run("..."));
                        inlines.Add(new Run(key) { Foreground = new BrushConverter().ConvertFromString(string.IsNullOrEmpty(html.HighLightBrush) ? "#FF0AB3CB" : html.HighLightBrush) as Brush, Background = _bgb == null ? new BrushConverter().ConvertFromString(string.IsNullOrEmpty(html.HightLightBgBrush) ? "Transparent" : html.HightLightBgBrush) as Brush : _bgb });
                    }

                    else
                    {
                        //临界宽度
                        var maxWidth = html.MaxWidth - keyWidth;
                        //头部内容的宽度
                        if (!string.IsNullOrEmpty(html.StartMark))
                        {
                            double startWidth = html.MeasureTextWidth(html.StartMark);
                            maxWidth -= startWidth;
                        }
                        // Only the first run is measured and shortened. That run is the text
                        // before the first match, or the match itself when the text starts with
                        // the key; later runs stay as built.
                        var previousText = ((Run)inlines[0]).Text.ToString();
                        var previousTextWidth = html.MeasureTextWidth(previousText);

                        if (previousTextWidth > maxWidth)
                        {
                            // Room for one ellipsis is reserved, and for a second when runs follow
                            // the match. Example: MaxWidth 200, key 40 and no StartMark leave 160;
                            // with an ellipsis of 12 and three runs, 136 remains for the kept
                            // text.
                            maxWidth = maxWidth - ellipsesWidth;
                            if (inlines.Count > 2)
                            {
                                maxWidth = maxWidth - ellipsesWidth;
                            }

                            // Repeatedly drops characters from the front. Each step estimates from
                            // the average character width how many to cut, plus 2. Example: width
                            // 300, max 200, 30 chars means average 10, so cut (100/10)+2 = 12. The
                            // shortened string is then written back to the run after an ellipsis.
                            for (int i = 2; i < previousText.Length;)
                            {

                                // previousText is reassigned, so cuts add up across passes. The
                                // loop stops once the rest fits, or once the next cut would reach
                                // its end, and then keeps the remainder as it is.
                                previousText = previousText.Substring(i);
                                var width = html.MeasureTextWidth(previousText);
                                if (width <= maxWidth)
                                    break;
                                i = (int)((width - maxWidth) / (width / previousText.Length)) + 2;
                            }
                            ((Run)inlines[0]).Text = html.StartMark + "..." + previousText;
                        }
                        else if (!string.IsNullOrEmpty(html.StartMark))
                            ((Run)inlines[0]).Text = html.StartMark + previousText;

                    }
                }
                html.Inlines.AddRange(inlines);
            }
        }
    }

    /// <summary>
    /// Gives the unwrapped single-line width in this control's font and size, counting trailing
    /// spaces. Only the culture name ar-AE switches to right-to-left flow, and the formatting
    /// culture is always invariant.
    /// </summary>
    internal double MeasureTextWidth(string text)
    {

        if (_face == null)
        {
            _face = new Typeface(this.FontFamily, FontStyle,
                                                  FontWeight, FontStretch);
        }

        System.Windows.FlowDirection flow;
        if (lanService.CurrentInfo.Culture.Name == "ar-AE")
        {
            flow = System.Windows.FlowDirection.RightToLeft;
        }
        else
        {
            flow = System.Windows.FlowDirection.LeftToRight;
        }

        FormattedText formattedText = new FormattedText(
                                      text,
                                      System.Globalization.CultureInfo.InvariantCulture,
                                      flow,
                                      _face,
                                      this.FontSize,
                                      Brushes.Black);

        return formattedText.WidthIncludingTrailingWhitespace;
    }

    /// <summary>
    /// SearchCount callback: rebuilds from the stored DisplayText.
    /// </summary>
    private static void CreateHighLightText(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        HighlightTextBlock tb = d as HighlightTextBlock;
        if (tb != null)
        {
            tb.CreateHighLightText(tb, tb.DisplayText);
        }
    }

    /// <summary>
    /// Any exception during the build is caught and ignored, leaving what the control showed
    /// before. Example: text "Photo_01" with Key "photo" and SearchCount 0 yields a highlighted run
    /// "Photo" and a plain run "_01".
    /// </summary>
    internal void CreateHighLightText(HighlightTextBlock tb, string text)
    {
        try
        {
            if (string.IsNullOrEmpty(text))
            {
                tb.Text = string.Empty;
                return;
            }

            //如果未设置关键词，则直接显示
            if (string.IsNullOrEmpty(tb.Key) || text.IndexOf(tb.Key, StringComparison.CurrentCultureIgnoreCase) < 0)
            {
                // Text without a case-insensitive match is also shown plainly, so CreateKeyItem
                // always receives at least one match.
                tb.Text = text;
                return;
            }

            var lines = new List<Inline>();
            //显示添加搜索数量的搜索结果条数
            if (tb.SearchCount <= 1)
            {
                //高亮显示关键字
                CreateKeyItem(this, text, tb.Key, lines);
            }
            else
            {
                //设置显示信息
                var run = new Run(string.Format("{0}", (tb.SearchCount)));
                lines.Add(run);
            }

            //设置文本块的内容
            tb.TextLine = lines;
        }
        catch (Exception)
        {
        }
        finally
        {
            lastDisplaText = tb.DisplayText;
            lastKey = tb.Key;
        }
    }

    /// <summary>
    /// 高亮显示关键字
    /// </summary>
    /// <param name="tb"></param>
    /// <param name="result"></param>
    /// <param name="key"></param>
    /// <param name="lines"></param>
    private static void CreateKeyItem(HighlightTextBlock tb, string result, string key, List<Inline> lines)
    {
        if (_bgb == null)
        {
            _bgb = new BrushConverter().ConvertFromString(string.IsNullOrEmpty(tb.HightLightBgBrush) ? "Transparent" : tb.HightLightBgBrush) as Brush;

        }
        // SplitText alternates unmatched and matched pieces, so a count of one means no match was
        // found.
        var texts = SplitText(result, key);
        if (texts.Count == 1)
        {
            if (!string.IsNullOrEmpty(result))
            {
                var r = new Run(result);
                lines.Add(r);
            }
        }
        else
        {
            foreach (var item in texts)
            {
                // Each piece is tested with line breaks and tabs removed, and pieces that are
                // empty after that are dropped, such as the empty piece before a match at index 0.
                // Kept runs still show the piece unchanged. A piece equal to the key, ignoring
                // case, gets the highlight foreground when HighLightBrush is set, plus the shared
                // background.
                var temStr = item.Replace("\r\n", string.Empty)
                       .Replace("\n", string.Empty)
                       .Replace("\t", string.Empty);
                if (!string.IsNullOrEmpty(temStr))
                {
                    var r = new Run(item);
                    if (temStr.Equals(key, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(tb.HighLightBrush))
                        {
                            r.Foreground = new BrushConverter().ConvertFromString(tb.HighLightBrush) as Brush;
                        }
                        r.Background = _bgb;
                    }
                    lines.Add(r);
                }
            }
        }
    }


    /// <summary>
    /// 按关键字分割文本
    /// </summary>
    /// <param name="result"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    private static List<string> SplitText(string result, string key)
    {
        // Returns pieces in the order unmatched, match, unmatched and so on, ending with the rest,
        // so n matches give 2n+1 pieces. Example: "abcABd" with key "ab" gives "", "ab", "c",
        // "AB", "d"; matches keep the casing found in the text. The only caller passes a non-empty
        // key.
        var r = new List<string>();
        var r1 = result.IndexOf(key, StringComparison.CurrentCultureIgnoreCase);
        while (r1 >= 0)
        {
            var temps = result.Substring(0, r1);
            r.Add(temps);
            result = result.Substring(temps.Length);

            var temps1 = result.Substring(0, key.Length);
            r.Add(temps1);
            result = result.Substring(temps1.Length);
            r1 = result.IndexOf(key, StringComparison.CurrentCultureIgnoreCase);
        }
        r.Add(result);
        return r;
    }
}

public class HighlighttTextBlockEx : HighlightTextBlock
{
    public HighlighttTextBlockEx()
    {
        // Removing before adding keeps a single subscription.
        this.SizeChanged -= HighlightTextBlock_SizeChanged;
        this.SizeChanged += HighlightTextBlock_SizeChanged;
    }

    private void HighlightTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var textBlock = sender as HighlighttTextBlockEx;
        if (!string.IsNullOrEmpty(textBlock.DisplayText))
        {
            // MaxWidth is infinite unless set, so shortening happens only for a bounded control.
            // With a dot, the tail keeps the three characters before the last dot and everything
            // after it, so a file extension survives.
            if (textBlock.MaxWidth < MeasureTextWidth(textBlock.DisplayText))
            {
                textBlock.Inlines.Clear();
                var tail = string.Empty;
                if (textBlock.DisplayText.Contains("."))
                {
                    // The start is kept at 0 or later; the plain-tail branch throws when the text
                    // is under 3 chars.
                    tail = textBlock.DisplayText.Substring(Math.Max(0, textBlock.DisplayText.LastIndexOf('.') - 3));
                }
                else
                {
                    tail = textBlock.DisplayText.Substring(textBlock.DisplayText.Length - 3);
                }
                var ellipsis = "...";
                // The head length estimates a character count from the width of "w", floored and
                // clamped to 0..Length. Example: "holiday_photo.jpg" gives tail "oto.jpg"; with
                // MaxWidth 100, a tail plus ellipsis 50 wide and "w" 10 wide, the head is "holid",
                // giving "holid...oto.jpg".
                var head = textBlock.DisplayText.Substring(0, Math.Max(0, Math.Min(textBlock.DisplayText.Length, (int)Math.Floor((textBlock.MaxWidth - MeasureTextWidth(tail + ellipsis)) / MeasureTextWidth("w")))));
                // The shortened string is highlighted but not stored; a later DisplayText or Key
                // change rebuilds from the full text until the next resize.
                textBlock.CreateHighLightText(textBlock, head + ellipsis + tail);
            }
            else
            {
                // Text that fits is rebuilt in full, which restores it after a widening resize.
                textBlock.CreateHighLightText(textBlock, textBlock.DisplayText);
            }
        }
        e.Handled = true;
    }
}

public class TextBlockWithStartText : TextBlock
{
    public static readonly DependencyProperty StartMarkProperty = DependencyProperty.Register("StartMark", typeof(string), typeof(TextBlockWithStartText), new PropertyMetadata(null));
    public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(string), typeof(TextBlockWithStartText), new PropertyMetadata(string.Empty, OnContentChanged));

    public string StartMark
    {
        get { return (string)GetValue(StartMarkProperty); }
        set { SetValue(StartMarkProperty, value); }
    }

    public string Content
    {
        get { return (string)GetValue(ContentProperty); }
        set { SetValue(ContentProperty, value); }
    }

    private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only Content changes rebuild the three runs, so a StartMark set later shows only after
        // the next Content change. Content starts as an empty string, so nothing is built until it
        // first changes.
        var tb = d as TextBlockWithStartText;
        tb.Inlines.Clear();
        tb.Inlines.Add(new Run { Text = tb.StartMark });
        tb.Inlines.Add(new Run { Text = "：" });
        tb.Inlines.Add(new Run { Text = e.NewValue as string });
    }
}
