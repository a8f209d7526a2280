/*
 * Code-behind for the music manager view, which binds it to the shared MusicManagerVM.Instance.
 */
using System.Windows.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Music;

namespace ICloudRecovery.Module.Views.Manager.Music
{
    public partial class MusicManagerView
    {
        public MusicManagerView()
        {
            InitializeComponent();
            this.DataContext = MusicManagerVM.Instance;
        }
    }
}
