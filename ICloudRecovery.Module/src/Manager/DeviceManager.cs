/*
 * Wraps the connected device for the UI layer as a singleton. It holds the current active device
 * and answers queries about its mode, trust, lock state, backup password and model. It forwards
 * backup, restore, file transfer, thumbnail and decryption calls to service managers, keyed by the
 * current device ID. Each of these calls returns a fallback value (false, empty string, empty
 * list, null or -1) when the manager or device ID it needs is missing. A connect records the
 * device in a JSON file and sends a connect analytics event only for devices not seen before.
 * GALabel keeps in-memory flags and lists so callers can send an analytics event only once, or
 * only for a new device or user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using AppService.Core;
using ICloudRecovery.Service.Core;
using System.Drawing;
using ICloudRecovery.Service;
using TS.Foundation.Data.Device;
using TS.Foundation.Data.Backup;
using TS.Foundation.Data.Message;
using AppService.Component;
using TS.Foundation;
using ICloudRecovery.Module.Helper;
using TS.Foundation.Data.File;
using Newtonsoft.Json;
using FileInfo = TS.Foundation.Data.File.FileInfo;
using IDeviceContext = TS.Foundation.Data.Device.IDeviceContext;

namespace ICloudRecovery.Module.Manager
{
  /// <summary>
  /// Reached through the Singleton base. The service fields are filled once in the constructor and
  /// can stay null when no application context exists.
  /// </summary>
  public class DeviceManager : Singleton<DeviceManager>
  {
    #region 设备事件

    public delegate void DeviceConnectEventHandler(IDeviceContext obj);

    public delegate void DeviceDisconnectEventHandler(IDeviceContext obj);

    /// <summary>
    /// Raised from DeviceConnected after the device has been recorded in the device file.
    /// </summary>
    public event DeviceConnectEventHandler eventDeviceConnect;
    /// <summary>
    /// Raised from DeviceDisconnected with the context of the device that went away.
    /// </summary>
    public event DeviceDisconnectEventHandler eventDeviceDisconnect;

    #endregion 设备事件

    #region 全局变量

    private static object _lockobj = new object();

    /// <summary>
    /// 设备字典
    /// </summary>
    private static Dictionary<string, IDeviceContext> _dicDevices = new Dictionary<string, IDeviceContext>();

    private log4net.ILog _logger = log4net.LogManager.GetLogger("DeviceManager");
    #endregion 全局变量

    private ApplicationContext _AppContext;
    private IFileManager _fileManager;
    private IHeicConverter _heicConverter;
    private IDeviceManager _deviceManager;
    private IDeviceMediaManager _deviceMediaManager;

    #region 公有方法

    /// <summary>
    /// 构造函数
    /// </summary>
    public DeviceManager()
    {
      // SignAppContext may be null. In that case the device and media managers stay null, and the
      // methods that use them return their failure values.
      _AppContext = ApplicationContext.SignAppContext;
      if (_AppContext == null) {
        _logger.Info("DeviceManager: ApplicationContext is null, device integration disabled.");
      }
      else {
        _deviceManager = _AppContext.GetDeviceManager();
        _deviceMediaManager = _AppContext.GetDeviceMediaManager();
        _logger.Info("_deviceManagerkkk");
      }

      // The private handlers are published through these public delegates so other code can invoke
      // them without access to the private methods.
      ActionDeviceDisconnected = this.DeviceDisconnected;
      ActionDeviceConnected = this.DeviceConnected;
    }

    /// <summary>
    /// 当前活动设备
    /// </summary>
    public IDeviceContext CurrentActiveDevice
    {
      // Only this class can set it. While it is null, every query below treats the device as
      // absent.
      get;
      private set;
    }
    #endregion 属性

    #region 设备连接相关函数
    public Action<IDeviceContext> ActionDeviceDisconnected = null;
    public Action<IDeviceContext> ActionDeviceConnected = null;

    /// <summary>
    /// Set after the first DiscoverDevice analytics event, so GetCurDeviceMode sends that event
    /// only once per instance.
    /// </summary>
    private bool IsHasDiscoverDevice = false;
    /// <summary>
    /// Service-level manager behind most device queries. Each method checks it for null before use.
    /// </summary>
    private ICloudRecovery.Service.ManagerEncaps.DeviceManager deviceMgr = null;
    /// <summary>
    /// 设备连接的处理函数
    /// </summary>
    /// <param name="obj"></param>
    private void DeviceConnected(IDeviceContext obj)
    {
      // Recording comes first, but RecordDeviceToFile catches its own failures, so the connect
      // event is raised either way.
      RecordDeviceToFile(obj);
      if (eventDeviceConnect != null) {
        eventDeviceConnect(obj);
      }
    }

    /// <summary>
    /// 断开设备的处理函数
    /// </summary>
    /// <param name="obj"></param>
    private void DeviceDisconnected(IDeviceContext obj)
    {
      if (eventDeviceDisconnect != null) {
        eventDeviceDisconnect(obj);
      }
    }

    /// <summary>
    /// Keeps a JSON list of every device ID ever connected in AllDevices.dat beside the executable.
    /// It sends a connect-success analytics event only for IDs not already in that list.
    /// </summary>
    private void RecordDeviceToFile(IDeviceContext obj)
    {
      try {
        AllDevicesList deviceList = null;
        string tmppath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AllDevices.dat");

        if (File.Exists(tmppath)) {
          deviceList = JsonConvert.DeserializeObject<AllDevicesList>(File.ReadAllText(tmppath));
        }
        else {
          deviceList = new AllDevicesList();
          deviceList.devices = new List<DeviceRecord>();
        }

        //通过设备udid 判断是否存在之前链接过
        if (deviceList.devices.Count > 0 && deviceList.devices.FirstOrDefault(x => x.device.Equals(obj.DeviceID, StringComparison.CurrentCultureIgnoreCase)) != null) {
          // The ID comparison ignores case. A device already in the file returns here, without
          // sending the event or rewriting the file.
          return;
        }

        //此处连接的设备为新的设备，然后发送ga
        int index = deviceList.devices.Count + 1;
        // The new device's index is one past the number already recorded, so with two devices on
        // file the next one gets index 3. That index is sent as Label1.
        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(Helper.ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.Device_Connect, GAction.Result_ConnectSuccess, new Dictionary<string, string>() {
        { "Label1",index.ToString()}
      }, null);
        DeviceRecord jsonDevModel = new DeviceRecord();
        jsonDevModel.device = obj.DeviceID;
        jsonDevModel.index = index;
        deviceList.devices.Add(jsonDevModel);

        //写入文件
        string json = JsonConvert.SerializeObject(deviceList);
        // The whole list is rewritten each time, so the file grows by one entry per new device.
        File.WriteAllText(tmppath, json);
      }
      catch (Exception) {
        // Any failure in reading, parsing, reporting or writing is only logged. The device is then
        // left unrecorded, and a later connect goes through the same steps again.
        _logger.Info("!!!DeviceManager construct, _DeviceService is null");
      }
    }

    public IDeviceContext GetCurDeviceObj()
    {
      return CurrentActiveDevice;
    }

    /// <summary>
    /// Returns an empty string rather than null when no device is active, so callers test Length or
    /// IsNullOrEmpty.
    /// </summary>
    public string GetCurDeviceId()
    {
      IDeviceContext devCtx = GetCurDeviceObj();
      if (devCtx != null) {
        return devCtx.DeviceID;
      }
      return "";
    }

    public string GetCurDeviceUuid()
    {
      IDeviceContext devCtx = GetCurDeviceObj();
      if (devCtx != null && devCtx.Property != null) {
        // The property set can be missing even when a device is active. Both that case and no
        // device give an empty string.
        return (devCtx.Property.UniqueDeviceID);
      }
      return "";
    }

    public DeviceMode GetCurDeviceMode()
    {
      IDeviceContext devCtx = GetCurDeviceObj();
      if (devCtx != null) {
        //搜集发现设备
        if (!IsHasDiscoverDevice) {
          // The flag is set only after the send call returns. If the send throws, the flag stays
          // false and the next call tries again.
          try {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.MonitorStatus, GAction.DiscoverDevice, "");
            IsHasDiscoverDevice = true;
          }
          catch (Exception) {
            _logger.Error("Send Discover Device GA Failed!");
          }
        }

        return devCtx.Mode;
      }
      // With no active device the mode is MonitorDevice, which HasDevice counts as no device.
      return DeviceMode.MonitorDevice;
    }

    public bool HasDevice()
    {
      DeviceMode mode = GetCurDeviceMode();

      // Normal, recovery and DFU modes count as a connected device. Slot 8 in GALabel lets the
      // recognition event go out only on the first such answer.
      switch (mode) {
        case DeviceMode.NormalDevice:
        case DeviceMode.RecoveryDevice:
        case DeviceMode.DfuDevice:
          //发送首次发现有效设备的ga
          if (GALabel.GetInstance().SendGAOnlyOnce(8)) {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.ConnectSuccess, GAction.DeviceRecognize, "");
          }
          return true;
        default:
          return false;
      }
    }

    public DeviceDiskInfo GetCurDeviceDiskInfo(bool bNeedDetail = false)
    {
      // Returns null when there is no manager, no device ID, or the manager throws.
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (strUuid.Length > 0) {
          try {
            return deviceMgr.GetDiskInfo(strUuid, bNeedDetail);
          }
          catch (Exception) {
            return null;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// 退出恢复模式
    /// </summary>
    public void ExitRecovery(int iTimeOut, Action<bool> objSucceedAction)
    {
    }

    /// <summary>
    /// 进入恢复模式
    /// </summary>
    public void EnterRecovery(Action<bool, Exception> callback)
    {
    }

    public int StartBackupDevice(IProgressor objProgressor, uint options)
    {
      return -1;
    }

    public void StopBackupDevice()
    {
    }

    public int RestoreMessageToDevice(IProgressor objProgressor, List<MessageInfoWrapper> items)
    {
      return 0;
    }

    public void StopRestoreMessageToDevice()
    {
    }

    /// <summary>
    /// 判断手机是否设置了备份密码
    /// </summary>
    /// <returns></returns>
    public bool DeviceHaveBackupPassword()
    {
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (strUuid.Length > 0) {
          // Exceptions from this query are not caught here and reach the caller.
          return deviceMgr.IsDeviceEncrypted(strUuid);
        }
      }
      return false;
    }

    public bool IsDeviceRestartUnlock()
    {
      // An exception from the manager is caught and reported as false, the same answer as no
      // manager or no device.
      try {
        if (deviceMgr != null) {
          string strUuid = GetCurDeviceId();
          if (strUuid.Length > 0) {
            return deviceMgr.IsDeviceUnlocked(strUuid);
          }
        }
      }
      catch (Exception) {
        return false;
      }

      return false;
    }

    public bool IsDeviceTrusted()
    {
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (strUuid.Length > 0) {
          return deviceMgr.IsDeviceTrusted(strUuid);
        }
      }
      return false;
    }

    public bool IsDeviceActived()
    {
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (strUuid.Length > 0) {
          return deviceMgr.IsDeviceActived(strUuid);
        }
      }
      return false;
    }

    /// <summary>
    /// 设置备份密码
    /// </summary>
    /// <param name="oriPassword"></param>
    /// <param name="newPassword"></param>
    /// <param name="operation"></param>
    /// <returns></returns>
    public int DeviceBackupPasswordOperate(string oriPassword, string newPassword, BackupPasswordOperation operation)
    {
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (strUuid.Length > 0) {
          // Returns the manager's result code, or -1 when no manager or device ID is available.
          return deviceMgr.DevicePasswordOperation(strUuid, oriPassword, newPassword, operation);
        }
      }
      return -1;
    }

    public bool iCloudOpenStatus(TS.Foundation.Data.iCloud.iCloudType type)
    {
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (strUuid.Length > 0) {
          return deviceMgr.IsDeviceOpeniCloud(strUuid, type);
        }
      }
      return false;
    }

    public int RemoveBackupPassword()
    {
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (strUuid.Length > 0) {
          // Returns the result of the service manager's DeviceResetTime call, or -1 without a
          // manager or device ID.
          return deviceMgr.DeviceResetTime(strUuid);
        }
      }
      return -1;
    }

    /// <summary>
    /// 读取设备的设备型号，名称等信息
    /// </summary>
    /// <param name="iKind">1-设备名，2-设备型号，3-设备名和型号</param>
    /// <returns>设备型号信息</returns>
    public string GetCurDeviceModel(int iKind)
    {
      var currentDevice = GetCurDeviceObj();
      if (currentDevice != null && currentDevice.Property != null) {
        string strDevType = currentDevice.Property.DeviceName;
        // The product type code is turned into a readable model name by the iOS device name
        // helper.
        string strModel = ProductTypeToModel(currentDevice.Property.ProductType);

        // With iKind 3, a device named Phone whose product type maps to model M gives "Phone (M)".
        // Any iKind other than 1, 2 or 3, or a missing device or property set, gives an empty
        // string.
        if (iKind == 1) {
          return strDevType;
        }
        else if (iKind == 2) {
          return strModel;
        }
        else if (iKind == 3) {
          return strDevType + " (" + strModel + ")";
        }
      }
      return string.Empty;
    }

    public string GetPresetPassword()
    {
      return "1";
    }

    #endregion 公有方法

    #region 文件传输

    public int ExportFileFromDevice(string strRemote, string strLocal)
    {
      // Return codes are -1 without a file manager, -2 without a current device ID, and otherwise
      // the file manager's own result.
      if (_fileManager == null) {
        return -1;
      }
      string udid = GetCurDeviceId();
      if (string.IsNullOrEmpty(udid)) {
        return -2;
      }

      return _fileManager.GetFile(udid, strRemote, strLocal, null);
    }

    public void StopExport()
    {
      if (_fileManager != null) {
        _fileManager.CancelOperation();
      }
    }

    public List<FileInfo> ListFileByDir(string remoteName)
    {
      var fileDict = new List<FileInfo>();
      if (_fileManager == null) {
        // Returns an empty list rather than null when no manager or device is available.
        return fileDict;
      }
      string udid = GetCurDeviceId();
      if (string.IsNullOrEmpty(udid)) {
        return fileDict;
      }

      fileDict = _fileManager.ListFile(udid, remoteName, null);

      return fileDict;
    }

    public int ConverterHeicPhoto(string heic, string jpg, int quality)
    {
      // The HEIC converter is fetched from the application context on first use and cached. A
      // result of -1 means there is no context or no converter.
      if (_heicConverter == null && _AppContext != null) {
        _heicConverter = _AppContext.GetHeicConverter();
      }
      if (_heicConverter == null) {
        return -1;
      }
      return _heicConverter.Heic2Jpg(heic, jpg, quality);
    }

    public int GetVideoThumb(string videoPath, int width, int height, ref byte[] imgGet)
    {
      int ret = -1;
      if (_deviceMediaManager != null) {
        // imgGet is filled by the media manager through ref. The method returns -1 when there is
        // no media manager.
        ret = _deviceMediaManager.GetVideoImage(videoPath, 1, width, height, ref imgGet);
      }
      return ret;
    }

    #endregion 文件传输

    #region 设备备份还原
    public int DeviceBackup(string backPath, int filterFlag, int increment)
    {
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (!string.IsNullOrEmpty(strUuid)) {
          return deviceMgr.DeviceBackup(strUuid, backPath, filterFlag, increment);
        }
      }
      // The null-manager and empty-ID cases share this log line and the -1 result.
      _logger.Info("设备备份错误，设备为空");
      return -1;

    }

    public int DeviceRestoerApp(string backPath, RestoreAppType appType)
    {
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (!string.IsNullOrEmpty(strUuid)) {
          return deviceMgr.DeviceRestoerApp(strUuid, appType, backPath);
        }
      }
      // As with DeviceBackup, a missing manager or device ID logs and returns -1.
      _logger.Info("设备App还原错误，设备为空");
      return -1;
    }

    public void StopBackUp()
    {
      if (deviceMgr != null) {
        string strUuid = GetCurDeviceId();
        if (!string.IsNullOrEmpty(strUuid)) {
          deviceMgr.StopBackup(strUuid);
        }
      }
      _logger.Info("设备还原错误，设备为空");
    }
    #endregion 设备备份还原

    #region KakaoTalk数据解析
    public string GetDeviceType(IDeviceContext objContext)
    {
      string deviceType = string.Empty;
      if (objContext != null && objContext.Property != null) {
        // Gives an empty string for a null context or missing properties instead of throwing.
        deviceType = ProductTypeToModel(objContext.Property.ProductType);
      }
      return deviceType;
    }

    public string ProductTypeToModel(string productType)
    {
      return TS.Common.iOSUtil.iOSDeviceNameHelper.GetDeviceName(productType);
    }

    public ICloudRecovery.Service.ManagerEncaps.DeviceManager GetDeviceMgr()
    {
      return deviceMgr;
    }

    public int KakaotalkDBMessageDectypt(string backupPath, int iDectyptType)
    {
      int ret = -1;
      try {
        if (deviceMgr != null) {
          // Any exception from the decryption call is swallowed, so -1 covers both a missing
          // manager and a failure.
          ret = deviceMgr.KakaotalkDBMessageDectypt(backupPath, iDectyptType);
        }
      }
      catch {
      }
      return ret;
    }

    public void KakaotalkDBDectyptStop()
    {
      try {
        if (deviceMgr != null) {
          deviceMgr.KakaotalkDBDectyptStop();
        }
      }
      catch (Exception) {
      }
    }
    #endregion
  }

  /// <summary>
  /// Analytics bookkeeping shared through GetInstance. Nothing here is persisted, so every
  /// once-only rule starts over when the application restarts.
  /// </summary>
  public class GALabel
  {
    private static GALabel gALabel;

    //判断成功连接过苹果设备GA需要用到的值
    private bool isHasDevice = false;
    //判断是否进入过模式界面或提示备份界面GA需要用到的值
    private bool isEnterModePage;//进入过模式界面
    //消息备份和恢复成功后，设备的信息和适用的软件版本
    private bool isUserClickIMBackupRestore = false;

    //源码中的一些特殊值
    private string strActionBeforeEnterDeviceNoRecognize = null;
    private string strAppFunctionSelect = null;
    private string strUserClickPage = null;
    private string strWhereUserClickViewButton = null;

    private string strEntryForViewBackupHistory = null;
    private string strUserEntryFunctionalModules = null;

    private bool isExitSendGA = false;

    /// <summary>
    /// Serial numbers already passed to SendGAOnlyOnce. Only whether a key is present decides the
    /// result.
    /// </summary>
    private Dictionary<int, bool> mapSendGA = new Dictionary<int, bool>();
    /// <summary>
    /// Device descriptions already reported, listed per serial number, for SendGANoHistoryDevice.
    /// </summary>
    private Dictionary<int, ArrayList> mapHistoryDevice = new Dictionary<int, ArrayList>();
    /// <summary>
    /// Email values already reported, listed per serial number, for SendGANoSameUser.
    /// </summary>
    private Dictionary<int, ArrayList> mapBeforeEmail = new Dictionary<int, ArrayList>();
    /// <summary>
    /// Labels already seen by ManyLabelSendOnceGA. Find scans the list from the start.
    /// </summary>
    private LinkedList<string> linkedList = new LinkedList<string>();
    public bool ManyLabelSendOnceGA(string str, bool condition)
    {
      // A new label is remembered and returns true. A repeated label returns the caller's
      // condition, so passing true forces a resend.
      if (linkedList.Find(str) == null) {
        linkedList.AddLast(str);
        return true;
      }
      else {
        if (condition) {
          return true;
        }
        return false;
      }
    }
    public bool HasDevice
    {
      get { return isHasDevice; }
      set { isHasDevice = value; }
    }

    public string ActionBeforeEnterDeviceNoRecognize
    {
      get { return strActionBeforeEnterDeviceNoRecognize; }
      set { strActionBeforeEnterDeviceNoRecognize = value; }
    }

    public bool IsEnterModePage
    {
      get { return isEnterModePage; }
      set { isEnterModePage = value; }
    }

    public string AppFunctionSelect
    {
      get { return strAppFunctionSelect; }
      set { strAppFunctionSelect = value; }
    }

    public string UserClickPage
    {
      get { return strUserClickPage; }
      set { strUserClickPage = value; }
    }

    public bool IsUserClickIMBackupRestore
    {
      get { return isUserClickIMBackupRestore; }
      set { isUserClickIMBackupRestore = value; }
    }

    public string ClickViewButton
    {
      get { return strWhereUserClickViewButton; }
      set { strWhereUserClickViewButton = value; }
    }

    public string ViewBackupHistoryEntry
    {
      get { return strEntryForViewBackupHistory; }
      set { strEntryForViewBackupHistory = value; }
    }

    public string UserEntryFunctionalModules
    {
      get { return strUserEntryFunctionalModules; }
      set { strUserEntryFunctionalModules = value; }
    }

    public bool CanSendGA
    {
      // Reading consumes the flag. After CanSendGA is set to true, the first read returns true and
      // resets it, and later reads return false until it is set again.
      get {
        if (isExitSendGA) {
          isExitSendGA = false;
          return true;
        }
        return isExitSendGA;
      }
      set { isExitSendGA = value; }
    }

    public bool SendGAOnlyOnce(int serialNumber)
    {
      // True only the first time a serial number is seen. For example, SendGAOnlyOnce(8) returns
      // true once and false on every later call.
      var falg = mapSendGA.ContainsKey(serialNumber) == false;
      mapSendGA[serialNumber] = falg ? true : false;

      return falg;
    }

    public bool SendGANoHistoryDevice(int serialNumber)
    {
      // The key is the name-and-model string from GetCurDeviceModel(3). It is empty without a
      // device, so all calls made with no device share one empty entry.
      string devName = DeviceManager.GetInstance().GetCurDeviceModel(3);
      // A description already listed under this serial number returns false. Otherwise it is added
      // and the method returns true, so a second, different model under the same number still
      // returns true.
      if (mapHistoryDevice.Keys.Contains(serialNumber)) {
        foreach (string str in mapHistoryDevice[serialNumber]) {
          if (str.Equals(devName)) {
            return false;
          }
        }
        mapHistoryDevice[serialNumber].Add(devName);
      }
      else {
        ArrayList arrayList = new ArrayList();
        arrayList.Add(devName);
        mapHistoryDevice.Add(serialNumber, arrayList);
      }
      return true;
    }

    public bool SendGANoSameUser(int serialNumber)
    {
      string email = "11";
      if (string.IsNullOrEmpty(email)) {
        email = "";
      }
      // Applies the same list-per-serial-number rule as SendGANoHistoryDevice, but to the email
      // value.
      if (mapBeforeEmail.ContainsKey(serialNumber)) {
        foreach (string str in mapBeforeEmail[serialNumber]) {
          if (str.Equals(email)) {
            return false;
          }
        }
        mapBeforeEmail[serialNumber].Add(email);
      }
      else {
        ArrayList arrayList = new ArrayList();
        arrayList.Add(email);
        mapBeforeEmail.Add(serialNumber, arrayList);
      }
      return true;
    }

    public static GALabel GetInstance()
    {
      // Creates the shared instance on the first call and returns that same instance on later
      // calls.
      if (gALabel == null) {
        lock (_lock) {
          gALabel = new GALabel();
        }
      }
      return gALabel;
    }

    private static readonly object _lock = new object();


  }
}
