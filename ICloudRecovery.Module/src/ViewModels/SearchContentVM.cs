using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels
{
    /// <summary>
    /// 搜索框ViewModel
    /// </summary>
    public class SearchContentVM : ViewModelBase
    {
        private string searchKeyword;  //搜索内容
        public string SearchKeyword { get => searchKeyword; set { searchKeyword = value; RaisePropertyChanged("SearchKeyword"); } }

        public RelayCommand ChangeFilterDataCommand
        {
            get
            {
                return new RelayCommand((object p) =>
                {
                }, null);
            }
        }

        /// <summary>
        /// 以TextBlock控件形式显示时，用于更新搜索关键词
        /// 用HeaderedContentControl控件时"Header"的形式保存搜索关键词，在CommandParameter中读取
        /// </summary>
        public RelayCommand HightLightCommand
        {
            get
            {
                return new RelayCommand((object p) =>
                {
                    // Only spaces are trimmed; tabs and newlines stay. A null parameter throws
                    // here.
                    var searchtemp = p.ToString().TrimStart(new char[] { ' ' });
                    searchtemp = searchtemp.TrimEnd(new char[] { ' ' });
                    // The keyword is updated with the trimmed text; empty text clears the
                    // highlight.
                    SearchKeyword = searchtemp;
                }, null);
            }
        }

        /// <summary>
        /// 触发搜索功能
        /// </summary>
        public RelayCommand SearchCommand
        {
            get
            {
                // A new command object is built on every read of this property.
                return new RelayCommand((object p) =>
                {
                    var searchtemp = p.ToString().TrimStart(' ');
                    // Writes through the property, so a change notice is raised and bound views are
                    // refreshed.
                    SearchKeyword = searchtemp.TrimEnd(' ');
                }, null);
            }
        }
    }
}
