/*
 * Holds one video entry for the list and the preview window, which receives it as an IPreview:
 * path, name, size, preview image, type, duration and a deleted flag, plus a selection flag that
 * is the only property raising a change notification.
 */
using TS.ControlLibV2.Bases;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;

namespace ICloudRecovery.Module.ViewModels.Manager.Videos
{
    public class VideoInfo : NotifyPropertyChangedBase, IPreview
    {
        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Equal values return early, so bound views are notified only when the selection
                // really changes.
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public string Path { get; set; }

        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string PreviewImage { get; set; }
        public FileType Type { get; set; }
        public float Duration { get; set; }
        public bool IsDeleted { get; set; }
    }
}
