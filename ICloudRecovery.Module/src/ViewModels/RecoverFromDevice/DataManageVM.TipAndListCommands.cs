/*
 * Handles category selection and tip/list toggles for the data-management view model.
 * CheckedChanged pushes one checked state down from each attachment category to the items its
 * filter currently shows. The command properties create their RelayCommand on first read, store it
 * in a backing field and return that same instance afterwards. Each command handler only flips a
 * view-model flag.
 */
using AppService.VVM;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using System;
using System.Collections.Generic;
using System.Linq;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : ViewModelBase
    {
        /// <summary>选择分类</summary>
        private void CheckedChanged(List<AttachmentsModelVM> items, bool isChecked)
        {
            // ToList copies the list, so the loop walks a snapshot taken at entry.
            foreach (AttachmentsModelVM item in items.ToList<AttachmentsModelVM>())
            {
                // The category gets a definite true or false, never null, even if it was partly
                // checked before.
                item.IsChecked = new bool?(isChecked);

                // Only sub-items in ItemsFilter are changed; items hidden by the filter keep their
                // selection.
                foreach (var sub_item in item.ItemsFilter.ToList())
                {
                    // Each of the five attachment types sets its own IsSelected. A sub-item of any
                    // other type is left unchanged.
                    if (sub_item is AttachPhotoModel photo_model)
                    {
                        photo_model.IsSelected = isChecked;
                        continue;
                    }
                    if (sub_item is AttachVideoModel video_model)
                    {
                        video_model.IsSelected = isChecked;
                        continue;
                    }
                    if (sub_item is AttachAudioModel audio_model)
                    {
                        audio_model.IsSelected = isChecked;
                        continue;
                    }
                    if (sub_item is AttachDocumentModel doc_model)
                    {
                        doc_model.IsSelected = isChecked;
                        continue;
                    }
                    if (sub_item is AttachOtherDocModel other_model)
                    {
                        other_model.IsSelected = isChecked;
                        continue;
                    }
                }
            }
        }

        public RelayCommand CloseDataRevCommand
        {
            get
            {
                if (this._closeDataRevCommand == null)
                {
                    // Built once on first access. Later reads return the same command object.
                    this._closeDataRevCommand = new RelayCommand(new Action<object>(CloseDataRevTip), null);
                }
                return _closeDataRevCommand;
            }
        }

        private void CloseDataRevTip(object para)
        {
            this.IsShowDataRevTip = false;
        }

        public RelayCommand ShowiCloudListCmd
        {
            get
            {
                if (this._showiCloudListCmd == null)
                {
                    this._showiCloudListCmd = new RelayCommand(new Action<object>(ShowiCloudList), null);
                }
                return _showiCloudListCmd;
            }
        }

        private void ShowiCloudList(object obj)
        {
            IsShowiCloudList = true;
        }

        public RelayCommand SelectAllTypeCommand
        {
            get
            {
                if (this._selectAllTypeCommand == null)
                {
                    // This canExecute always returns true, unlike the null passed by the other two
                    // commands.
                    _selectAllTypeCommand = new RelayCommand(new Action<object>(SelectAllType), (para) => true);
                }
                return _selectAllTypeCommand;
            }
        }
    }
}
