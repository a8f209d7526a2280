/*
 * Holds one filter entry. Only FiterStr raises change notification, so bound views refresh when it
 * changes. AccountIndex starts as an empty string rather than null.
 */
using AppService.VVM;

namespace ICloudRecovery.Module.ViewModels.Manager.Message
{
    public class NumberFilterModel:ViewModelBase
    {
        public string FiterType { get; set; }
        private string _fiterStr;
    
        public string FiterStr
        {
            get { return _fiterStr;}
            set
            {
                _fiterStr = value;
                RaisePropertyChanged("FiterStr");
            }
        }

        public string SearchCode { get; set; }

        public string AccountIndex { get; set; } = string.Empty;
    }
}
