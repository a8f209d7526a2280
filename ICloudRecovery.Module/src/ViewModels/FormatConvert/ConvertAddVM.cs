/*
 * Adds HEIC or EPUB files to the shared conversion list, either through a multi-select open-file
 * dialog or by drag and drop. Both paths pass each chosen path to RecognizeAdd. RecognizeAdd
 * expands a folder one level deep and hands each file to ConvertListVM.Instance.AddToList, which
 * returns a DropErrorType code. Each caller compares the list count before and after: if nothing
 * was added it shows an error dialog chosen from the last code, otherwise it calls AddFinish. Set
 * functionType before these run, because it picks the file filter, the title key and the
 * invalid-file message.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Themes.Controls;
using log4net;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using TS.ControlLibV2.Interfaces;
using TS.UI.Presentations;
using AppService.VVM;
using AppService.Core;
using AppService.Component;

namespace ICloudRecovery.Module.ViewModels.FormatConvert
{
    /// <summary>
    /// Only one instance exists, reached through Instance, because the constructor is private.
    /// </summary>
    public class ConvertAddVM : ViewModelBase, IDragDropFiles
    {
        private ILanguageService _languageSer;
        private static readonly object _lockObj = new object();
        private static ConvertAddVM _instance;
        public static ConvertAddVM Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building one.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new ConvertAddVM();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Chooses the file filter, title and error text; any value other than HeicToJpg is treated
        /// as EPUB.
        /// </summary>
        public ConvertFunctionType functionType { get; set; }
        private ConvertAddVM()
        {
            // If the service cannot be resolved, no language handler is attached, and TitleShow is
            // refreshed only when LoadPage runs.
            _languageSer = IoC.Get<ILanguageService>();
            if (_languageSer != null)
            {
                // Removing the handler before adding it keeps it attached at most once.
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }
        }

        /// <summary>
        /// Rebuilds the title for the current functionType; it reads text through Components.LanSer
        /// rather than the stored _languageSer.
        /// </summary>
        public void LanguageChangedEventHandler(Object sender, LanguageChangedEventArgs args)
        {
            TitleShow = Components.LanSer.GetString(functionType == ConvertFunctionType.HeicToJpg ? "ICR_text1030_heic2jpg" : "ICR_text1030_epub2pdf");
        }

        private string _titleShow = string.Empty;
        public string TitleShow
        {
            get { return _titleShow; }
            set { _titleShow = value; RaisePropertyChanged("TitleShow"); }
        }
        
        private RelayCommand _loadPageCommand;
        public RelayCommand LoadPageCommand
        {
            get
            {
                if (_loadPageCommand == null)
                {
                    _loadPageCommand = new RelayCommand(LoadPage);
                }
                return _loadPageCommand;
            }
        }

        /// <summary>
        /// Sets the title when the page loads, so a functionType assigned after construction is
        /// shown; the parameter is ignored.
        /// </summary>
        void LoadPage(object para)
        {
            TitleShow = Components.LanSer.GetString(functionType == ConvertFunctionType.HeicToJpg ? "ICR_text1030_heic2jpg" : "ICR_text1030_epub2pdf");
        }

        private RelayCommand _addFileCommand;
        public RelayCommand AddFileCommand
        {
            get
            {
                if (_addFileCommand == null)
                {
                    _addFileCommand = new RelayCommand(OnAddFile);
                }
                return _addFileCommand;
            }
        }

        private void OnAddFile(object para)
        {
            // Only the string "ListAddFileButton", in any case, marks the call as coming from the
            // list view; null, other strings and non-string parameters count as the add view.
            bool addAppend = para == null ? false : (para as string)?.Equals("ListAddFileButton", StringComparison.CurrentCultureIgnoreCase) == true;
            string fileFilter = functionType == ConvertFunctionType.HeicToJpg ? "*.heic" : "*.epub";
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // For HEIC this yields the filter "(*.heic)|*.heic": a description, then the
                // pattern.
                dialog.Filter = $"({fileFilter})|{fileFilter}";
                dialog.Title = "";
                dialog.Multiselect = true;
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // The count before adding is the only success test: any growth means at least
                    // one file was accepted.
                    int oCount = ConvertListVM.Instance.AllFiles.Count;
                    int errorFlag = (int)DropErrorType.Noerror;
                    foreach (var item in dialog.FileNames)
                    {
                        // Each call overwrites errorFlag, so only the last path's code is kept;
                        // for example, if the last file chosen returns SizeZero, the size-zero
                        // text is shown whatever the earlier files returned.
                        errorFlag = RecognizeAdd(item, addAppend ? AddFileMethod.AddFromListView : AddFileMethod.AddFromAddView);
                    }

                    // Errors are reported only when nothing was added; if one of several files is
                    // accepted, the rejected ones produce no dialog.
                    if (ConvertListVM.Instance.AllFiles.Count == oCount)
                    {
                        string errorMsg = string.Empty;
                        if (errorFlag == (int)DropErrorType.NotCorrect)
                        {
                            errorMsg = Components.LanSer.GetString(functionType == ConvertFunctionType.HeicToJpg ? "ICR_text1030_notheicfile" : "ICR_text1030_notepubfile");
                        }
                        else if (errorFlag == (int)DropErrorType.SizeZero)
                        {
                            errorMsg = Components.LanSer.GetString("ICR_text1030_filesizezero");
                        }
                        else if (errorFlag == (int)DropErrorType.NoPermission)
                        {
                            errorMsg = Components.LanSer.GetString("ICR_text1030_noreadpermission");
                        }
                        else
                        {
                            // Noerror, SameRecord, Unknow and any other code land here and show
                            // the generic retry text.
                            errorMsg = Components.LanSer.GetString("ICR_text1030_addfilefailretry");
                        }

                        // If the localized lookup comes back empty, the failure is dropped
                        // silently and AddFinish is not called.
                        if (string.IsNullOrEmpty(errorMsg))
                            return;

                        OkMessageDialogCustom.ShowMessage(errorMsg, Components.LanSer.GetString("ICR_text1030_addfilefail"), Components.LanSer.GetString("ICR_text1030_ok"), MessageBoxImage.Error, System.Windows.Application.Current.MainWindow);

                        return;
                    }

                    // Reached only when the list grew.
                    ConvertListVM.Instance.AddFinish();
                }
            }
        }

        /// <summary>
        /// Takes dropped paths and ignores the name argument; it follows the same add-and-count
        /// check as OnAddFile but tags entries as AddFromDragDrop.
        /// </summary>
        public void DropFiles(string name, string[] files)
        {
            int oCount = ConvertListVM.Instance.AllFiles.Count;
            int errorFlag = (int)DropErrorType.Noerror;
            foreach (var path in files)
            {
                errorFlag = RecognizeAdd(path, AddFileMethod.AddFromDragDrop);
            }

            if (ConvertListVM.Instance.AllFiles.Count == oCount)
            {
                string errorMsg = string.Empty;
                if (errorFlag == (int)DropErrorType.NotCorrect)
                {
                    errorMsg = Components.LanSer.GetString(functionType == ConvertFunctionType.HeicToJpg ? "ICR_text1030_notheicfile" : "ICR_text1030_notepubfile");
                }
                else if (errorFlag == (int)DropErrorType.SizeZero)
                {
                    errorMsg = Components.LanSer.GetString("ICR_text1030_filesizezero");
                }
                else if (errorFlag == (int)DropErrorType.NoPermission)
                {
                    errorMsg = Components.LanSer.GetString("ICR_text1030_noreadpermission");
                }
                else
                {
                    errorMsg = Components.LanSer.GetString("ICR_text1030_addfilefailretry");
                }

                if (string.IsNullOrEmpty(errorMsg))
                    return;

                // The dialog is queued on a thread-pool task that hands it to the UI thread, so
                // DropFiles returns without waiting for it.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    Execute.OnUIThread(() =>
                    {
                        OkMessageDialogCustom.ShowMessage(errorMsg, Components.LanSer.GetString("ICR_text1030_addfilefail"), Components.LanSer.GetString("ICR_text1030_ok"), MessageBoxImage.Error, System.Windows.Application.Current.MainWindow);
                    });
                });

                return;
            }

            ConvertListVM.Instance.AddFinish();
        }

        /// <summary>
        /// Returns a DropErrorType value as an int; for a folder it is the code of the last file in
        /// it, and an empty folder yields Noerror.
        /// </summary>
        private int RecognizeAdd(string path, AddFileMethod afm)
        {
            int result = (int)DropErrorType.Noerror;
            try
            {
                // GetAttributes throws for a missing path, and the catch blocks below turn that
                // into a code.
                if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    if (Directory.Exists(path))
                    {
                        // Only the folder's top level is read, so subfolders are skipped; every
                        // file, whatever its type, goes to AddToList to be accepted or rejected.
                        var files = Directory.GetFiles(path, "*", SearchOption.TopDirectoryOnly);
                        foreach (var item in files)
                        {
                            result = ConvertListVM.Instance.AddToList(item, afm);
                        }
                    }
                }
                else
                {
                    result = ConvertListVM.Instance.AddToList(path, afm);
                }
            }
            catch (FileNotFoundException ex)
            {
                Logger.Info("RecognizeAdd exception1: " + path + ", " + ex.ToString());
                // A missing file is reported as SameRecord, which the callers show as the generic
                // retry message.
                result = (int)DropErrorType.SameRecord;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.Info("RecognizeAdd exception2: " + path + ", " + ex.ToString());
                result = (int)DropErrorType.NoPermission;
            }
            catch (Exception ex)
            {
                Logger.Info("RecognizeAdd exception3: " + path + ", " + ex.ToString());
                // Any other failure, including a missing directory, becomes Unknow.
                result = (int)DropErrorType.Unknow;
            }

            return result;
        }
    }
}
