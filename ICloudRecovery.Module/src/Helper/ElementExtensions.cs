/*
 * Extension methods that search WPF visual and logical trees for the first element of a given
 * type, optionally matched by Name without regard to case. The parent searches walk upward one
 * step at a time and never return the starting object itself. The tree searches go breadth-first
 * from the starting object, so the shallowest match wins and the start object itself can be
 * returned. Each search returns null when nothing matches. Parent searches stop at any node that
 * is not a Visual, and tree searches skip such nodes without expanding them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 元素扩展
    /// <para>快速查找元素的方法</para>
    /// </summary>
    public static class ElementExtensions
    {
        /// <summary>
        /// 在可视化树中查找父类元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindVisualParent<T>(this object obj)
            where T : FrameworkElement
        {
            // A start object that is not a DependencyObject leaves this null, so the loop never
            // runs and null is returned.
            var dependencyObject = obj as DependencyObject;

            while (dependencyObject != null)
            {
                // The walk ends at the first non-Visual node, such as a Visual3D parent, returning
                // null even if a matching ancestor lies above it.
                if (!(dependencyObject is Visual))
                {
                    return null;
                }

                // The parent is tested only after the step up, so obj itself is never a candidate.
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                if (dependencyObject is T result)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// 在可视化树中查找父类元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static T FindVisualParent<T>(this object obj, string name)
          where T : FrameworkElement
        {
            // Unlike the unnamed overload, the start object must itself be a Visual for the walk
            // to begin.
            DependencyObject dependencyObject = obj as Visual;
            while (dependencyObject != null)
            {
                if (!(dependencyObject is Visual))
                {
                    return null;
                }

                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                // Elements without a Name are skipped. Matching ignores case, so "okbutton" finds
                // an element named OkButton.
                if (dependencyObject is T result
                    && result.Name != null
                    && result.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// 在可视化树中查找子类元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindVisualTree<T>(this object obj)
          where T : FrameworkElement
        {
            // The queue gives breadth-first order: every element at one depth is checked before
            // any element one level deeper.
            Queue<object> queue = new Queue<object>();
            queue.Enqueue(obj);

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                // Non-Visual items are dropped without expanding their children.
                if (item is Visual)
                {
                    if (item is T result)
                    {
                        return result;
                    }

                    // Children are enqueued in index order, so among siblings at the same depth
                    // the lower index wins.
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(item as DependencyObject); i++)
                    {
                        queue.Enqueue(VisualTreeHelper.GetChild(item as DependencyObject, i));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 在可视化树中查找子类元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static T FindVisualTree<T>(this object obj, string name)
         where T : FrameworkElement
        {
            T element = default(T);
            Queue<object> queue = new Queue<object>();
            queue.Enqueue(obj);

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                if (item is Visual)
                {
                    if (item is T result
                        && result.Name != null
                        && result.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return result;
                    }

                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(item as DependencyObject); i++)
                    {
                        queue.Enqueue(VisualTreeHelper.GetChild(item as DependencyObject, i));
                    }
                }
            }

            // element is never assigned, so a failed search returns default(T), which is null
            // under the FrameworkElement constraint.
            return element;
        }

        /// <summary>
        /// 在逻辑树中查找父类元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindLogicalParent<T>(this object obj)
            where T : FrameworkElement
        {
            var dependencyObject = obj as DependencyObject;

            while (dependencyObject != null)
            {
                // The Visual check also applies on the logical path, so a logical parent that is
                // not a Visual, such as a content element, ends the search with null.
                if (!(dependencyObject is Visual))
                {
                    return null;
                }

                dependencyObject = LogicalTreeHelper.GetParent(dependencyObject);
                if (dependencyObject is T result)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// 在逻辑树中查找子类元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindLogicalTree<T>(this object obj)
           where T : FrameworkElement
        {
            Queue<object> queue = new Queue<object>();
            queue.Enqueue(obj);

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                // Non-Visual logical children, including content elements, are not expanded, so
                // elements nested under them are never reached.
                if (item is Visual)
                {
                    if (item is T result)
                    {
                        return result;
                    }

                    // GetChildren can yield plain content such as strings. These are enqueued but
                    // dropped by the Visual check when dequeued.
                    foreach (var temp in LogicalTreeHelper.GetChildren(item as DependencyObject))
                    {
                        queue.Enqueue(temp);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 在逻辑树中查找子类元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static T FindLogicalTree<T>(this object obj, string name)
         where T : FrameworkElement
        {
            T element = default(T);
            Queue<object> queue = new Queue<object>();
            queue.Enqueue(obj);

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                if (item is Visual)
                {
                    if (item is T result
                        && result.Name != null
                        && result.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return result;
                    }

                    foreach (var temp in LogicalTreeHelper.GetChildren(item as DependencyObject))
                    {
                        queue.Enqueue(temp);
                    }
                }
            }

            return element;
        }
    }
}
