/*
 * Extension that returns the data items of a ListBox whose item containers lie within a given
 * rectangle, found by a geometry hit test over the ListBox's visual tree.
 */
namespace ICloudRecovery.Module.Helper
{
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;


  public static class ListBoxHelper
  {
    /// <summary>
    /// 获取区域范围内的项
    /// 主要用在框选区域的ListBox中。
    /// </summary>
    /// <typeparam name="T">ListBox的数据类型</typeparam>
    /// <param name="listbox"></param>
    /// <param name="areaOfInterest">区域</param>
    /// <returns></returns>
    public static List<T> GetItemAt<T>(this ListBox listbox, Rect areaOfInterest)
    {
      List<T> ret = new List<T>();

      //几何命中测试参数集
      var parameters = new GeometryHitTestParameters(new RectangleGeometry(areaOfInterest));

      //命中测试结果处理
      HitTestResultCallback resultCallback = x =>
      {
        return HitTestResultBehavior.Continue;
      };

      //搜索命中项过滤
      HitTestFilterCallback filterCallback = x =>
      {
        // Items are gathered in the filter callback, which sees each visual the rectangle touches;
        // the result callback only keeps the walk going.
        if (x is ListBoxItem)
        {
          // The cast throws if an item's Content is not a T.
          T item = (T)(x as ListBoxItem).Content;
          ret.Add(item);
        }
        return HitTestFilterBehavior.Continue;
      };
      VisualTreeHelper.HitTest(listbox, filterCallback, resultCallback, parameters);
      return ret;
    }
  }
}
