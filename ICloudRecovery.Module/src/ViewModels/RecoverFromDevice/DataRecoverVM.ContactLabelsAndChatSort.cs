/*
 * Maps relationship labels to the tagged form "_$!<Name>!$_", sorts contact labels into built-in
 * or custom for each field kind, turns a text chat model into a message wrapper, and builds
 * HTML-ready export rows for instant-message chats. The label methods are independent predicates:
 * each lowercases its input and, except the IM and social whitelists, strips spaces before
 * matching either the tagged form or the bare word. DealWithIMChatSort walks the chats in grouped
 * and sorted order. For each chat it reads the messages from SqliteDBHelper and filters them
 * through the shared Common.IMMessageCheckedStateDic. It copies the media files into strAttachDir
 * and fills chatSessions and chatFlags in step, one entry per chat, before it empties the input
 * list.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Service.Core;
using AppService.VVM;
using TS.Common.Helper;
using TS.Foundation.Data.Message;
using TS.Common;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
  internal partial class DataRecoverVM : ViewModelBase, IProgressor
  {
    #region 联系人称呼标签
    /// <summary>
    /// 处理iCloud联系人称呼标签
    /// </summary>
    /// <param name="icloudLabel"></param>
    /// <returns></returns>
    public string GetContactRelateNameLabelInDevice(string icloudLabel)
    {
      // Starts empty, so any label not listed below (for example "cousin") comes back as an empty
      // string rather than a tagged one.
      string phoneLabel = string.Empty;

      // icloudLabel must not be null, because ToLower is called on it directly. Lowercasing makes
      // the match case-insensitive, so "ElderBrother", "elderbrother" and "ELDERBROTHER" all give
      // "_$!<ElderBrother>!$_".
      var protypelabel = icloudLabel.ToLower();
      if (protypelabel.Equals("parent"))
      {
        // Every branch wraps the capitalised name in the same "_$!<" and ">!$_" markers.
        // IsSystemLabelType_relatenames later recognises these values through their "<name>" part.
        phoneLabel = "_$!<" + "Parent" + ">!$_";
      }
      else if (protypelabel.Equals("brother"))
      {
        phoneLabel = "_$!<" + "Brother" + ">!$_";
      }
      else if (protypelabel.Equals("mother"))
      {
        phoneLabel = "_$!<" + "Mother" + ">!$_";
      }
      else if (protypelabel.Equals("father"))
      {
        phoneLabel = "_$!<" + "Father" + ">!$_";
      }
      else if (protypelabel.Equals("sister"))
      {
        phoneLabel = "_$!<" + "Sister" + ">!$_";
      }
      else if (protypelabel.Equals("elderbrother"))
      {
        phoneLabel = "_$!<" + "ElderBrother" + ">!$_";
      }
      else if (protypelabel.Equals("eldersister"))
      {
        phoneLabel = "_$!<" + "ElderSister" + ">!$_";
      }
      else if (protypelabel.Equals("youngerbrother"))
      {
        phoneLabel = "_$!<" + "YoungerBrother" + ">!$_";
      }
      else if (protypelabel.Equals("youngersister"))
      {
        phoneLabel = "_$!<" + "YoungerSister" + ">!$_";
      }
      else if (protypelabel.Equals("husband"))
      {
        phoneLabel = "_$!<" + "Husband" + ">!$_";
      }
      else if (protypelabel.Equals("wife"))
      {
        phoneLabel = "_$!<" + "Wife" + ">!$_";
      }
      else if (protypelabel.Equals("colleague"))
      {
        phoneLabel = "_$!<" + "Colleague" + ">!$_";
      }
      else if (protypelabel.Equals("son"))
      {
        phoneLabel = "_$!<" + "Son" + ">!$_";
      }
      else if (protypelabel.Equals("daughter"))
      {
        phoneLabel = "_$!<" + "Daughter" + ">!$_";
      }
      else if (protypelabel.Equals("child"))
      {
        phoneLabel = "_$!<" + "Child" + ">!$_";
      }
      else if (protypelabel.Equals("friend"))
      {
        phoneLabel = "_$!<" + "Friend" + ">!$_";
      }
      else if (protypelabel.Equals("spouse"))
      {
        phoneLabel = "_$!<" + "Spouse" + ">!$_";
      }
      else if (protypelabel.Equals("partner"))
      {
        phoneLabel = "_$!<" + "Partner" + ">!$_";
      }
      else if (protypelabel.Equals("assistant"))
      {
        phoneLabel = "_$!<" + "Assistant" + ">!$_";
      }
      else if (protypelabel.Equals("manager"))
      {
        phoneLabel = "_$!<" + "Manager" + ">!$_";
      }

      // Only the first matching branch sets the value; the tests are exact equality, so
      // "grandparent" does not match "parent".
      return phoneLabel;
    }
    #endregion end 处理联系人称呼标签

    #region 判断联系人系统自带标签
    /// <summary>
    /// 电子邮箱地址系统自带标签
    /// </summary>
    /// <param name="strType"></param>
    /// <returns></returns>
    public bool IsSystemLabelType_emails(string strType)
    {
      // Null or empty input becomes an empty string and is treated as a system label below. Other
      // input is lowercased with spaces removed, so "Home" and "_$!<Home>!$_" both reach the
      // checks in a comparable form.
      var protypelabel = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");
      
      #region Email
      // Each test accepts either the tagged form (the bracketed lowercase word appears anywhere)
      // or the bare word exactly. For example "_$!<Work>!$_" becomes "_$!<work>!$_" and matches
      // "<work>".
      if (protypelabel.Contains("<home>") || protypelabel.Equals("home"))//home:_$!<Home>!$_ / ICR_home:home
      {
        return true;
      }
      if (protypelabel.Contains("<work>") || protypelabel.Equals("work"))//work:_$!<Work>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<school>") || protypelabel.Equals("school") )//school:_$!<School>!$_ / 
      {
        return true;
      }
      // This test matches "icloud" anywhere in the label, with or without brackets, so a label
      // such as "myicloudmail" also counts as built-in.
      if (protypelabel.Contains("icloud") || protypelabel.Equals("icloud"))//_$!<ICloud>!$_ / 
      {
        return true;
      }
      // The "default" test is a substring match, so any label containing "default" counts as
      // built-in regardless of what surrounds it.
      if (protypelabel.Contains("<other>") || (protypelabel.Contains("default")) || protypelabel.Equals("other"))//Other:_$!<Other>!$_ / 其他类型转化过来  default
      {
        return true;
      }
      // Null and empty inputs both reach this point as an empty string and are reported as
      // built-in.
      if (string.IsNullOrEmpty(protypelabel))
      {
        return true;
      }
      // Anything not matched above is treated as a user-defined email label.
      return false;
      #endregion
    }

    /// <summary>
    /// 电话标签系统自带标签
    /// </summary>
    /// <param name="strType"></param>
    /// <returns></returns>
    public bool IsSystemLabelType_phones(string strType)
    {
      // Spaces are removed before matching, so "Home Fax" becomes "homefax" and is caught by the
      // fax check below rather than the home check.
      var protypelabel = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");
      #region TelephoneLabel
      // "<home>" needs the closing bracket, so "_$!<HomeFAX>!$_" (lowercased to "_$!<homefax>!$_")
      // does not match here but does match "<homefax>" further down.
      if (protypelabel.Contains("<home>") || protypelabel.Equals("home"))//home:_$!<Home>!$_ / ICR_home:home
      {
        return true;
      }
      if (protypelabel.Contains("<work>") || protypelabel.Equals("work"))//work:_$!<Work>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<school>") || protypelabel.Equals("school") )//school:_$!<School>!$_ / 
      {
        return true;
      }
      // Both "iPhone" and "_$!<iPhone>!$_" normalise to lowercase "iphone", so either spelling is
      // accepted.
      if (protypelabel.Contains("<iphone>") || protypelabel.Equals("iphone"))//iphone:_$!<iPhone>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<mobile>") || protypelabel.Equals("mobile"))//Mobile:_$!<Mobile>!$_ / mobile
      {
        return true;
      }
      if (protypelabel.Contains("<main>") || protypelabel.Equals("main"))//Main:_$!<Main>!$_ / main
      {
        return true;
      }
      if (protypelabel.Contains("<homefax>") || protypelabel.Equals("homefax"))//HomeFax:_$!<HomeFAX>!$_ / homefax
      {
        return true;
      }
      if (protypelabel.Contains("<workfax>") || protypelabel.Equals("workfax"))//WorkFax:_$!<WorkFAX>!$_ / workfax
      {
        return true;
      }
      if (protypelabel.Contains("<pager>") || protypelabel.Equals("pager"))//Pager:_$!<Pager>!$_ / pager
      {
        return true;
      }
      // Same catch-all as the email version: "<other>", the bare "other", or any label containing
      // "default".
      if (protypelabel.Contains("<other>") || (protypelabel.Contains("default")) || protypelabel.Equals("other"))//Other:_$!<Other>!$_ / 其他类型转化过来  default
      {
        return true;
      }
      if (string.IsNullOrEmpty(protypelabel))
      {
        return true;
      }
      // A label that is none of home, work, school, iphone, mobile, main, the two fax kinds, pager
      // or other is reported as custom.
      return false;
      #endregion
    }
    
    /// <summary>
    /// URL系统自带标签
    /// </summary>
    /// <param name="strType"></param>
    /// <returns></returns>
    public bool IsSystemLabelType_urls(string strType)
    {
      // Same normalisation as the other label checks: null or empty becomes empty (built-in),
      // otherwise lowercase with spaces removed.
      var protypelabel = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");
      #region URL
      // "Home Page" normalises to "homepage" and matches here; the separate "<home>" test below
      // does not match "<homepage>" because of the closing bracket.
      if (protypelabel.Contains("<homepage>") || protypelabel.Equals("homepage"))//HomePage:_$!<HomePage>!$_ / 主页
      {
        return true;
      }
      if (protypelabel.Contains("<home>") || protypelabel.Equals("home"))
      {
        return true;
      }
      if (protypelabel.Contains("<school>") || protypelabel.Equals("school") )//school:_$!<School>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<work>") || protypelabel.Equals("work"))//work:_$!<Work>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<other>") || (protypelabel.Contains("default")) || protypelabel.Equals("other"))//Other:_$!<Other>!$_ / 其他类型转化过来  default
      {
        return true;
      }
      if (string.IsNullOrEmpty(protypelabel))
      {
        return true;
      }
      // URL labels outside homepage, home, school, work and other are custom.
      return false;
      #endregion
    }
    
    /// <summary>
    /// RelateName系统自带标签
    /// </summary>
    /// <param name="strType"></param>
    /// <returns></returns>
    public bool IsSystemLabelType_relatenames(string strType)
    {
      // The relationship labels tested here include every tagged value produced by
      // GetContactRelateNameLabelInDevice, so that method's non-empty output always tests true.
      var protypelabel = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");
      #region relatename
      if (protypelabel.Contains("<parent>") || protypelabel.Equals("parent") )//parent:_$!<Parent>!$_ /
      {
        return true;
      }
      if (protypelabel.Contains("<brother>") || protypelabel.Equals("brother"))//brother:_$!<Brother>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<mother>") || protypelabel.Equals("mother"))//mother:_$!<Mother>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<father>") || protypelabel.Equals("father"))//father:_$!<Father>!$_ / 
      {
        return true;
      }
      // This test has no closing bracket, so it matches any label containing "<sister", including
      // the tagged "<sister>".
      if (protypelabel.Contains("<sister") || protypelabel.Equals("sister") )//sister:_$!<Sister>!$_ / 
      {
        return true;
      }
      // "Elder Brother" normalises to "elderbrother" and matches here; it does not contain
      // "<brother>", so the earlier brother test does not catch it.
      if (protypelabel.Contains("<elderbrother>") || protypelabel.Equals("elderbrother"))//elderbrother:_$!<ElderBrother>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<eldersister>") || protypelabel.Equals("eldersister"))//eldersister:_$!<ElderSister>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<youngerbrother>") || protypelabel.Equals("youngerbrother"))//youngerbrother:_$!<YoungerBrother>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<youngersister>") || protypelabel.Equals("youngersister"))//youngersister:_$!<YoungerSister>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<husband>") || protypelabel.Equals("husband"))//Husband:_$!<Husband>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<wife>") || protypelabel.Equals("wife"))//Wife:_$!<Wife>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<colleague>") || protypelabel.Equals("colleague"))//colleague:_$!<Colleague>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<son>") || protypelabel.Equals("son"))//Son:_$!<Son>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<daughter>") || protypelabel.Equals("daughter"))//Daughter:_$!<Daughter>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<child>") || protypelabel.Equals("child"))//Child:_$!<Child>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<friend>") || protypelabel.Equals("friend"))//Friend:_$!<Friend>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<spouse>") || protypelabel.Equals("spouse"))//Spouse:_$!<Spouse>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<partner>") || protypelabel.Equals("partner"))//Partner:_$!<Partner>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<assistant>") || protypelabel.Equals("assistant"))//Assistant:_$!<Assistant>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<manager>") || protypelabel.Equals("manager"))//Manager:_$!<Manager>!$_ / 
      {
        return true;
      }
            
      if (protypelabel.Contains("<other>") || (protypelabel.Contains("default")) || protypelabel.Equals("other"))//Other:_$!<Other>!$_ / 其他类型转化过来  default
      {
        return true;
      }
      // Any label holding both '<' and '>' counts as built-in, so tagged values not named above,
      // such as "_$!<Cousin>!$_", still return true. Of the methods here, only this one has this
      // bracket catch-all.
      if(protypelabel.Contains("<") && protypelabel.Contains(">"))
      {
        return true;
      }
      // An empty label counts as built-in; only untagged words outside the list fall through to
      // false.
      if (string.IsNullOrEmpty(protypelabel))
      {
        return true;
      }
      return false;
      #endregion
    }
    
    /// <summary>
    /// 日期系统自带标签
    /// </summary>
    /// <param name="strType"></param>
    /// <returns></returns>
    public bool IsSystemLabelType_dates(string strType)
    {
      // Same normalisation as the other label checks; date labels accept only anniversary,
      // other/default, or empty.
      var protypelabel = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");

      #region Dates
      if (protypelabel.Contains("<anniversary>") || protypelabel.Equals("anniversary"))//Anniversary:_$!<Anniversary>!$_ / 周年纪念
      {
        return true;
      }
      if (protypelabel.Contains("<other>") || (protypelabel.Contains("default")) || protypelabel.Equals("other"))//Other:_$!<Other>!$_ / 其他类型转化过来  default
      {
        return true;
      }
      if (string.IsNullOrEmpty(protypelabel))
      {
        return true;
      }
      // Any other date label, such as "birthday" written as plain text, is reported as custom.
      return false;
      #endregion
    }

    /// <summary>
    /// 标签标签系统自带标签
    /// </summary>
    /// <param name="strType"></param>
    /// <returns></returns>
    public bool IsSystemLabelType_addresses(string strType)
    {
      // Address labels accept home, work, school, other/default and empty, matched the same way as
      // emails but without the iCloud case.
      var protypelabel = string.IsNullOrEmpty(strType) ? string.Empty : strType.ToLower().Replace(" ", "");
      #region AddressLabel
      if (protypelabel.Contains("<home>") || protypelabel.Equals("home"))//home:_$!<Home>!$_ / ICR_home:home
      {
        return true;
      }
      if (protypelabel.Contains("<work>") || protypelabel.Equals("work"))//work:_$!<Work>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<school>") || protypelabel.Equals("school") )//school:_$!<School>!$_ / 
      {
        return true;
      }
      if (protypelabel.Contains("<other>") || (protypelabel.Contains("default")) || protypelabel.Equals("other"))//Other:_$!<Other>!$_ / 其他类型转化过来  default
      {
        return true;
      }
      if (string.IsNullOrEmpty(protypelabel))
      {
        return true;
      }
      return false;
      #endregion
    }

    /// <summary>
    /// IM系统自带标签(白名单)
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    public bool IsSystemLabelType_ims(string para)
    {
      // Unlike the label checks, spaces are not removed and matching is exact, so "Google Talk"
      // does not equal "googletalk" and returns false.
      var paraLower = string.IsNullOrEmpty(para) ? string.Empty : para.ToLower();

      // Each entry must match the whole lowercased string; "QQ" passes, "QQ International" does
      // not.
      if (paraLower.Equals("qq"))
      {
        return true;
      }
      if (paraLower.Equals("skype"))
      {
        return true;
      }
      if (paraLower.Equals("msn"))
      {
        return true;
      }
      if (paraLower.Equals("googletalk"))
      {
        return true;
      }
      if (paraLower.Equals("facebook"))
      {
        return true;
      }
      if (paraLower.Equals("aim"))
      {
        return true;
      }
      if (paraLower.Equals("yahoo"))
      {
        return true;
      }
      if (paraLower.Equals("icq"))
      {
        return true;
      }
      if (paraLower.Equals("jabber"))
      {
        return true;
      }
      if (paraLower.Equals("gadugadu"))
      {
        return true;
      }
      // Null or empty input ends up here as false, the opposite of the label methods, where empty
      // counts as built-in.
      return false;
    }
    /// <summary>
    /// Socials系统自带标签(白名单)
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    public bool IsSystemLabelType_socials(string para)
    {
      // Exact lowercase whitelist with no space stripping; "facebook" is accepted here as well as
      // in the IM list.
      var paraLower = string.IsNullOrEmpty(para) ? string.Empty : para.ToLower();
      
      if (paraLower.Equals("twitter"))
      {
        return true;
      }
      if (paraLower.Equals("facebook"))
      {
        return true;
      }
      if (paraLower.Equals("flickr"))
      {
        return true;
      }
      if (paraLower.Equals("linkedin"))
      {
        return true;
      }
      if (paraLower.Equals("myspace"))
      {
        return true;
      }
      if (paraLower.Equals("sinaweibo"))
      {
        return true;
      }
      // Any service name outside the six listed, including an empty one, is reported as custom.
      return false;
    }
    #endregion
        
    /// <summary>
    /// 转换聊天记录的格式
    /// </summary>
    /// <param name="modelData"></param>
    /// <returns></returns>
    private MessageInfoWrapper ConvertMessageStruct(ChatModel modelData)
    {
      // Builds one wrapper per chat. Phone comes from the chat identifier, Email and LocalAccount
      // are blanked, and Name comes from the first member only.
      MessageInfoWrapper msg = new MessageInfoWrapper();

      StructSMSData dt = modelData.Data;
      msg.Phone = dt.chat_identifier;
      msg.Email = "";
      msg.LocalAccount = "";
      StructSMSMember member = dt.members.FirstOrDefault();
      if (member != null)
      {
        string first = member.first;
        string last = member.last;
        string name = String.Empty;
        // Missing parts become empty before joining. For example first "Ann" and last null give
        // "Ann ", which the Trim below turns into "Ann"; both missing give "".
        name = (string.IsNullOrWhiteSpace(first) ? "" : first)
            + " "
            + (string.IsNullOrWhiteSpace(last) ? "" : last);
        msg.Name = name.Trim();
      }

      // When there are no messages, Contents is not assigned here, and the wrapper keeps only the
      // phone and name set above.
      if (dt.messages != null && dt.messages.Count > 0)
      {
        // Only messages without media are exported. Contents is created only when at least one
        // such message exists, so a chat made only of media messages leaves it unassigned.
        if (dt.messages.Any(x => x.medias.Count == 0))
        {
          msg.Contents = new List<MessageContentWrapper>();
          foreach (StructSMSItem item in dt.messages.Where(y => y.medias.Count == 0))
          {
            // Finds the matching entry in modelData.Messages by text, send date and guid together,
            // because the selection flag lives on that entry and not on the raw item.
            var checkMessage = modelData.Messages.FirstOrDefault(a => a.Content == item.text && a.OriginTime == item.send_date && a.MsgId == item.guid);
            // Unselected messages are skipped, so Contents can stay empty even when text messages
            // exist.
            if (checkMessage.IsSelected)
            {
              MessageContentWrapper body = new MessageContentWrapper();
              body.Content = item.text;
              body.Title = item.subject.Length > 0 ? item.subject : string.Empty;
              // Messages from the device owner map to Sent when send_status is 0 and to Failed for
              // any other status; all others are Received.
              body.Type = item.is_from_me == 1 ? (item.send_status == 0 ? MessageType.Sent : MessageType.Failed) : MessageType.Received;
              body.ContentTypeFlag = TS.Foundation.Data.Message.MessageContentType.Text;
              // send_date is parsed with invariant culture, so the stored format must not depend
              // on the machine's locale. ToUniversalTime then treats an unzoned result as local
              // time before converting it.
              body.Date = DateTime.Parse(item.send_date, DateTimeFormatInfo.InvariantInfo).ToUniversalTime();
              msg.Contents.Add(body);
            }
          }
        }
      }
      return msg;
    }

    #region 聊天会话排序
    /// <summary>
    /// 处理会话排序
    /// </summary>
    /// <param name="chats"></param>
    /// <param name="chatSessions"></param>
    /// <param name="chatFlags"></param>
    /// <param name="strAttachDir"></param>
    private void DealWithIMChatSort(List<ChatVM> chats, List<List<string>> chatSessions, List<List<int>> chatFlags, string strAttachDir, IMType imtype)
    {
      #region 处理会话排序

      // HTML line break used in place of "\n" in every text cell, because the rows are written out
      // as HTML.
      string br = "<br/>";
      // The default view over the list drives the order. Chats are grouped and sorted by SortStr
      // ascending, then within equal SortStr by LastMsgTime newest first, and the foreach below
      // walks them in that order.
      ICollectionView chatCollectionView = CollectionViewSource.GetDefaultView(chats);
      chatCollectionView.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = "SortStr" });

      chatCollectionView.SortDescriptions.Add(new SortDescription { PropertyName = "SortStr", Direction = ListSortDirection.Ascending });
      chatCollectionView.SortDescriptions.Add(new SortDescription { PropertyName = "LastMsgTime", Direction = ListSortDirection.Descending });

      // The nth session added to chatSessions therefore belongs to the nth chat of the sorted
      // view, not the nth element of the original list.
      foreach (ChatVM chat in chatCollectionView)
      {
        List<string> session = new List<string>();
        // The delMask list runs alongside the session: the first entry marks the chat as deleted,
        // then one entry per exported message marks that message as deleted, 1 for deleted and 0
        // otherwise.
        List<int> delMask = new List<int>();
        // The session header takes four cells: head image, display name and two blanks. After it,
        // each exported message adds four cells: time, direction, body and a blank. Message i
        // therefore starts at index 4 + 4i, and its flag sits at delMask[1 + i].
        session.Add(chat.HeadImage);
        session.Add(chat.DisplayName);
        session.Add("");
        session.Add("");
        delMask.Add(chat.IsDeleted ? 1 : 0);
        // Selects the message model type used for the database query and the key for the
        // checked-state lookup. An IMType not in the switch leaves messageType null and checkType
        // as WeChat.
        Type messageType = null;
        IMType checkType = IMType.WeChat;
        switch (imtype)
        {
          case IMType.WeChat:
            messageType = typeof(WeChatMessageModel);
            checkType = IMType.WeChat;
            break;
          case IMType.WhatsApp:
            messageType = typeof(WhatsAppMessageModel);
            checkType = IMType.WhatsApp;
            break;
          case IMType.KakaoTalk:
            messageType = typeof(KakaoTalkMessageModel);
            checkType = IMType.KakaoTalk;
            break;
          case IMType.Viber:
            messageType = typeof(ViberMessageModel);
            checkType = IMType.Viber;
            break;
          case IMType.Line:
            messageType = typeof(LineMessageModel);
            checkType = IMType.Line;
            break;
          case IMType.Instagram:
            messageType = typeof(InstagramMessageModel);
            checkType = IMType.Instagram;
            break;
          case IMType.Kik:
            messageType = typeof(KikMessageModel);
            checkType = IMType.Kik;
            break;
        }

        // Messages are loaded per chat by ChatId, with messageType telling the helper which model
        // to build.
        foreach (MsgModel msg in SqliteDBHelper.Instance.GetMessageListByChatId(chat.ChatId, messageType))
        {
          // Without a recorded checked-state list for this IM type, no messages are exported. The
          // chat still gets its header row and its chat flag.
          if (!Common.IMMessageCheckedStateDic.ContainsKey(checkType))
          {
            break;
          }
          List<bool> checkStateList = Common.IMMessageCheckedStateDic[checkType];
          // UniqId is an index into the checked-state list. With a list of 10 entries, messages
          // with UniqId 0 to 9 are considered and any UniqId of 10 or more is skipped silently.
          if (checkStateList.Count > msg.UniqId)
          {
            msg.IsSelected = checkStateList[msg.UniqId];
            // A fully selected chat exports every message that has a checked-state entry, whatever
            // its own flag. Otherwise only individually selected messages go out.
            if (chat.SelectedType == DataSelectedType.AllSelect || msg.IsSelected)
            {
              session.Add(msg.SendTime.ToString());
              session.Add((msg.IsMine ? "Sent" : "Received"));

              // Plain text and the group or system notice types export Tag, not Content, as their
              // body. The text is HTML-encoded and its newlines become <br/>.
              if (msg.MessageType == MsgType.Text || msg.MessageType == MsgType.System_Message
                              || msg.MessageType == MsgType.Notify
                              || msg.MessageType == MsgType.Group_RemoveMember
                              || msg.MessageType == MsgType.Group_SelfAdd
                              || msg.MessageType == MsgType.Group_OneToOneAdd
                              || msg.MessageType == MsgType.Group_Left
                              || msg.MessageType == MsgType.Group_CreateGroupNotice
                              || msg.MessageType == MsgType.Group_CreateGroup
                              || msg.MessageType == MsgType.Group_ChangeProfile
                              || msg.MessageType == MsgType.Group_ChangeGroupName
                              || msg.MessageType == MsgType.Group_ChangeDescription
                              || msg.MessageType == MsgType.Group_Add)
              {
                string strMsg = System.Net.WebUtility.HtmlEncode(msg.Tag).Replace("\n", br);
                session.Add(strMsg);
              }
              else if (msg.MessageType == MsgType.Image
              || msg.MessageType == MsgType.Image_Text
              || msg.MessageType == MsgType.Instant_Video
              || msg.MessageType == MsgType.Sticker)
              {
                StructWechatMessage data = msg.Data;
                // The image name is the part of media_path after the last '/'. For example
                // "a/b/c.jpg" gives "c.jpg", and a path with no '/' is kept whole because
                // LastIndexOf returns -1. With no media path, the current time plus ".jpg" is
                // used.
                string fileName = string.IsNullOrWhiteSpace(data.media_path) ? ((TimeHelper.ToStr(DateTime.Now, "yyyy-MM-dd HH-mm-ss")) + ".jpg") : data.media_path.Substring(data.media_path.LastIndexOf("/") + 1);
                fileName = fileName.ReplaceInvalidChars("_");
                string destfileName = DiskHelper.GenerateLoadFileName(Path.Combine(strAttachDir, fileName));
                // The link name is taken from the generated destination path, so the HTML points
                // at the same file that File.Copy writes below.
                fileName = Path.GetFileName(destfileName);
                string path = System.Net.WebUtility.HtmlEncode("Attachments/" + fileName);
                // The relative link makes the image clickable and shows it as a 160 by 160
                // thumbnail.
                string strImg = "<A HREF=\"" + path + "\"" + " target=\"_blank\">" + "<img src=\"" + path + "\" width=\"160\" height=\"160\" align=\"middle\"/>" + "</A>";
                session.Add(strImg);
                // The cell is added before the copy, and copy failures are swallowed. A missing or
                // unreadable source still leaves a link in the export.
                try
                {
                  if (File.Exists(msg.Content))
                  {
                    File.Copy(msg.Content, destfileName, true);
                  }
                }
                catch (Exception e)
                {

                }
              }
              else if (msg.MessageType == MsgType.Video)
              {
                StructWechatMessage data = msg.Data;
                // Videos use the same naming rule with ".mp4" as the fallback. They are copied
                // straight to that name with overwrite on, so two videos sharing a file name end
                // up as one file.
                string fileName = string.IsNullOrWhiteSpace(data.media_path) ? ((TimeHelper.ToStr(DateTime.Now, "yyyy-MM-dd HH-mm-ss")) + ".mp4") : data.media_path.Substring(data.media_path.LastIndexOf("/") + 1);
                fileName = fileName.ReplaceInvalidChars("_");

                string showStr = "[" + System.Net.WebUtility.HtmlEncode(fileName) + "]";
                session.Add(showStr);
                try
                {
                  // The video source is looked for at Content first, then at Tag; if neither
                  // exists, nothing is copied but the bracketed name is still shown.
                  if (File.Exists(msg.Content))
                  {
                    File.Copy(msg.Content, Path.Combine(strAttachDir, fileName), true);
                  }
                  else if (File.Exists(msg.Tag))
                  {
                    File.Copy(msg.Tag, Path.Combine(strAttachDir, fileName), true);
                  }
                }
                catch (Exception e)
                {

                }
              }
              else if (msg.MessageType == MsgType.Url)
              {
                // The link text is Content over TitleContent, each HTML-encoded and separated by a
                // line break.
                string title = System.Net.WebUtility.HtmlEncode(msg.Content) + br + System.Net.WebUtility.HtmlEncode(msg.TitleContent);

                string url = string.IsNullOrWhiteSpace(msg.Tag) ? msg.Data.text : msg.Tag;
                var urlIndex = url.IndexOf("http");
                if (urlIndex != -1)
                {
                  url = url.Substring(urlIndex);
                }
                var urlStr = "<A HREF=\"" + System.Net.WebUtility.HtmlEncode(url) + "\"" + " target=\"_blank\">" + title + "</A>";
                session.Add(urlStr);
              }
              else if (msg.MessageType == MsgType.SubscribeNews)
              {
                // Subscription news shows Content and TitleContent like a link but without an
                // anchor, with newlines turned into breaks.
                string strContent = (System.Net.WebUtility.HtmlEncode(msg.Content) + br + System.Net.WebUtility.HtmlEncode(msg.TitleContent)).Replace("\n", br);
                session.Add(strContent);
              }
              else if (msg.MessageType == MsgType.Location)
              {
                // Every location message recopies the bundled Map.png into the attachment folder.
                // This copy is outside any try, so a failure here ends the whole method.
                File.Copy(System.IO.Path.Combine(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Resource", "Map.png"),
                  strAttachDir + @"\Map.png",
                  true);
                // Location cells show the encoded text followed by the shared map image at a fixed
                // 198 by 108 size.
                string strMapContent = (System.Net.WebUtility.HtmlEncode(msg.Content) + br + System.Net.WebUtility.HtmlEncode(msg.TitleContent) + "<img src=\"Attachments/Map.png\" width=\"198\" height=\"108\" align=\"middle\"/>").Replace("\n", br);
                session.Add(strMapContent);
              }
              else if (msg.MessageType == MsgType.Audio)
              {
                StructWechatMessage data = msg.Data;
                // Without a media path, a timestamp name takes the extension of the backup file;
                // otherwise the name is whatever follows the last '/'.
                string fileName = string.IsNullOrWhiteSpace(data.media_path) ? ((TimeHelper.ToStr(DateTime.Now, "yyyy-MM-dd HH-mm-ss")) + Path.GetExtension(data.media_backup)) : data.media_path.Substring(data.media_path.LastIndexOf("/") + 1);
                fileName = fileName.ReplaceInvalidChars("_");
                // The cell is the encoded Content followed by a literal double-quote character;
                // the audio file itself is only copied, not linked.
                string showStr = System.Net.WebUtility.HtmlEncode(msg.Content) + "\"";
                session.Add(showStr);
                try
                {
                  // Audio, file and contact-card attachments are all copied from media_backup, not
                  // from Content.
                  if (File.Exists(msg.Data.media_backup))
                  {
                    File.Copy(msg.Data.media_backup, Path.Combine(strAttachDir, fileName), true);
                  }
                }
                catch (Exception e)
                {

                }
              }
              else if (msg.MessageType == MsgType.File)
              {
                // For file messages, Content serves as both the shown name and the copied file
                // name.
                string fileName = msg.Content;
                fileName = fileName.ReplaceInvalidChars("_");
                string showStr = "[" + System.Net.WebUtility.HtmlEncode(fileName) + "]";
                session.Add(showStr);
                try
                {
                  if (File.Exists(msg.Data.media_backup))
                  {
                    File.Copy(msg.Data.media_backup, Path.Combine(strAttachDir, fileName), true);
                  }
                }
                catch (Exception e)
                {

                }
              }
              else if (msg.MessageType == MsgType.Audio_Call)
              {
                string desStr = null;
                // Without a duration, the call text chooses between started, missed and ended. Any
                // other text leaves desStr null, and the string concatenation then produces a cell
                // beginning with ": ".
                if (string.IsNullOrEmpty(msg.Data.duration))
                {
                  switch (msg.Data.text)
                  {
                    case "start_call":
                      desStr = App.GetLang("ICR_ListView_Messages_VoiceCall");
                      break;
                    case "missed_call":
                      desStr = App.GetLang("ICR_MissedVoiceCall");
                      break;
                    case "end_call":
                      desStr = App.GetLang("ICR_VoiceCallEnd");
                      break;
                    default:
                      break;
                  }
                }
                else
                {
                  // Any recorded duration shows the generic voice-call label, whatever the call
                  // text says.
                  desStr = App.GetLang("ICR_ListView_Messages_VoiceCall");
                }

                var showStr = desStr + ": " + System.Net.WebUtility.HtmlEncode(msg.Content) + "\"";
                session.Add(showStr);
              }
              else if (msg.MessageType == MsgType.Video_Call)
              {
                string desStr = null;
                // Same rule as voice calls, using the video-call strings.
                if (string.IsNullOrEmpty(msg.Data.duration))
                {
                  switch (msg.Data.text)
                  {
                    case "start_call":
                      desStr = App.GetLang("ICR_ListView_Messages_VideoCall");
                      break;
                    case "missed_call":
                      desStr = App.GetLang("ICR_MissedVideoCall");
                      break;
                    case "end_call":
                      desStr = App.GetLang("ICR_VideoCallEnd");
                      break;
                    default:
                      break;
                  }
                }
                else
                {
                  desStr = App.GetLang("ICR_ListView_Messages_VideoCall");
                }

                var showStr = desStr + ": " + System.Net.WebUtility.HtmlEncode(msg.Content) + "\"";
                session.Add(showStr);
              }
              else if (msg.MessageType == MsgType.Contact_Card)
              {
                // A contact card shows its name in brackets; its vCard is copied under that name
                // plus ".vcf".
                session.Add("[" + System.Net.WebUtility.HtmlEncode(msg.Content) + "]");

                // 名片的vcf
                string fileName = (msg.Content + ".vcf").ReplaceInvalidChars("_");
                try
                {
                  if (File.Exists(msg.Data.media_backup))
                  {
                    File.Copy(msg.Data.media_backup, Path.Combine(strAttachDir, fileName), true);
                  }
                }
                catch (Exception e)
                {

                }
              }
              else if (msg.MessageType != MsgType.None)
              {
                // Any other typed message not handled above shows its encoded Content in brackets;
                // MsgType.None shows it without brackets.
                string strMsg = System.Net.WebUtility.HtmlEncode(msg.Content).Replace("\n", br);
                session.Add("[" + strMsg + "]");
              }
              else if (msg.MessageType == MsgType.None)
              {
                string strMsg = System.Net.WebUtility.HtmlEncode(msg.Content).Replace("\n", br);
                session.Add(strMsg);
              }

              // The trailing blank is the fourth cell of the message. The deleted flag is added
              // only for exported messages, so delMask keeps one entry per exported message after
              // the chat flag.
              session.Add("");
              delMask.Add(msg.IsDelete ? 1 : 0);
            }
          }
        }

        // session and delMask are appended together, so chatSessions[k] and chatFlags[k] always
        // describe the same chat.
        chatSessions.Add(session);
        chatFlags.Add(delMask);
      }
      // Clearing happens only after the view has been fully enumerated, and it empties the
      // caller's list; the exported rows now live only in chatSessions and chatFlags.
      chats.Clear();

      #endregion
    }
    #endregion
  }
}
