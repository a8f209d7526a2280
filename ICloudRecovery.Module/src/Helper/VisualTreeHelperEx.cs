using System.Windows;
using System.Windows.Media;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Finds elements of a type (and optional name) below or above an element in the visual tree.
    /// </summary>
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// First descendant of type T (depth first) whose Name matches, or any name when name is null or empty.
        /// </summary>
        public static T GetChildObject<T>(this DependencyObject obj, string name = null) where T : FrameworkElement
        {
            if (obj == null)
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T element && (string.IsNullOrEmpty(name) || element.Name == name))
                {
                    return element;
                }
                var found = GetChildObject<T>(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Nearest ancestor of type T whose Name matches, or any name when name is null or empty.
        /// </summary>
        public static T GetParentObject<T>(this DependencyObject obj, string name = null) where T : FrameworkElement
        {
            var parent = obj == null ? null : VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                if (parent is T element && (string.IsNullOrEmpty(name) || element.Name == name))
                {
                    return element;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
