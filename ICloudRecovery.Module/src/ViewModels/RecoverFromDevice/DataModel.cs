/*
 * Holds one bindable data unit for the data-management panel: each property setter stores its
 * value in a backing field and raises a change notification. TypeDataCount works differently and
 * batches its notifications. The first assignment in a burst sets _isChanged and starts a
 * background task. That task waits 500 ms, clears the flag, raises the change and sends a
 * messenger message. Assignments made while the flag is set only update the field.
 */
using AppService.VVM;
using log4net;
using TS.MvvmLight.Messaging;
using ICloudRecovery.Module.Enum;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using TS.Foundation.Data.Backup;
using System.Windows;
using DeviceProcessor.iCloud.Enums.Interlayers;
using iCloudDataType = DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType;
using TS.Common.Helper;
using TS.Json;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// 代表数据管理界面的数据单元模型。
    /// </summary>
    public class DataModel : ViewModelBaseOld
    {
        #region 数据属性

        /// <summary>
        /// 获取或者设置该数据单元是否被选中。
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // There is no equality check, so every assignment raises a notification, even when
                // the value is the same; the other plain setters in this class follow the same
                // pattern.
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// 切换做标记。
        /// </summary>
        public bool IsSwitched
        {
            get => _isSwitched;
            set
            {
                _isSwitched = value;
                RaisePropertyChanged("IsSwitched");
            }
        }

        /// <summary>
        /// 获取或者设置该数据单元的类型名称。
        /// </summary>
        public string TypeName
        {
            get => _typeName;
            set
            {
                _typeName = value;
                RaisePropertyChanged("TypeName");
            }
        }

        /// <summary>
        /// 获取或者设置该数据单元的图片路径。
        /// </summary>
        public string ImgPath
        {
            get => _imgPath;
            set
            {
                _imgPath = value;
                RaisePropertyChanged("ImgPath");
            }
        }

        /// <summary>
        /// 获取或者设置该类型下数据文件的个数。
        /// </summary>
        public int TypeDataCount
        {
            get => _typeDataCount;
            set
            {
                // The field is written before the throttle check, so the getter already returns
                // the newest count while a notification is still pending.
                _typeDataCount = value;
                // While a delayed notification is pending, later sets stop here. For example,
                // setting 1, 2 and 3 within 500 ms raises a single notification after the delay,
                // and bindings then read 3.
                if (_isChanged) return;
                _isChanged = true;
                // The notification and message are raised from a thread-pool thread, not the
                // thread that set the value, so handlers run off the caller's thread.
                Task.Run(() => {
                    Thread.Sleep(500);
                    // The flag is cleared before raising, so a set that arrives during or after
                    // the notification opens a new 500 ms window rather than being lost.
                    _isChanged = false;
                    RaisePropertyChanged(); //  属性改变的通知事件
                    // The payload is always true; receivers registered on the
                    // DataManageFindFileCount token learn only that some count changed, not which
                    // unit changed or its value.
                    Messenger.Default.Send(true, MessengerToken.DataManageFindFileCount);
                });
            }
        }

        /// <summary> 数据是否被选中的类型。 </summary>
        public DataSelectedType SelectedType
        {
            // This reads UnSelect until it is first assigned, because of the field initializer.
            get => _selectedType;
            set
            {
                _selectedType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 指示数据单元的类型。
        /// </summary>
        public BackupOptionType DataType
        {
            get => _dataType;
            set
            {
                _dataType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 指示数据单元的切换类型。
        /// </summary>
        public DataManageType SwitchType
        {
            get => _switchType;
            set
            {
                _switchType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary> 指示数据单元的大类。 </summary>
        public DataCategory DataCategoryType
        {
            // This defaults to DataCategory.ThirdApp through the field initializer, so a unit that
            // never sets its category is treated as a third-party app.
            get => _dataCategory;
            set
            {
                _dataCategory = value;
                RaisePropertyChanged();
            }
        }

        /// <summary> 存储是否有新APP出现的标识位图。 </summary>
        public bool IsNewAppFlag
        {
            set
            {
                _isNewApp = value;
                RaisePropertyChanged();
            }
            get => _isNewApp;
        }

        /// <summary>
        /// 指示数据单元是否正在加载。
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set {
                _isLoading = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region 辅助属性

        /// <summary>
        /// 辅助时间统计器。
        /// </summary>
        Stopwatch sw = Stopwatch.StartNew();

        /// <summary> 是否需要改变。 </summary>
        bool _isChanged;

        /// <summary> 指向是否选中的私有位图。 </summary>
        /// <remarks> 多数字段被<see cref="IsSelected"/>引发改变和通知。 </remarks>
        bool _isSelected;

        /// <summary>
        /// 做标记 。
        /// </summary>
        bool _isSwitched;

        /// <summary>
        /// 指向名称的私有位图。
        /// </summary>
        string _typeName;

        /// <summary>
        /// 指向图片路径的私有位图。
        /// </summary>
        string _imgPath;

        /// <summary> 存储类型下数据文件的个数。 </summary>
        int _typeDataCount;

        /// <summary> 是否选中的类型字段。 </summary>
        DataSelectedType _selectedType = DataSelectedType.UnSelect;
        /// <summary>
        /// 数据的类型。
        /// </summary>
        BackupOptionType _dataType;

        /// <summary> 数据切换类型。 </summary>
        DataManageType _switchType;

        /// <summary> 数据的大类型。 </summary>
        DataCategory _dataCategory = DataCategory.ThirdApp;

        /// <summary> 是否有新APP的内置字段。 </summary>
        bool _isNewApp;
        /// <summary>
        /// 正在加载字段。
        /// </summary>
        bool _isLoading;

        /// <summary>
        /// 内置字段，存储数据文件的的数量。
        /// </summary>
        int _count;


        /// <summary>
        /// 内置字段，存储icloud类型。
        /// </summary>
        iCloudDataType _icloudType;

        /// <summary>
        /// 获取或者设置数据文件的的数量。
        /// </summary>
        public int Count
        {
            get => _count;
            set
            {
                // Unlike TypeDataCount, Count is not throttled, and each assignment notifies
                // immediately on the setting thread.
                _count = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 把数据集单元进行转化iCloudDataType；
        /// </summary>
        public iCloudDataType iCloudType
        {
            get => _icloudType;
            set
            {
                // Holds the iCloud data type that this unit maps to, set alongside DataType by
                // whoever builds the unit.
                _icloudType = value;
                RaisePropertyChanged();
            }
        }

        #endregion
    }
}
