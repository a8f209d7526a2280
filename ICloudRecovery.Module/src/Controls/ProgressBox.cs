/*
 * Each open progress window is kept in a shared dictionary under a new GUID string, so callers
 * hold only that id. Update and Close look the id up under a lock, then pass the change to the
 * window's own dispatcher. A null, unknown or already closed id finds nothing, and the call does
 * nothing. The window's Closed handler removes the entry, so after a close the id finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Controls
{
    /// <summary>
    /// A modeless progress window over an owner. Show opens one and returns its id; Update sets its
    /// value and text from any thread; Close closes it. When the user closes it, canClose decides
    /// whether it may close.
    /// </summary>
    public static class ProgressBox
    {
        private class Box
        {
            public Window Window;
            public ProgressBar Bar;
            public TextBlock Text;
            /// <summary>
            /// Only Close sets this, so closing from code skips the canClose check that a close by
            /// the user must pass.
            /// </summary>
            public bool Forced;
        }

        private static readonly Dictionary<string, Box> Boxes = new Dictionary<string, Box>();

        public static string Show(Window owner, string content, string title, int maximum, Func<bool> canClose, Action closed, object dataContext)
        {
            var id = Guid.NewGuid().ToString();
            var box = new Box
            {
                Bar = new ProgressBar { Maximum = maximum, Height = 8, Margin = new Thickness(0, 0, 0, 12) },
                Text = new TextBlock { Text = content, TextWrapping = TextWrapping.Wrap }
            };
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(box.Bar);
            panel.Children.Add(box.Text);
            box.Window = new Window
            {
                Title = title,
                Owner = owner,
                DataContext = dataContext,
                Content = panel,
                Width = 420,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            box.Window.Closing += (s, e) =>
            {
                // canClose runs on the UI thread while the window is closing, and returning false
                // keeps it open. With a null canClose the window always closes.
                if (!box.Forced && canClose != null && !canClose())
                {
                    e.Cancel = true;
                }
            };
            box.Window.Closed += (s, e) =>
            {
                lock (Boxes)
                {
                    // The entry is removed before closed is invoked, so the callback already finds
                    // no box for this id.
                    Boxes.Remove(id);
                }
                closed?.Invoke();
            };
            lock (Boxes)
            {
                Boxes[id] = box;
            }
            box.Window.Show();
            return id;
        }

        public static void Update(string id, double value, string content)
        {
            var box = Find(id);
            // BeginInvoke queues the change without waiting, so a worker thread calling Update is
            // not blocked.
            box?.Window.Dispatcher.BeginInvoke(new Action(() =>
            {
                box.Bar.Value = value;
                box.Text.Text = content;
            }));
        }

        public static void Close(string id)
        {
            var box = Find(id);
            // Invoke waits until Close has run on the UI thread, so the Closed handler and the
            // closed callback have run by the time Close returns.
            box?.Window.Dispatcher.Invoke(() =>
            {
                box.Forced = true;
                box.Window.Close();
            });
        }

        private static Box Find(string id)
        {
            lock (Boxes)
            {
                return id != null && Boxes.TryGetValue(id, out var box) ? box : null;
            }
        }
    }
}
