/*
 * Shows the voice memo list bound to the shared VoiceMemoVM instance. Double-clicking a row opens
 * a preview window over every item, starting at the clicked one. Check changes made inside the
 * preview are pushed back into the view model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Module.Views.Manager.Photo;
using CYSAREX.Preview.Interfaces;

namespace ICloudRecovery.Module.Views.Manager.Voice
{
    /// <summary>
    /// VoiceMemo.xaml 的交互逻辑
    /// </summary>
    public partial class VoiceMemoView : UserControl
    {
        #region 多语言

        private ILanguageService LanService;
        

        #endregion
        public VoiceMemoView()
        {
            InitializeComponent();
            DataContext = VoiceMemoVM.Instance;
        }

        private void Dg_BackupBrowser_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests the element under the cursor. If the result is null or not an IPreview, no
            // window opens.
            var task = DispacherHelper.GetElementFromPoint(sender as ItemsControl,
                e.GetPosition(sender as ItemsControl));
            // The list is copied in the view model's order so the preview can step through all
            // items. Any item that is not an IPreview makes the foreach cast throw
            // InvalidCastException.
            List<IPreview> ls = new List<IPreview>();

            foreach (IPreview item in VoiceMemoVM.Instance.Items)
            {
                ls.Add(item);
            }

            if (task is IPreview provider)
            {
                // A new handler is attached to each window this opens. It asks the view model to
                // refresh its checked data after a check changes in the preview.
                PreviewWindow.Show(ls, provider, false).CheckedChanged += (s, arg)=>
                {
                    VoiceMemoVM.Instance.SetDataChecked();
                };
            }
        }
    }
}
