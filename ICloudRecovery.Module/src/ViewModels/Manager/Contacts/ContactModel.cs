/*
 * Wraps one recovered contact record for list display. The constructor does nearly all the work,
 * once. It flags deleted records and gives them a sort key. It builds a display name with
 * fallbacks and splits the phone entries by their deleted tag. It forms two secondary text lines.
 * For large thumbnails outside the application folder, it writes a smaller JPEG copy and points
 * the record's thumbnail path at it. Only selection, deletion, relate mode and the head image
 * raise change notifications.
 */
using ICloudRecovery.Module.Views.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UltDataLibs.DataAnalysis;
using System.Windows.Media;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Helper;
using System.IO;
using System.Drawing;
using ICloudRecovery.Module.Enum;
using AppService.Component;
using AppService.Core;
using AppService.VVM;

namespace ICloudRecovery.Module.ViewModels.Manager.Contacts
{
    public class ContactModel : ViewModelBase
    {
        #region 成员变量

        /// <summary>
        /// Starts empty and is never filled in this class.
        /// </summary>
        public List<AllRelateCalls> RelatedCalls { get; set; } = new List<AllRelateCalls>();
        #endregion

        #region 构造函数

        /// <summary>
        /// isMessenger switches to a name form that merges the name pieces around the longest one.
        /// The display name, phone split and thumbnail handling run in the same way for both kinds.
        /// </summary>
        public ContactModel(StructContactData data, bool isMessenger = false)
        {
            this.Data = data;
            this.IsDeleted = data.tag == "deleted" ? true : false;
            // In an ordinal sort "a" comes before "b", so deleted contacts sort ahead of existing
            // ones.
            this.SortStr = data.tag == "deleted" ? "a" : "b";
            // Empty parts still add their separating spaces, and Trim only strips the ends. For
            // example, First "Ann" and Last "Lee" with the other parts empty give "Ann  Lee" with
            // two inner spaces.
            var name = (data.Prefix + " " + data.First + " " + data.Middle + " " + data.Last + " " + data.Suffix).Trim(' ');
            if (isMessenger)
            {
                // Split always returns at least one element, so first is never null. Empty pieces
                // are skipped because every string contains the empty string. "Ann  Lee" splits to
                // "Ann", "" and "Lee". The first longest piece, "Ann", is kept, and "Lee" is
                // appended to give "Ann Lee". A piece already inside the longest one, such as
                // "John" in "JohnSmith", is dropped.
                var temp = name.Split(' ');
                var first = temp.OrderByDescending(x => x.Length).FirstOrDefault();
                foreach (var t in temp)
                {
                    if (t != first)
                    {
                        if (first.Contains(t) == false)
                        {
                            first = first + " " + t;
                        }
                    }
                }

                name = first;
            }

            if (this.IsDeleted)
            {
                // A deleted record with no usable name shows the localized Unknown text.
                this.DisplayName = string.IsNullOrWhiteSpace(name) == true ? Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown") : name.Trim(' ');
            }
            else
            {
                // An existing record with no name falls back to its first phone value, then its
                // first email value, and only then to the localized NoName text.
                var number = data.phones.Count > 0 ? data.phones.First().values : data.emails.Count > 0 ? data.emails.First().values : string.Empty;
                this.DisplayName = string.IsNullOrWhiteSpace(name) == true ? (string.IsNullOrEmpty(number) == true ? Components.LanSer.GetString("ICR_ListView_CallHistory_NoName") : number) : name.Trim(' ');
            }

            // Only a tag that equals "deleted" exactly counts as deleted. All other phones go to
            // ExistPhones.
            this.DeletePhones = data.phones.Where(x => x.tag.Equals("deleted")).ToList();
            this.ExistPhones = data.phones.Where(x => !x.tag.Equals("deleted")).ToList();

            // The phonetic parts are not trimmed, so missing parts leave extra spaces.
            this.Tag1 = data.FirstPhonetic + " " + data.MiddlePhonetic + " " + data.LastPhonetic;
            // The department is added after " - " only when it is non-empty.
            this.Tag2 = data.JobTitle + " " + (string.IsNullOrEmpty(data.Department) ? "" : "- " + data.Department);
            if (File.Exists(data.thumb_path))
            {
                // Only pictures stored outside the application's base directory are checked for
                // size or compressed.
                var isOutsideAppFolder = data.thumb_path.Contains(AppDomain.CurrentDomain.BaseDirectory) == false ? true : false;
                var isBig = false;
                if (isOutsideAppFolder == true)
                {
                    try
                    {
                        using (var img = System.Drawing.Image.FromFile(data.thumb_path))
                        {
                            // The using block disposes the image before the copy is written from
                            // the same file. More than 500 pixels on either side counts as big.
                            if (img.Width > 500 || img.Height > 500)
                            {
                                isBig = true;
                            }
                        }
                        //创建压缩图
                        if (isOutsideAppFolder == true && isBig == true)
                        {
                            // The copy goes next to the original with ".jpg" appended. image_path
                            // keeps the original file, and thumb_path is pointed at the copy.
                            ICloudRecovery.Module.Helper.ImageHelper.SaveThubmFile(data.thumb_path, data.thumb_path + ".jpg", 122, false);
                            data.image_path = data.thumb_path;
                            data.thumb_path = data.thumb_path + ".jpg";
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // If loading or compressing fails, the error is logged and thumb_path
                        // keeps the original path.
                        Logger.Info($"Contact headimg load ex: {ex.ToString()}");
                    }
                }
            }
        }
        #endregion

        #region 公有属性
        public List<StructContactItem> DeletePhones { get; set; }
        public List<StructContactItem> ExistPhones { get; set; }
        private ContactRelateMode _canRelateMode;
        public ContactRelateMode CanRelateMode
        {
            get => _canRelateMode;
            set
            {
                _canRelateMode = value;
                this.RaisePropertyChanged(nameof(CanRelateMode));
            }
        }
        public string DisplayName { get; set; }
        public string SortStr { get; set; }
        public StructContactData Data { get; set; }
        public string Tag1 { get; set; }
        public string Tag2 { get; set; }
        private ImageSource _headImg;
        public ImageSource HeadImg
        {
            get { return _headImg; }
            set
            {
                _headImg = value;
                // Freezing a non-null image makes it unmodifiable, and a frozen Freezable can be
                // used from threads other than the one that created it.
                if (_headImg != null)
                {
                    _headImg.Freeze();
                }
                this.RaisePropertyChanged("HeadImg");
            }
        }
        private bool _isDeleted;
        public bool IsDeleted
        {
            get => _isDeleted;
            set
            {
                _isDeleted = value;
                this.RaisePropertyChanged("IsDeleted");
            }
        }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                this.RaisePropertyChanged("IsSelected");
            }
        }
        #endregion
    }
    /// <summary>
    /// 相关通话
    /// </summary>
    public class AllRelateCalls
    {
        /// <summary>
        /// 电话号码
        /// </summary>
        public string phoneNumber { get; set; }
        /// <summary>
        /// 具体情况
        /// </summary>
        public List<SingleRelateCall> details { get; set; }
    }
    /// <summary>
    /// 电话号码具体通话情况
    /// </summary>
    public class SingleRelateCall
    {
        /// <summary>
        /// 时间
        /// </summary>
        public string dateTime { get; set; }
        /// <summary>
        /// 通话类型
        /// </summary>
        public string callType { get; set; }
        /// <summary>
        /// 通话时间
        /// </summary>
        public string duration { get; set; }
    }
}
