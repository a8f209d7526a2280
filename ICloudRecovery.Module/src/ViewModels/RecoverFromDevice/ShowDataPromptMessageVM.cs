using AppService.VVM;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// The prompt shown after a device backup ends with an error (device left normal mode, disk
    /// full, backup failed). A new Instance is set for every prompt; PromptContent holds its text.
    /// </summary>
    public class ShowDataPromptMessageVM : ViewModelBase
    {
        public static ShowDataPromptMessageVM Instance { get; set; }

        private string _promptContent;

        public string PromptContent
        {
            get { return _promptContent; }
            set
            {
                _promptContent = value;
                RaisePropertyChanged("PromptContent");
            }
        }
    }
}
