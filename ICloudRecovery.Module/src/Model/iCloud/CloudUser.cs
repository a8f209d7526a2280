using TS.MvvmLight;

namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// The Apple ID entered on the iCloud sign-in page.
    /// </summary>
    public class CloudUser : BindBase
    {
        private string _userName;
        private string _pwd;
        private bool _isRemember;

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    RaisePropertyChanged(nameof(UserName));
                }
            }
        }

        public string Pwd
        {
            get { return _pwd; }
            set
            {
                if (_pwd != value)
                {
                    _pwd = value;
                    RaisePropertyChanged(nameof(Pwd));
                }
            }
        }

        /// <summary>
        /// Keep the password for the next sign-in.
        /// </summary>
        public bool IsRemember
        {
            get { return _isRemember; }
            set
            {
                if (_isRemember != value)
                {
                    _isRemember = value;
                    RaisePropertyChanged(nameof(IsRemember));
                }
            }
        }
    }
}
