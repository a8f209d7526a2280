/*
 * Connects an IM backup/restore view model to the device manager's backup-begin, backup-progress
 * and restore-progress events. The constructor subscribes the three handlers, and
 * UnRegisterBackupAction removes them. The begin event passes the backup folder to the view model.
 * Backup progress only ever raises the view model's percentage and stops its backup timer, while
 * restore progress is copied as it arrives. The IProgressor members do nothing, and
 * OnProgressCancelled reports no cancellation.
 */
using AppService.Core;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager.IMBackRestore;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.ManagerEncaps;
using System;
using TS.Common;
using TS.Foundation.Message.Device;

namespace ICloudRecovery.Module.Helper
{
   public class SocialAppBackupRetoreHelper : IProgressor
    {
       private ICloudRecovery.Service.ManagerEncaps.DeviceManager _deviceMgr;
       private IMTypeVM dataContext;
       public SocialAppBackupRetoreHelper(IMTypeVM vm) 
       {
           dataContext = vm;
           if (_deviceMgr == null)
               _deviceMgr = Singleton<ICloudRecovery.Module.Manager.DeviceManager>.GetInstance().GetDeviceMgr();
           
               


           // Each handler is removed before it is added, so this instance is subscribed at most
           // once per event.
           _deviceMgr.ActionBackupBegin -= Action_BackBegin;
           _deviceMgr.ActionBackupBegin += Action_BackBegin;

           _deviceMgr.ActionBackupProgressChanged -= Action_BackUpProgressChanged;
           _deviceMgr.ActionBackupProgressChanged += Action_BackUpProgressChanged;

           _deviceMgr.ActionRestoreProgressChanged -= Action_ResotoreProgressChanged;
           _deviceMgr.ActionRestoreProgressChanged += Action_ResotoreProgressChanged; 
              
       }

       private void Action_ResotoreProgressChanged(object obj)
       {
           TS.Foundation.Message.Device.DeviceRestoreProgressMessage message = obj as TS.Foundation.Message.Device.DeviceRestoreProgressMessage;
           // Unlike backup progress, the restore value is assigned without comparison, so a lower
           // value replaces a higher one.
           dataContext.RestorePercent = message.ProgressValue;            
       }
       /// <summary>
       /// 取消备份的消息
       /// </summary>
       public void UnRegisterBackupAction()
       {         
           if (_deviceMgr != null)
           {
               _deviceMgr.ActionBackupBegin -= Action_BackBegin;
               _deviceMgr.ActionBackupProgressChanged -= Action_BackUpProgressChanged;
               _deviceMgr.ActionRestoreProgressChanged -= Action_ResotoreProgressChanged;                
           }
       }
       private void Action_BackBegin(object obj)
       {
           TS.Foundation.Message.Device.DeviceBackupBeginMessage msg = obj as TS.Foundation.Message.Device.DeviceBackupBeginMessage;
           if (dataContext != null)
           {
               // The folder reported when the backup starts is handed to the view model; the
               // update is skipped when no view model was supplied.
               dataContext.BeginBackFoleder = msg.Folder;
           }
       }
       private void Action_BackUpProgressChanged(object obj)
       {
           TS.Foundation.Message.Device.DeviceBackingUpProgressMessage message = obj as TS.Foundation.Message.Device.DeviceBackingUpProgressMessage;
           // Only a value above the one already shown counts. Example: with 10 shown, a message of
           // 10 is ignored, while 12 stops the timer and sets 12. KillBackupTimer runs again on
           // every later increase.
           if (message.Progress > dataContext.BackUpPercent)
           {
               //此时已经备份,KillTimer
               dataContext.KillBackupTimer();
               dataContext.BackUpPercent = message.Progress;
           }
       }

       public bool OnProgressCancelled()
       {
           // Always false, so the manager never sees a cancellation request from this helper.
           return false;
       }

       public void OnProgressCompleted(object obj)
       {
        
       }


       public void OnProgressFailured(int iError, object obj)
       {
         
       }

       public void OnProgressStarted(object obj)
       {
         
       }

       public void OnProgressSucceed(object obj)
       {
          
       }

       public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args)
       {
          
       }
    }
}
