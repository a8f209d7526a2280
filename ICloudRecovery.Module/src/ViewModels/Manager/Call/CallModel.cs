/*
 * Turns one raw call-log record into display-ready fields for a list row: deleted flag, sort key,
 * name, number, time, call direction, location and duration text. The constructor does all of this
 * inside a synchronous Dispatcher.Invoke, so every field is filled by the time it returns. Only
 * IsSelected raises a change notification; the other properties are set once here and do not
 * notify.
 */
using System;
using System.Globalization;
using AppService.VVM;
using ICloudRecovery.Module.Helper;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.Call
{
    public class CallModel : ViewModelBase
    {
        private bool _isSelected;

        public CallModel()
        {
        }

        public CallModel(StructCallData data)
        {
            Data = data;

            // Invoke blocks the calling thread until the UI thread has run the delegate, so
            // callers on a worker thread wait here.
            App.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                //判断是否被删除
                IsDeleted = data.is_deleted == 1 ? true : data.tag.Equals("deleted") ? true : false;

                // Deleted records get "a" and the rest get "b", so an ascending string sort puts
                // deleted calls first.
                SortStr = IsDeleted ? "a" : "b";

                //姓名
                if (data.first.Length > 0 && data.last.Length > 0)
                {
                    // Both parts are joined with a space, e.g. first "Ann" and last "Lee" give
                    // "Ann Lee"; reading Length means first and last must not be null.
                    Name = data.first + " " + data.last;
                }
                else if (data.first.Length > 0)
                {
                    Name = data.first;
                }
                else if (data.last.Length > 0)
                {
                    Name = data.last;
                }
                else
                {
                    // With no name at all, a deleted record gets the unknown label and a surviving
                    // one gets the no-name label.
                    if (IsDeleted)
                    {
                        Name = AppService.Component.Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown"); // "未知名";
                    }
                    else
                    {
                        Name = AppService.Component.Components.LanSer.GetString("ICR_ListView_CallHistory_NoName");//  "无名";
                    }
                }

                //对方号码
                Number = data.address;

                //日期时间
                try
                {
                    // A datetime string that fails to parse is ignored, and DateTime keeps its
                    // default value of DateTime.MinValue.
                    DateTime = DateTime.Parse(data.datetime, DateTimeFormatInfo.InvariantInfo);
                }
                catch (Exception)
                {
                }

                int dur = (int) data.duration;

                //flags 如果是4 表示打入到本机 如果是1 表示本机打出
                //对方未接听，对方拒绝，对方忙，皆无时长
                if (data.flags == 4 || data.flags == 0)
                {
                    // Flags 4 and 0 count as incoming; a zero duration marks the call as missed.
                    // Any flag outside the two groups leaves CallType and Duration null.
                    CallType = AppService.Component.Components.LanSer.GetString("ListView_CallHistory_Incoming");
                    if (dur == 0)
                    {
                        Duration = AppService.Component.Components.LanSer.GetString("ListView_CallHistory_Missed");
                    }
                }
                else if (data.flags == 1 || data.flags == 5 || data.flags == 9)
                {
                    // Flags 1, 5 and 9 count as outgoing; a zero duration marks the call as
                    // cancelled.
                    CallType = AppService.Component.Components.LanSer.GetString("ListView_CallHistory_Outgoing");
                    if (dur == 0)
                    {
                        Duration = AppService.Component.Components.LanSer.GetString("ListView_CallHistory_Cancelled");
                    }
                }
                // The not-found marker from the source is shown as an empty location instead of
                // its raw text.
                if (data.location.Contains("RecentsNumberLocationNotFound"))
                {
                    Location = string.Empty;
                }
                else
                {
                    Location = data.location;
                }

                if (dur != 0)
                {
                    // Any non-zero duration, including a negative one, replaces the missed or
                    // cancelled label with formatted time.
                    Duration = TimeHelper.NumberToDuration(dur);
                }
            }));
        }


        public StructCallData Data { get; set; }
        public bool IsDeleted { get; set; }


        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public string SortStr { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 电话号码
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 日期时间
        /// </summary>
        public DateTime DateTime { get; set; }


        /// <summary>
        /// 通话类型
        /// </summary>
        public string CallType { get; set; }


        /// <summary>
        /// 通话地
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// 通话时长
        /// </summary>
        public string Duration { get; set; }
    }
}
