/*
 * Turns one recovered calendar record into a row model for the calendar list. The constructor
 * keeps the raw record and queues work on the UI dispatcher. That work fills the display fields: a
 * localized fallback title and calendar name, start and end times parsed with a current-year
 * fallback, and participants and attachment paths joined into strings. Only the deleted flag and
 * sort key are set synchronously. IsSelected is the only property that raises a change
 * notification, so check-box state can follow toggles made by the list's view model.
 */
using AppService.Component;
using AppService.VVM;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.Manager.Calendar
{
    public class CalendarModel : ViewModelBase
    {
        #region notes

        public CalendarModel()
        {
        }

        /// <summary>
        /// Only SortStr and IsDeleted are assigned before this constructor returns; every other
        /// display field keeps its default until the queued dispatcher action runs.
        /// </summary>
        public CalendarModel(StructCalendarData data)
        {
            this.Data = data;

            App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                // A null or empty title is shown as a localized placeholder string instead of a
                // blank row.
                this.Title = string.IsNullOrEmpty(data.utf_Title) ? Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown") : data.utf_Title;

                try
                {
                    // The invariant culture is used so the result does not depend on the machine's
                    // regional settings; any parse failure falls through to the recovery below.
                    this.StartTime = DateTime.Parse(data.start_date, DateTimeFormatInfo.InvariantInfo);
                }
                catch (System.Exception e)
                {
                    if (!string.IsNullOrEmpty(data.start_date))
                    {
                        try
                        {
                            // Recovery for strings with no year: the text is split on '-', ':' and
                            // spaces, and if no token is a four-character integer, the current
                            // year plus '-' is prepended and the string is parsed again. For
                            // example, tokens "03", "15", "10", "30" contain no year, so the
                            // current year is added.
                            var arr = data.start_date.Split(new[] { "-", ":", " " }, StringSplitOptions.RemoveEmptyEntries);
                            Int32 b = 0;
                            // When a four-digit token does exist, nothing is assigned, so
                            // StartTime stays at its DateTime default, which is the same
                            // 0001-01-01 value used for the other failures.
                            var isExist = arr.Any(x => x.Length == 4 && Int32.TryParse(x, out b));

                            if (!isExist)
                            {
                                var str = DateTime.Now.Year.ToString() + "-" + data.start_date;
                                this.StartTime = DateTime.Parse(str, DateTimeFormatInfo.InvariantInfo);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.StartTime = new DateTime(0001, 01, 01, 00, 00, 00);
                        }
                    }
                    else
                    {
                        // A null or empty start string leaves the minimum date, which callers can
                        // treat as "no time".
                        this.StartTime = new DateTime(0001, 01, 01, 00, 00, 00);

                    }
                }

                // Year 1604 values are moved to the current year with the same month, day and
                // time; a Feb 29 date keeps its 1604 value when the current year is not a leap year.
                try
                {
                    if (this.StartTime.Year == 1604)
                    {
                        this.StartTime = new DateTime(DateTime.Now.Year, this.StartTime.Month, this.StartTime.Day, this.StartTime.Hour, this.StartTime.Minute, this.StartTime.Second);
                    }
                }
                catch (System.Exception ex)
                {
                }
                try
                {
                    // EndTime goes through the same parse, year-prefix fallback and year-1604
                    // adjustment as StartTime.
                    this.EndTime = DateTime.Parse(data.end_date, DateTimeFormatInfo.InvariantInfo);
                }
                catch (System.Exception e)
                {
                    if (!string.IsNullOrEmpty(data.end_date))
                    {
                        try
                        {
                            var arr = data.end_date.Split(new[] { "-", ":", " " }, StringSplitOptions.RemoveEmptyEntries);
                            Int32 b = 0;
                            var isExist = arr.Any(x => x.Length == 4 && Int32.TryParse(x, out b));

                            if (!isExist)
                            {
                                var str = DateTime.Now.Year.ToString() + "-" + data.end_date;
                                this.EndTime = DateTime.Parse(str, DateTimeFormatInfo.InvariantInfo);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.EndTime = new DateTime(0001, 01, 01, 00, 00, 00);
                        }
                    }
                    else
                    {
                        this.EndTime = new DateTime(0001, 01, 01, 00, 00, 00);

                    }
                }

                try
                {
                    if (this.EndTime.Year == 1604)
                    {
                        this.EndTime = new DateTime(DateTime.Now.Year, this.EndTime.Month, this.EndTime.Day, this.EndTime.Hour, this.EndTime.Minute, this.EndTime.Second);
                    }
                }
                catch (System.Exception ex)
                {
                }

                // The placeholder name of the default calendar is swapped for a localized label,
                // and any other name is shown as stored.
                this.Calendar = data.calendar == "DEFAULT_CALENDAR_NAME" ? Components.LanSer.GetString("ICR_ListView_Calendar_Calendar") : data.calendar;
                this.Location = data.address;
                this.Note = data.description.Replace("\n", "");
                // The stored URL is decoded, so percent escapes and '+' become readable
                // characters.
                this.URL = WebUtility.UrlDecode(data.url);
                this.IsReminder = data.is_reminder;
                // Invited starts as null, so += builds "x, " and then "x, y, "; the trailing ", "
                // is cut off afterwards, giving "x, y".
                foreach (var item in data.participants)
                {
                    this.Invited += item + ", ";
                }
                // Invited is still null only when there were no participants, and it then becomes
                // an empty string so later string calls on it do not meet null.
                if (this.Invited != null)
                {
                    this.Invited = this.Invited.Substring(0, this.Invited.Length - 2);
                }
                else
                {
                    this.Invited = string.Empty;
                }

                foreach (var item in data.attachs)
                {
                    // Attachment paths are joined one per line and the final newline is removed;
                    // with no attachments Attachment stays null.
                    this.Attachment += item.relative_path + "\n";
                }
                if (this.Attachment != null)
                {
                    this.Attachment = this.Attachment.Substring(0, this.Attachment.Length - 1);
                }
            }));

            // Deleted records get "a" and the rest "b", so an ascending sort on SortStr lists
            // deleted records first.
            this.SortStr = data.tag == "deleted" ? "a" : "b";
            this.IsDeleted = data.tag == "deleted" ? true : false;
        }

        public StructCalendarData Data { get; set; }
        public bool IsDeleted { get; set; }
        public string SortStr { get; set; }

        private bool _isSelected;
        /// <summary>
        /// Raises a change notification so a bound check box follows toggles made from code as well
        /// as by the user.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }


        #endregion

        public string Title { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Location { get; set; }
        public string URL { get; set; }
        public string Calendar { get; set; }
        public string Invited { get; set; }
        public string Attachment { get; set; }
        public string Note { get; set; }

        public int IsReminder { get; set; }
    }
}
