/*
 * Wraps one raw Viber call record for list display. The constructor keeps the record and queues,
 * on the UI dispatcher, the conversion of its fields into a localized name, the number, a parsed
 * time, the call direction and the duration text. IsSelected is the only property here that raises
 * change notifications, so it is how checkbox state reaches bound views.
 */
using AppService.VVM;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using System;
using System.Globalization;
using System.Windows.Threading;
using UltDataLibs.DataAnalysis;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.Manager.Call
{
    /// <summary>
    /// One row of the Viber call list, with its selection flag and its display text.
    /// </summary>
    public class ViberCallModel : ViewModelBase
    {
        private bool _isSelected;

        public ViberCallModel(StructViberCallData data)
        {
            // Data is set at once, but BeginInvoke only queues the display work. Until the
            // dispatcher runs the queued action, Name, Number, CallType and Duration stay null and
            // IsDeleted is already false.
            Data = data;
            App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // A null or empty name is shown as the localized no-name text.
                Name = string.IsNullOrEmpty(data.name) ? LanSer.GetString("ICR_ListView_CallHistory_NoName") : data.name;
                Number = data.phone_number;
                try
                {
                    // The time is parsed with invariant culture so the user's locale does not
                    // change the result. If parsing fails, the exception is swallowed and DateTime
                    // keeps default(DateTime).
                    DateTime = DateTime.Parse(data.call_time, DateTimeFormatInfo.InvariantInfo);
                }
                catch (Exception)
                {
                }
                var duration = data.duration;
                // A flags value of 0 means incoming and 1 means outgoing; any other value leaves
                // CallType null. With a zero duration, an incoming call is labelled missed and an
                // outgoing call cancelled.
                if (data.flags == 0)
                {
                    CallType = LanSer.GetString("ListView_CallHistory_Incoming");
                    if (duration == 0)
                    {
                        Duration = LanSer.GetString("ListView_CallHistory_Missed");
                    }
                }
                else if (data.flags == 1)
                {
                    CallType = LanSer.GetString("ListView_CallHistory_Outgoing");
                    if (duration == 0)
                    {
                        Duration = LanSer.GetString("ListView_CallHistory_Cancelled");
                    }
                }                   
                // Any nonzero duration replaces the label with TimeHelper's formatted duration,
                // whatever the flags.
                if (duration != 0)
                {
                    Duration = TimeHelper.NumberToDuration(duration);
                }                 
            }));                                              
            IsDeleted = false;
        }

        /// <summary>
        /// 原始数据
        /// </summary>
        public StructViberCallData Data { get; set; }

        /// <summary>
        /// 是否已删除
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 号码
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// 呼叫类型
        /// </summary>
        public string CallType { get; set; }

        /// <summary>
        /// 时长
        /// </summary>
        public string Duration { get; set; }
    }
}
