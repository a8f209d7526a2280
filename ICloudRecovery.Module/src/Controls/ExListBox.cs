/*
 * ListBox with helpers that add, remove or replace selected items in a single SetSelectedItems
 * call. It also drops the image held by video attachment items whose containers are cleared.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Controls
{
    public class ExListBox : ListBox
    {
        /// <summary>
        /// When the container of an AttachVideoModel item is cleared, its ImgSource is set to null
        /// so the item stops holding its image.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            if(item is ViewModels.Manager.Attachments.AttachVideoModel avm)
            {
                avm.ImgSource = null;
            }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }
        /// <summary>
        /// Makes the selection the union of objs and the current selection, with objs first. Null
        /// or empty objs leave the selection unchanged.
        /// </summary>
        public void SelectMulti(List<object> objs)
        {
            if (objs != null && objs.Count > 0)
            {
                var selected = new List<object>(objs);
                foreach (var item in SelectedItems)
                {
                    if(!objs.Contains(item))
                    {
                        selected.Add(item);
                    }
                }
                this.SetSelectedItems(selected);
            }
        }
        /// <summary>
        /// Keeps each currently selected item that is not in objs, and null or empty objs change
        /// nothing. Example: with A, B and C selected and objs holding B, the result is A and C.
        /// </summary>
        public void UnselectMulti(List<object> objs)
        {
            if (objs != null && objs.Count > 0)
            {
                var selected = new List<object>();
                foreach (var item in SelectedItems)
                {
                    if (!objs.Contains(item))
                    {
                        selected.Add(item);
                    }
                }
                this.SetSelectedItems(selected);
            }
        }

        /// <summary>
        /// Unlike the other two helpers, this clears the selection before the null check, so null
        /// or empty objs leave nothing selected.
        /// </summary>
        public void SelectChanged(List<object> objs)
        {
            this.SelectedItems.Clear();
            if (objs != null && objs.Count > 0)
            {
                this.SetSelectedItems(objs);
            }
        }
    }
}
