/*
 * Keeps one shared reporting helper that reads the application's name, tracking id, version and
 * site, and the current language, when it is first created. It keeps the language current through
 * the language service's change event, and the constructor picks a channel label from a site
 * string. IsSendGAInfo lets callers report an action once for the lifetime of the instance: the
 * first call with a given action string records it and returns true, and later calls return false.
 * Callers reach the helper through GetInstance, whose first call runs the constructor, so the IoC
 * container and Components must be ready by then.
 */
using AppService.Component;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows;
using AppService.Core;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ILog = log4net.ILog;

namespace ICloudRecovery.Module.Manager
{
  public class SendGAManager
  {
    /// <summary>
    /// Stays null until the first GetInstance call assigns it.
    /// </summary>
    private static SendGAManager _manager;
    private string strAppName;//软件名称
    private string strGAid;//GA的ID
    private string strVersion;//软件的版本
    private string strSiteName;//软件安装包的来源方
    private string strMail;//安装包用户的email
    private int iPid;//产品ID，同软件名称类似，用于GA的上传
    private string _strLangues;   //软件抓取的语言ID
    private string _strChannel;   //软件ID
    /// <summary>
    /// Entries are only ever added in this code, so once an action is recorded it stays recorded.
    /// </summary>
    private List<string> isSendGAInfoList;    //用于判断该事件是否已经进行了GA统计
    private ILanguageService _languageSer;    //语言包
    private bool _isUploadClose;

    private ILog _logger = LogManager.GetLogger("GAManager");

    public static SendGAManager GetInstance()
    {
      // The check sits outside the lock and is not repeated inside, so more than one instance can
      // be created when threads race.
      if (_manager == null) {
        lock (_lock) {
          _manager = new SendGAManager();
        }

      }
      return _manager;
    }

    /// <summary>
    /// As a static initializer, this runs before any static method is first used, so the lock
    /// object is never null inside GetInstance.
    /// </summary>
    private static readonly object _lock = new object();

    //创建对象 并赋予初值
    private SendGAManager()
    {
      // If this resolves to null, construction still finishes but nothing subscribes to language
      // changes, so _strLangues keeps its startup value.
      _languageSer = IoC.Get<ILanguageService>();
      if (_languageSer != null) {
        // Removing the handler before adding it keeps it attached once if this code runs again.
        _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
        _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
      }

      isSendGAInfoList = new List<string>();
      strAppName = Components.AppConfig.Name;
      strGAid = Components.AppConfig.GA_Id;
      strVersion = Components.AppConfig.Version.ToString();
      strSiteName = Components.AppConfig.Site;
      iPid = 0;
      strMail = "";
      // The starting language comes from Components.LanSer, while later changes arrive through the
      // event subscribed above.
      _strLangues = Components.LanSer.CurrentInfo.Name;
      // The site is a fixed literal, so the channel always resolves to the Chinese-language
      // branch.
      string site = "tscn".ToLower();
      if (site == "ts" || site == "galtanix") {
        _strChannel = "SEO";
      }
      else if (site == "tscn" || site == "nxzsw") {
        _strChannel = "中文";
      }
      else {
        _strChannel = "PPC";
      }
    }

    /// <summary>
    /// Runs on every language change once the constructor has subscribed it, and overwrites the
    /// stored language name.
    /// </summary>
    public void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
    {
      _strLangues = args.NewValue.Name;
    }

    /*
     * 发送ga信息
     */
    public void SendGAReportAsyn(GACategory category, GAction action, string label = "")
    {
    }

    public void SendGAReport(string category, string action, string label = "", bool isAsync = true)
    {
    }

    public void SendGAReportAsyn(GACategory category, string action, string label = "")
    {
    }

    [HandleProcessCorruptedStateExceptions]
    [System.Security.SecurityCritical]
    public void SendMultiLabelGAReportAsyn(GACategory category, GAction action, Dictionary<string, string> labels)
    {
    }

    [HandleProcessCorruptedStateExceptions]
    [System.Security.SecurityCritical]
    public void SendMultiLabelGAReportAsynNew(string category, string action, Dictionary<string, string> labels)
    {
      try {
      }
      catch (Exception) {
      }
    }

    [HandleProcessCorruptedStateExceptions]
    [System.Security.SecurityCritical]
    public void SendMultiCoreFuncLabelGAReportAsyn(CoreFunc coreFunc, string eventType, int stepNum, GACategory category, GAction action, Dictionary<string, string> dicLabels = null, string onFinish = "")
    {
    }
    

    public void SendGAReportSync(GACategory category, GAction action, string label = "", bool isAsync = true)
    {
    }

    public void SetRegisterState(bool state)
    {
    }

    /// <summary>
    /// 统一首页的GA判断方法
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    [Obsolete("未考虑到不同类别相同事件的情况，建议使用GALabel相关接口")]
    public bool IsSendGAInfo(GAction action)
    {
      // Trace: the first call with an action named X stores "X" and returns true, and a second
      // call with X finds it and returns false.
      bool ret = false;
      string strAction = action.ToString();

      if (!isSendGAInfoList.Contains(strAction)) {
        ret = true;
        isSendGAInfoList.Add(strAction);
      }
      else {
        ret = false;
      }
      return ret;
    }

    /// <summary>
    /// 统一首页的GA判断方法
    /// </summary>
    /// <param name="strAction"></param>
    /// <returns></returns>
    public bool IsSendGAInfo(string strAction)
    {
      // This overload shares its list with the enum overload, so IsSendGAInfo(action) and
      // IsSendGAInfo(action.ToString()) each stop the other from returning true again. List
      // Contains compares strings exactly and is case-sensitive.
      bool ret = false;
      if (!isSendGAInfoList.Contains(strAction)) {
        ret = true;
        isSendGAInfoList.Add(strAction);
      }
      else {
        ret = false;
      }
      return ret;
    }

    public void UploadClose()
    {
    }

  }
}
