/*
 * Attached CornerRadius property that rounds an Image's corners by masking it. On first use, the
 * change callback builds a Border inside a VisualBrush, sets that brush as the Image's OpacityMask
 * and keeps the Border sized to the image. Later changes only update that Border's radius.
 * GetParentObject supplies the Border's background.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 附加属性，实现图片圆角的
    /// </summary>
    public class ImageProperty
    {
        /// <summary>
        /// The default is 0, so the callback first runs when a non-zero radius is set.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ImageProperty), new PropertyMetadata(new CornerRadius(0), CornerRadiusChanged));//注册一个附加属性

        public static CornerRadius GetCornerRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(CornerRadiusProperty, value);
        }
        private static void CornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image img)
            {
                // The mask is built once per image, and this check also stops the SizeChanged
                // handler from being added again.
                if (img.OpacityMask == null)
                {
                    Border border = new Border();
                    // Uses the background of the nearest Border ancestor; an opaque fill is used
                    // when there is no such ancestor yet or its background is unset.
                    border.Background = GetParentObject<Border>(img)?.Background ?? Brushes.Black;//取得背景
                    // An opacity mask uses only alpha, so the image shows where the rounded Border
                    // is painted and is hidden in its cut-off corners.
                    img.OpacityMask = new VisualBrush() { Visual = border };
                    img.SizeChanged += new SizeChangedEventHandler((o, args) =>
                    {
                        border.Width = img.ActualWidth;
                        border.Height = img.ActualHeight;
                    });
                }
                // If the image already carried some other OpacityMask, this match fails and the
                // radius is not applied.
                if (img.OpacityMask is VisualBrush vb)
                {
                    if (vb.Visual is Border border)
                    {
                        border.CornerRadius = (CornerRadius)e.NewValue;
                    }
                }
            }
        }

        #region 通过递归取得一种控件的类型，在此为Border的父容器
        /// <summary>
        /// Recursively returns the nearest visual ancestor of type T, excluding objReference
        /// itself. Returns null when there is no such ancestor or objReference is null.
        /// </summary>
        public static T GetParentObject<T>(DependencyObject objReference) where T : DependencyObject
        {
            T parent = null;

            if (objReference != null)
            {
                DependencyObject parentObject = VisualTreeHelper.GetParent(objReference);   //取得控件的父亲
                if (parentObject != null)//一直循环直到找到我们想要的。
                {
                    if (parentObject is T)
                    {
                        parent = (T)parentObject;
                    }
                    else
                    {
                        parent = GetParentObject<T>(parentObject);   //通过递归来循环。
                    }
                }
            }
            return parent;
        }
        #endregion

    }
}
