/*
 * Shows an avatar image for the model in DataContext: a contact, a chat, or a chat view model. The
 * constructor sets the default user image and hooks DataContextChanged. Each change posts work to
 * the dispatcher, which picks a picture from the model's thumbnail or downloaded file, or else a
 * default resource chosen by the kind of chat. GetBitmapFromFilePath loads a file into a frozen
 * bitmap and falls back to the default user image on any failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using UltDataLibs.DataAnalysis;
using System.IO;
using System.Linq;

namespace ICloudRecovery.Module.Controls.MsgControls
{
    /// <summary>
    /// HeadImage.xaml 的交互逻辑
    /// </summary>
    public partial class HeadImage : UserControl
    {
        public HeadImage()
        {
            InitializeComponent();
            // Shown until the first DataContext change resolves a picture, and kept when the new
            // context matches none of the handled types.
            headImage.ImageSource = App.Current.TryFindResource("UserDefault") as BitmapImage;
            DataContextChanged -= HeadImage_DataContextChanged;
            DataContextChanged += HeadImage_DataContextChanged;
            this.Unloaded += HeadImage_Unloaded;
        }

        private void HeadImage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ChatVM chat)
            {
                var info = chat.Info;

            }
        }

        private void HeadImage_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            HeadImage hi = sender as HeadImage;
            // Deferred with InvokeAsync, so the branches read DataContext as it is when the work
            // runs, not e.NewValue; after several quick changes, each posted call uses the latest
            // context.
            App.Current.Dispatcher.InvokeAsync(() =>
            {
                if (hi.DataContext is ContactModel cm)
                {
                    StructContactData cont = cm.Data;
                    if (string.IsNullOrEmpty(cont.thumb_path))
                    {
                        hi.headImage.ImageSource = App.Current.TryFindResource("UserDefault") as BitmapSource;
                    }
                    else
                    {
                        hi.headImage.ImageSource = GetBitmapFromFilePath(cont.thumb_path);
                    }
                }
                else if (hi.DataContext is ChatModel chat)
                {
                    // is_group is numeric on ChatModel, where 1 means group, but a string on
                    // ChatVM below.
                    if (chat.Data.is_group == 1)
                    {
                        // Takes the first member with a thumbnail path whose file exists. A member
                        // whose path points to a missing file is skipped, and if none is left the
                        // group default is used.
                        var p = chat.Data.members.Where(x => !string.IsNullOrEmpty(x.thumb_path)).FirstOrDefault(x => File.Exists(x.thumb_path));
                        if (p != null)
                        {
                            hi.headImage.ImageSource = GetBitmapFromFilePath(p.thumb_path);
                        }
                        else
                        {
                            hi.headImage.ImageSource = App.Current.TryFindResource("GroupDefault") as BitmapSource;
                        }
                    }
                    else
                    {
                        // A one-to-one chat uses its only member's picture; zero or several
                        // members give the user default.
                        if (chat.Data.members.Count == 1)
                        {
                            var member = chat.Data.members[0];
                            if (File.Exists(member.thumb_path))
                            {
                                hi.headImage.ImageSource = GetBitmapFromFilePath(member.thumb_path);
                            }
                            else
                            {
                                hi.headImage.ImageSource = App.Current.TryFindResource("UserDefault") as BitmapSource;
                            }
                        }
                        else
                        {
                            hi.headImage.ImageSource = App.Current.TryFindResource("UserDefault") as BitmapSource;
                        }
                    }
                }
                else if (hi.DataContext is ChatVM chat1)
                {
                    // Equals on the boxed values is false when Info is null; the next branch skips
                    // that case too, so the current image stays.
                    if (Equals(DownloadFileStatus.DownloadSuccess, chat1.Info?.Status))
                    {
                        // The status can say downloaded while the file is gone. The default then
                        // follows is_group: "1" gives group, "0" user and "2" broadcast, and any
                        // other value keeps the current image.
                        if (!File.Exists(chat1.Info.Path))
                        {
                            //默认头像
                            if (chat1.Data.is_group == "1")
                            {
                                hi.headImage.ImageSource = App.Current.TryFindResource("GroupDefault") as BitmapSource;
                            }
                            else if (chat1.Data.is_group == "0")
                            {
                                hi.headImage.ImageSource = App.Current.TryFindResource("UserDefault") as BitmapSource;
                            }
                            else if (chat1.Data.is_group == "2")
                            {
                                hi.headImage.ImageSource =
                                    App.Current.TryFindResource("BroadCastDefault") as BitmapImage;
                            }
                        }
                        else
                        {
                            hi.headImage.ImageSource = GetBitmapFromFilePath(chat1.Info.Path);
                        }
                    }
                    else if (chat1.Info != null)
                    {
                        if (chat1.Data.is_group == "1")
                        {
                            hi.headImage.ImageSource = App.Current.TryFindResource("GroupDefault") as BitmapSource;
                        }
                        else if (chat1.Data.is_group == "0")
                        {
                            hi.headImage.ImageSource = App.Current.TryFindResource("UserDefault") as BitmapSource;
                        }
                        else if (chat1.Data.is_group == "2")
                        {
                            hi.headImage.ImageSource = App.Current.TryFindResource("BroadCastDefault") as BitmapImage;
                        }
                    }
                }
            });
        }

        private BitmapImage GetBitmapFromFilePath(string filePath)
        {
            try
            {
                // FileShare.Read lets other readers keep the file open while it is decoded.
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    // OnLoad decodes the whole stream during EndInit, which lets the using block
                    // close the stream right after.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = stream;
                    bitmapImage.EndInit();
                    // Freezing makes the bitmap immutable and usable from other threads.
                    bitmapImage.Freeze();
                    return bitmapImage;
                }
            }
            catch (Exception)
            {
                // A missing or undecodable file gives the default user image, even in the group
                // and broadcast branches.
                return (App.Current.TryFindResource("UserDefault") as BitmapImage);
            }
        }
    }
}
