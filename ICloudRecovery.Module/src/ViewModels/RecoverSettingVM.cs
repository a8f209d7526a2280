/*
 * Keeps the export format chosen for each data type and the recovery folder for a settings dialog,
 * and stores them as JSON in a settings file. LoadSettings fills AllCombos and ExportPath on the
 * UI dispatcher, either from the first settings file that GetReadableSettingCfgFile finds or from
 * LoadDefaultSettings. It then recomputes PDF availability and hides data types that are outside
 * the list set by SetShowedDataTypes. The dialog commands change these values only in memory:
 * Confirm writes them to the path chosen once by ResolveWritableSettingCfgFile and sets
 * settingChanged so the next read reloads, and Cancel reloads to drop the edits. GetRecoverFormat
 * and GetRecoverPath let other code read the saved choices through the shared Instance.
 */
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels
{
    /// <summary>
    /// One format option in a combo: Content holds the file extension, such as ".pdf", and
    /// IsAvailable is recomputed for PDF entries whenever settings are loaded.
    /// </summary>
    public class ComboItemModel
    {
        private string _content;
        private bool _isAvailable;

        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set { _isAvailable = value; }
        }
    }

    /// <summary>
    /// One data type's row in the dialog; the whole object, including combo_show and
    /// combo_current_index, is serialized into the settings file, so renaming these properties
    /// changes the JSON keys and existing files no longer map onto them.
    /// </summary>
    public class DataTypeCombo
    {
        public DataManageType combo_type { get; set; }
        public string combo_title { get; set; }
        public ObservableCollection<ComboItemModel> combo_items { get; set; }
        /// <summary>
        /// The selected option; after loading from the file it can be a different object from the
        /// equal entry in combo_items, which is why LoadSettings matches it by Content.
        /// </summary>
        public ComboItemModel combo_current { get; set; }
        /// <summary>
        /// Position of combo_current within combo_items, or -1 when no entry matches.
        /// </summary>
        public int combo_current_index { get; set; }
        /// <summary>
        /// Saved with the row, but overwritten by LoadSettings whenever a non-empty showedDataTypes
        /// filter is set.
        /// </summary>
        public Visibility combo_show { get; set; }
    }

    /// <summary>
    /// Root object of the settings file: the list of combos plus the recovery folder under the JSON
    /// key recoverPath.
    /// </summary>
    public class AllSettings
    {
        public ObservableCollection<DataTypeCombo> combos { get; set; }
        public string recoverPath { get; set; }
    }

    /// <summary>
    /// 数据恢复设置
    /// </summary>
    public class RecoverSettingVM : ViewModelBase
    {
        /// <summary>
        /// Settings file next to the application's binaries; used for saving when that folder is
        /// writable, and still read as a fallback otherwise.
        /// </summary>
        private readonly string _legacySettingCfgFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "RecoverSetting.dat");
        /// <summary>
        /// Per-user settings file under LocalApplicationData, in a subfolder named after this
        /// assembly; used for saving when the application folder cannot be written.
        /// </summary>
        private readonly string _userSettingCfgFile = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "Peldabex",
            typeof(RecoverSettingVM).Assembly.GetName().Name,
            "RecoverSetting.dat");
        /// <summary>
        /// Cache for SettingCfgFile, so the write probe in ResolveWritableSettingCfgFile runs only
        /// once per instance.
        /// </summary>
        private string _resolvedSettingCfgFile;

        /// <summary>
        /// Path used for saving and tried first for reading; it is resolved lazily on first access.
        /// </summary>
        private string SettingCfgFile
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_resolvedSettingCfgFile))
                {
                    _resolvedSettingCfgFile = ResolveWritableSettingCfgFile();
                }

                return _resolvedSettingCfgFile;
            }
        }
        /// <summary>
        /// Set by the dialog's owner; called with true after a successful save and with false on
        /// cancel.
        /// </summary>
        public System.Action<bool?> CloseAction { get; set; }
        /// <summary>
        /// Data types allowed to show in the dialog; when it is empty no filtering is applied, and
        /// combo_show keeps whatever the file or the defaults gave.
        /// </summary>
        private List<DataManageType> showedDataTypes = new List<DataManageType>();

        private static RecoverSettingVM _instance;
        /// <summary>
        /// Shared instance, created on first access with double-checked locking; the constructor is
        /// public, so separately created instances do not share its state.
        /// </summary>
        public static RecoverSettingVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_objLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new RecoverSettingVM();
                        }
                    }
                }
                return _instance;
            }
        }
        private static readonly object _objLock = new object();

        /// <summary>
        /// 标志setting文件是否发生变更
        /// </summary>
        private bool settingChanged = true;
        /// <summary>
        /// Replaced by the deserialized collection when a file is loaded, but cleared and refilled
        /// in place for defaults, so bindings see either a property change or collection changes.
        /// </summary>
        private ObservableCollection<DataTypeCombo> _allCombos = new ObservableCollection<DataTypeCombo>();
        public ObservableCollection<DataTypeCombo> AllCombos
        {
            get { return _allCombos; }
            set
            {
                _allCombos = value;
                RaisePropertyChanged("AllCombos");
            }
        }

        /// <summary>
        /// Recovery folder; it starts empty, and an empty value forces the next LoadSettings to
        /// reload.
        /// </summary>
        private string _exportPath = string.Empty;
        public string ExportPath
        {
            get { return _exportPath; }
            set
            {
                _exportPath = value;
                RaisePropertyChanged("ExportPath");
            }
        }

        public RecoverSettingVM()
        {
        }

        #region 加载数据
        private RelayCommand _loadDialogCommand;
        /// <summary>
        /// Created once and reused, so bindings always receive the same command instance.
        /// </summary>
        public RelayCommand LoadDialogCommand
        {
            get
            {
                if (_loadDialogCommand == null)
                    _loadDialogCommand = new RelayCommand(LoadDialog);
                return _loadDialogCommand;
            }
        }

        /// <summary>
        /// Reloads from disk each time, so the dialog shows the saved values rather than any
        /// unsaved edits.
        /// </summary>
        void LoadDialog(object para)
        {
            //当打开对话框、切换配置组时触发 加载配置文件，强制覆盖默认初始化数据
            LoadSettings(true);
        }

        /// <summary>
        /// Runs synchronously on the UI thread through Dispatcher.Invoke because it changes bound
        /// collections; any exception, such as one from a malformed file, is logged, and the method
        /// still returns 0.
        /// </summary>
        public int LoadSettings(bool forceInit)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // settingChanged starts true, so the first call always loads; later non-forced
                    // calls reuse the in-memory values until Confirm sets the flag again or
                    // ExportPath or AllCombos becomes empty.
                    if (forceInit || string.IsNullOrWhiteSpace(ExportPath) || AllCombos.Count <= 0 || settingChanged)
                    {
                        ExportPath = string.Empty;
                        AllCombos.Clear();

                        // Computed once per load and applied to every PDF option, because browser
                        // availability can differ from when the file was saved.
                        bool isoffice = CanExportPdf();
                        // May return a path that does not exist, in which case the defaults are
                        // built instead.
                        var settingFile = GetReadableSettingCfgFile();
                        if (File.Exists(settingFile))
                        {
                            string text = File.ReadAllText(settingFile);  //加载目标文件
                            AllSettings setting = JsonConvert.DeserializeObject<AllSettings>(text);  //反序列化目标字符串
                            // Replaces the collection instead of filling the cleared one; the
                            // setter raises the change notice.
                            AllCombos = setting.combos;
                            ExportPath = setting.recoverPath;
                            foreach (var each_combo in AllCombos)
                            {
                                // Only the first entry containing ".pdf" is updated; in the
                                // defaults each combo has at most one such entry.
                                var pdf_model = each_combo.combo_items.FirstOrDefault(x => x.Content.Contains(".pdf"));  //PDF格式项
                                if (pdf_model != null)
                                {
                                    pdf_model.IsAvailable = isoffice;
                                }
                                // Set separately because the selected object may not be the same
                                // instance as the list entry above.
                                if (each_combo.combo_current.Content.Contains(".pdf"))  //当前选中项是pdf，引入可用情况
                                {
                                    each_combo.combo_current.IsAvailable = isoffice;  //只要Office不在，PDF项就不可用了
                                }

                                // Example: for a saved Messages row with ".pdf" selected and no
                                // browser found, the PDF entry becomes unavailable, so the
                                // selection falls to ".html", the first available item, and the
                                // index below becomes 0.
                                each_combo.combo_current = each_combo.combo_current.IsAvailable
                                    ? each_combo.combo_current
                                    : each_combo.combo_items.FirstOrDefault(x => x.IsAvailable);  //当导出格式不可用，那么自动切换
                                // Matched by Content ignoring case rather than by reference; if
                                // nothing matches, IndexOf receives null and yields -1.
                                each_combo.combo_current_index =
                                    each_combo.combo_items.IndexOf(each_combo.combo_items.FirstOrDefault(x =>
                                        x.Content.Equals(each_combo.combo_current.Content,
                                            System.StringComparison.CurrentCultureIgnoreCase)));  //设置选中项索引
                            }
                        }
                        else
                        {
                            LoadDefaultSettings(isoffice);
                        }
                        // Not reached when loading throws, so a failed load is retried on the next
                        // call.
                        settingChanged = false;
                    }

                    // Applied on every call, forced or not, so a new list from SetShowedDataTypes
                    // takes effect without rereading the file.
                    if (showedDataTypes.Count > 0)
                    {
                        foreach (var each in AllCombos)
                        {
                            // Example: after SetShowedDataTypes yields only Contacts and Notes,
                            // those two rows are Visible and every other row is Collapsed.
                            each.combo_show = showedDataTypes.Contains(each.combo_type) ? Visibility.Visible : Visibility.Collapsed;  //允许显示的，设置为可见
                        }
                        // Raised explicitly because combo_show is a plain property on
                        // DataTypeCombo, and changing it notifies nothing by itself.
                        RaisePropertyChanged("AllCombos");
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Info("RecoverSettingVM LoadSettings ex: " + e.ToString());
                }
            });
            return 0;
        }

        /// <summary>
        /// Appends fourteen rows to AllCombos without clearing it, so callers clear first, as
        /// LoadSettings does; returns 0 on success and -1 after logging an exception.
        /// </summary>
        public int LoadDefaultSettings(bool canExportPdf)
        {
            try
            {
                //默认恢复路径为桌面
                ExportPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

                // Contacts
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.Contacts,
                    combo_title = "ListView_Parameter_Contacts",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".csv", IsAvailable = true },
                        new ComboItemModel() { Content = ".vcf", IsAvailable = true }
                    }
                });

                // Messages
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.Messages,
                    combo_title = "ListView_Parameter_Messages",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf }
                    }
                });

                // CallHistory
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.CallHistory,
                    combo_title = "ListView_Parameter_CallHistory",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf },
                        new ComboItemModel() { Content = ".csv", IsAvailable = true },
                    }
                });

                // Calendars
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.Calendars,
                    combo_title = "ListView_Parameter_Calendar",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf }
                    }
                });

                // Reminders
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.Reminders,
                    combo_title = "ListView_Parameter_Reminders",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf }
                    }
                });


                // Notes
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.Notes,
                    combo_title = "ListView_Parameter_Notes",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf }
                    }
                });

                // Bookmarks
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.Bookmarks,
                    combo_title = "ListView_Parameter_SafariBookmarks",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf },
                        new ComboItemModel() { Content = ".csv", IsAvailable = true }
                    }
                });

                // Safari History
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.SafariHistory,
                    combo_title = "ListView_Parameter_SafariHistory",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf },
                        new ComboItemModel() { Content = ".csv", IsAvailable = true }
                    }
                });

                // Calculator
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.Calculator,
                    combo_title = "CalculatorRecord",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf },
                        new ComboItemModel() { Content = ".csv", IsAvailable = true }
                    }
                });

                // FaceTime
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.FaceTime,
                    combo_title = "ListView_Parameter_FaceTime",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf },
                        new ComboItemModel() { Content = ".csv", IsAvailable = true }
                    }
                });

                // WhatsApp
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.WhatsApp,
                    combo_title = "ListView_Parameter_WhatsAppMessage",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf }
                    }
                });

                // Line
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.Line,
                    combo_title = "ListView_Parameter_LINEMessage",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf }
                    }
                });

                // KakaoTalk
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.KakaoTalk,
                    combo_title = "kakaotalk",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf }
                    }
                });

                //Viber
                AllCombos.Add(new DataTypeCombo()
                {
                    combo_type = DataManageType.Viber,
                    combo_title = "ListView_Parameter_ViberMessages",
                    combo_items = new ObservableCollection<ComboItemModel>() {
                        new ComboItemModel() { Content = ".html", IsAvailable = true },
                        new ComboItemModel() { Content = ".pdf", IsAvailable = canExportPdf }
                    }
                });


                //格式初始化
                foreach (var each in AllCombos)
                {
                    // Every default row lists an always-available ".html" first, so this picks
                    // ".html" and the index below is 0 for every row.
                    each.combo_current = each.combo_items.FirstOrDefault(x => x.IsAvailable);  //当导出格式不可用，那么自动切换
                    each.combo_current_index = each.combo_items.IndexOf(each.combo_current);  //设置选中项索引
                    // Defaults show every row; LoadSettings then collapses the rows outside
                    // showedDataTypes when that list is non-empty.
                    each.combo_show = Visibility.Visible;
                }
            }
            catch (System.Exception e)
            {
                Logger.Info("RecoverSettingVM LoadDefaultSettings ex: " + e.ToString());
                // LoadSettings, the caller, does not use this value.
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// PDF output is offered only when BrowserChecker reports a non-blank result.
        /// </summary>
        private bool CanExportPdf()
        {
            return !string.IsNullOrWhiteSpace(BrowserChecker.DetectAvailableBrowser());
        }
        #endregion

        #region 设置恢复路径
        private RelayCommand _selectPathCommand;
        public RelayCommand SelectPathCommand
        {
            get
            {
                if (_selectPathCommand == null)
                    _selectPathCommand = new RelayCommand(OnSelectPath);
                return _selectPathCommand;
            }
        }

        /// <summary>
        /// Sends a usage report, then opens a folder picker that starts at ExportPath; only an OK
        /// result changes ExportPath, and nothing is saved until Confirm.
        /// </summary>
        void OnSelectPath(object para)
        {
            try
            {
                // GA Report: 点击 设置-选择路径
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                    ICR_GAHelper.GetAllCoreFuncSource(), // cf
                    null,
                    0,
                    GACategory.Setting,
                    GAction.Click_Select_Setting,
                    new Dictionary<string, string>(),
                    null
                );

                // 选择路径为当前路径
                CommonOpenFileDialog dlg = new CommonOpenFileDialog()
                {
                    IsFolderPicker = true,  //设为true将变为文件夹浏览对话框
                    EnsurePathExists = true,  //验证指定的路径是否存在
                    AllowNonFileSystemItems = false,  //不允许非文件系统项
                    Multiselect = false,  //不能多选
                    ShowPlacesList = true,  //显示"最近使用的文件夹"、"收藏的文件夹"列表
                    DefaultDirectory = ExportPath,  //设置路径
                };

                // Cancelling the picker leaves ExportPath unchanged.
                if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    ExportPath = dlg.FileName;
                }
            }
            catch (System.Exception e)
            {
                Logger.Info("RecoverSettingVM selPath ex: " + e.ToString());
            }
        }
        #endregion

        #region 打开恢复路径
        private RelayCommand _openPathCommand;
        public RelayCommand OpenPathCommand
        {
            get
            {
                if (_openPathCommand == null)
                    _openPathCommand = new RelayCommand(OnOpenPath);
                return _openPathCommand;
            }
        }

        /// <summary>
        /// Reports the click, then opens the recovery folder only when ExportPath names an existing
        /// directory; otherwise nothing happens.
        /// </summary>
        void OnOpenPath(object para)
        {
            try
            {
                // GA Report: 点击 设置-打开路径
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                    ICR_GAHelper.GetAllCoreFuncSource(), // cf
                    null,
                    0,
                    GACategory.Setting,
                    GAction.Click_Open_Setting,
                    new Dictionary<string, string>(),
                    null
                );

                // 打开路径
                if (!string.IsNullOrWhiteSpace(ExportPath)
                    && Directory.Exists(ExportPath))
                {
                    // Passes the folder path to Process.Start so the shell opens it; failures are
                    // logged below.
                    Process.Start(ExportPath);
                }
            }
            catch (System.Exception e)
            {
                Logger.Info("RecoverSettingVM openPath ex: " + e.ToString());
            }
        }
        #endregion

        #region 取消选择
        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand(OnCancel);
                return _cancelCommand;
            }
        }
        /// <summary>
        /// A forced reload from disk discards in-memory edits to formats and folder before the
        /// owner closes the dialog with false.
        /// </summary>
        void OnCancel(object para)
        {
            // 还原原有设置
            LoadSettings(true);
            CloseAction?.Invoke(false);
        }
        #endregion

        #region 确认选择
        private RelayCommand _confirmCommand;
        public RelayCommand ConfirmCommand
        {
            get
            {
                if (_confirmCommand == null)
                    _confirmCommand = new RelayCommand(OnConfirm);
                return _confirmCommand;
            }
        }

        /// <summary>
        /// Saves AllCombos and ExportPath as JSON to SettingCfgFile, marks the settings as changed,
        /// closes the dialog with true, then sends one usage report per row.
        /// </summary>
        void OnConfirm(object para)
        {
            try
            {
                AllSettings settings = new AllSettings();
                settings.combos = AllCombos;
                settings.recoverPath = ExportPath;

                var savePath = SettingCfgFile;
                // Creates the settings folder first, since the per-user path may not exist yet; a
                // blank directory name skips this step.
                var saveDir = Path.GetDirectoryName(savePath);
                if (!string.IsNullOrWhiteSpace(saveDir))
                {
                    Directory.CreateDirectory(saveDir);
                }

                string text = JsonConvert.SerializeObject(settings);

                // A write failure jumps to the catch, so the dialog stays open and settingChanged
                // keeps its value.
                File.WriteAllText(savePath, text);
                Logger.Info("RecoverSettingVM OnConfirm saved: " + savePath);
                // Makes the next LoadSettings reread the file even when the call is not forced.
                settingChanged = true;
                // The dialog is closed before the reports below are sent; they still run
                // afterwards.
                CloseAction?.Invoke(true);
                // Example: with fourteen rows, fourteen reports are sent, each labelled with the
                // data type name and the selected extension, or "" when none is selected.
                foreach (var com in AllCombos)
                {
                    var DataType = com?.combo_type.ToString();  //选择的数据类型
                    var Format = com?.combo_current?.Content;  //选择的格式

                    // GA Report: 点击 设置--确认
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                        ICR_GAHelper.GetAllCoreFuncSource(), // cf
                        null,
                        0,
                        GACategory.Setting,
                        GAction.Click_Confirm_Setting,
                        new Dictionary<string, string>()
                        {
                            { "Label1", DataType ?? "" }, // Label Name1
                            { "Label2", Format ?? "" }, // Label Value1
                        },
                        null
                    );
                }
            }
            catch (System.Exception e)
            {
                // Logs the resolved target path together with the exception.
                Logger.Info($"RecoverSettingVM OnConfirm ex: {e}, savePath={SettingCfgFile}");
            }
        }
        #endregion

        #region 对外通用设置接口
        /// <summary>
        /// 获取待导出格式
        /// </summary>
        /// <param name="dmt"></param>
        /// <returns></returns>
        public RecoverFormat GetRecoverFormat(DataManageType dmt)
        {
            // Reloads only when needed, so repeated calls reuse the in-memory settings.
            LoadSettings(false);

            var CurrentCombo = AllCombos.FirstOrDefault(x => x.combo_type == dmt);
            // A missing row or selection gives "", which Str2Enum turns into RF_html.
            return Str2Enum(CurrentCombo?.combo_current?.Content ?? "");
        }
        /// <summary>
        /// 获取数据恢复路径
        /// </summary>
        /// <returns></returns>
        public string GetRecoverPath()
        {
            LoadSettings(false);  //非强制初始化
            return ExportPath;
        }

        /// <summary>
        /// Maps an extension to RecoverFormat ignoring case; for example ".PDF" gives RF_pdf, and
        /// anything unlisted, including "", gives RF_html.
        /// </summary>
        private RecoverFormat Str2Enum(string formatStr)
        {
            RecoverFormat dmt = RecoverFormat.RF_html;
            switch (formatStr.ToLower())
            {
                case ".html":
                    dmt = RecoverFormat.RF_html;
                    break;
                case ".csv":
                    dmt = RecoverFormat.RF_csv;
                    break;
                case ".vcf":
                    dmt = RecoverFormat.RF_vcf;
                    break;
                case ".pdf":
                    dmt = RecoverFormat.RF_pdf;
                    break;
            }

            return dmt;
        }

        /// <summary>
        /// 设置不同恢复流程，可暂时开放的Setting界面项
        /// </summary>
        /// <param name="datas">iCloud的List<DiskFolder>或First任何DM界面的DataTypeItems</param>
        public void SetShowedDataTypes(object datas)
        {
            try
            {
                // Cleared first, so each call replaces the previous filter instead of adding to
                // it.
                showedDataTypes.Clear();
                // Any other argument, including null, falls through to the device branch, which
                // reads DataManageVM's item lists instead of datas.
                if (datas is List<Model.iCloud.DiskFolder> icloudDatas)
                {
                    foreach (var data in icloudDatas)
                    {
                        // Several categories can map to the same type, so duplicates may be added;
                        // LoadSettings only uses Contains, so they do not change the result.
                        showedDataTypes.Add(ConvertiCloudDataType(data.CategoryType));
                    }
                }
                else
                {
                    foreach (var data in ViewModels.RecoverFromDevice.DataManageVM.Instance.DataTypeItems)
                    {
                        showedDataTypes.Add(data.SwitchType);
                    }
                    foreach (var data in ViewModels.RecoverFromDevice.DataManageVM.Instance.ThreePartDataTypeItems)
                    {
                        showedDataTypes.Add(data.SwitchType);
                    }
                }
            }
            catch (System.Exception e)
            {
                // The list keeps whatever entries were added before the exception.
                Logger.Info("RecoverSettingVM SetShowedDataTypes ex: " + e.ToString());
            }
        }
        /// <summary>
        /// Attachment categories map to their parent type, and None or unlisted categories map to
        /// iCloud.
        /// </summary>
        private DataManageType ConvertiCloudDataType(Model.iCloud.ICloudCategoryType icloudType)
        {
            DataManageType dmt = DataManageType.iCloud;
            switch (icloudType)
            {
                case Model.iCloud.ICloudCategoryType.ICloudDisk:
                    dmt = DataManageType.iCloud;
                    break;
                case Model.iCloud.ICloudCategoryType.ICloudPhoto:
                    dmt = DataManageType.Photos;
                    break;
                case Model.iCloud.ICloudCategoryType.ICloudVideo:
                    dmt = DataManageType.PhotoVideo;
                    break;
                case Model.iCloud.ICloudCategoryType.ICloudContact:
                    dmt = DataManageType.Contacts;
                    break;
                case Model.iCloud.ICloudCategoryType.ICloudNote:
                    dmt = DataManageType.Notes;
                    break;
                case Model.iCloud.ICloudCategoryType.ICloudNoteAttach:
                    dmt = DataManageType.Notes;
                    break;
                case Model.iCloud.ICloudCategoryType.ICloudReminder:
                    dmt = DataManageType.Reminders;
                    break;
                case Model.iCloud.ICloudCategoryType.ICloudCalendar:
                    dmt = DataManageType.Calendars;
                    break;
                case Model.iCloud.ICloudCategoryType.ICloudCalendarAttach:
                    dmt = DataManageType.Calendars;
                    break;
                case Model.iCloud.ICloudCategoryType.None:
                    break;
                default:
                    break;
            }

            return dmt;
        }

        /// <summary>
        /// 解析应用当前可用的设置文件路径，兼容旧版放在安装目录下的文件。
        /// </summary>
        private string GetReadableSettingCfgFile()
        {
            // Read order is the resolved save path, then the application-folder file, then the
            // per-user file; for example, when the application folder is read-only the save path
            // is the per-user file, but until a save creates it, an older file in the application
            // folder is read.
            var currentPath = SettingCfgFile;
            if (File.Exists(currentPath))
            {
                return currentPath;
            }

            if (!string.Equals(currentPath, _legacySettingCfgFile, System.StringComparison.OrdinalIgnoreCase)
                && File.Exists(_legacySettingCfgFile))
            {
                return _legacySettingCfgFile;
            }

            if (!string.Equals(currentPath, _userSettingCfgFile, System.StringComparison.OrdinalIgnoreCase)
                && File.Exists(_userSettingCfgFile))
            {
                return _userSettingCfgFile;
            }

            // No file exists in any location, so the caller builds defaults.
            return currentPath;
        }

        /// <summary>
        /// 优先兼容旧版安装目录，但在安装目录只读时切换到当前用户的本地应用数据目录。
        /// </summary>
        private string ResolveWritableSettingCfgFile()
        {
            try
            {
                if (CanWriteToDirectory(System.AppDomain.CurrentDomain.BaseDirectory))
                {
                    return _legacySettingCfgFile;
                }
            }
            catch (System.Exception e)
            {
                Logger.Info($"RecoverSettingVM ResolveWritableSettingCfgFile baseDir ex: {e}");
            }

            // Reached when the probe fails or throws; the per-user folder itself is not probed,
            // and OnConfirm creates it when saving.
            return _userSettingCfgFile;
        }

        /// <summary>
        /// 探测设置目录是否可写。
        /// </summary>
        private bool CanWriteToDirectory(string directoryPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(directoryPath))
                {
                    return false;
                }

                // Creating an existing directory does nothing, so this matters only for a missing
                // folder; a denied create throws and yields false.
                Directory.CreateDirectory(directoryPath);
                // A fresh GUID name keeps probes from colliding with each other or with leftover
                // files, and CreateNew fails rather than overwriting.
                var probePath = Path.Combine(directoryPath, $".recover_setting_{System.Guid.NewGuid():N}.tmp");
                // DeleteOnClose removes the probe file when the stream is disposed, so a
                // successful check leaves nothing behind.
                using (new FileStream(
                    probePath,
                    FileMode.CreateNew,
                    FileAccess.Write,
                    FileShare.None,
                    1,
                    FileOptions.DeleteOnClose))
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
                // Any failure, such as access being denied, counts as not writable.
                return false;
            }
        }
        #endregion
    }
}
