// Stand-in for the control library's image browser (TS.ControlLibV2.Controls.ImageBrowserV2): a window
// that shows one image of a keyed set at a time; Left/Right step through the set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TS.ControlLibV2.Controls
{
    public class ImageBrowserV2 : Window
    {
        private readonly List<string> _keys;
        private readonly Dictionary<string, string> _paths;
        private readonly System.Windows.Controls.Image _image = new System.Windows.Controls.Image { Stretch = Stretch.Uniform };
        private int _index;

        private ImageBrowserV2(Dictionary<string, string> paths, string selectedKey)
        {
            _paths = new Dictionary<string, string>(paths);
            _keys = _paths.Keys.ToList();
            _index = Math.Max(0, _keys.IndexOf(selectedKey));
            Width = 900;
            Height = 640;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = Brushes.Black;
            Content = _image;
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Left && _index > 0) _index--;
                else if (e.Key == Key.Right && _index < _keys.Count - 1) _index++;
                ShowCurrent();
            };
            ShowCurrent();
        }

        public static ImageBrowserV2 Show(Window owner, Dictionary<string, string> paths, string selectedKey)
        {
            var browser = new ImageBrowserV2(paths, selectedKey) { Owner = owner };
            browser.Show();
            return browser;
        }

        /// <summary>Sets the file of one image, e.g. once it has been downloaded.</summary>
        public void UpdateImage(string key, string path)
        {
            if (!_paths.ContainsKey(key))
            {
                _keys.Add(key);
            }
            _paths[key] = path;
            ShowCurrent();
        }

        private void ShowCurrent()
        {
            Title = _keys.Count == 0 ? string.Empty : string.Format("{0}/{1}", _index + 1, _keys.Count);
            _image.Source = null;
            if (_keys.Count == 0 || string.IsNullOrEmpty(_paths[_keys[_index]]))
            {
                return;
            }
            try
            {
                _image.Source = new BitmapImage(new Uri(_paths[_keys[_index]], UriKind.RelativeOrAbsolute));
            }
            catch (Exception)
            {
                // A file that cannot be decoded leaves the view empty.
            }
        }
    }
}
