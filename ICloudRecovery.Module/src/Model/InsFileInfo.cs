using System.ComponentModel;
using DeviceProcessor.Enums.Interlayers;
using ICloudRecovery.Module.Enum;
using SqlSugar;

namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// A file of an app record that lives at a web address (Url) and is downloaded to a local
    /// Path; Status tells how far the download got.
    /// </summary>
    public class InsFileInfo : INotifyPropertyChanged
    {
        private DownloadFileStatus _status;
        private string _path;
        private string _videoImage;

        public InsFileInfo()
        {
        }

        public InsFileInfo(MediaType type)
        {
            Type = type;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [SugarColumn(IsPrimaryKey = true)]
        public string Url { get; set; }

        public MediaType Type { get; set; }

        public string FileName { get; set; }

        public string Path
        {
            get { return _path; }
            set
            {
                if (_path != value)
                {
                    _path = value;
                    RaisePropertyChanged(nameof(Path));
                }
            }
        }

        public DownloadFileStatus Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// First-frame image of a video.
        /// </summary>
        public string VideoImage
        {
            get { return _videoImage; }
            set
            {
                if (_videoImage != value)
                {
                    _videoImage = value;
                    RaisePropertyChanged(nameof(VideoImage));
                }
            }
        }

        /// <summary>
        /// The image to show: a video's first frame, otherwise the file itself.
        /// </summary>
        public string GetImage => string.IsNullOrEmpty(VideoImage) ? Path : VideoImage;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
