/*
 * Takes each parsed Viber call or call-history record raised by the analysis, adds it to the
 * matching singleton view models on the UI thread, and refreshes the counters shown to the user.
 * Each handler runs synchronously on the application dispatcher at Background priority. It
 * increments a running counter field on this partial class and appends one model to both the item
 * list and the filter list. It then recomputes the all, deleted and not-deleted filter counts and
 * the data-type total in DataManageVM. Call records whose provider contains "FaceTime" are
 * mirrored into FaceTimeVM when that data type is listed. The counters persist on the instance
 * between events, and each handler ends with UpdateMainCheckStatus for the affected type.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;

using Newtonsoft.Json;

using AppService;

using static AppService.Component.Components;

using DeviceProcessor;
using DeviceProcessor.Utils;
using DeviceProcessor.iCloud;

using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.Message;

using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.Foundation.Data;
using TS.Foundation.Data.Backup;
using TS.Foundation.Message.iTunesDecrypt;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using AppService.VVM;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.Enum;
using UltDataLibs.DataAnalysis;
using ICloudRecovery.Service.Core;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
    {
        /// <summary>
        /// Handles one Viber call record; the raising thread waits until the dispatcher has run the
        /// update, because Invoke is synchronous.
        /// </summary>
        public void Wrap_eventAnalysisViberCall(object sender, StructViberCallData data)
        {
            // Background priority lets rendering and input go first, but the caller still blocks
            // until this delegate completes or throws.
            App.Current.Dispatcher.Invoke(
                DispatcherPriority.Background,
                (Action)delegate
            {
                try
                {
                    // countViberCall is the running total over all events and is used as the "all"
                    // figure, rather than Items.Count.
                    countViberCall++;
                    ViberCallModel viberCallModel;
                    viberCallModel = new ViberCallModel(data);
                    // Items holds the full set that the deleted and not-deleted counts scan, while
                    // the filter list is the collection being shown.
                    ViberCallVM.Instance.Items.Add(viberCallModel);
                    ViberCallVM.Instance.ViberCallFilterList.Add(viberCallModel);
                    // Viber totals live in ThreePartDataTypeItems matched by SwitchType, whereas
                    // call history uses DataTypeItems matched by DataType.
                    DataModel dataModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault((DataModel x) => x.SwitchType == DataManageType.ViberCall);
                    if (dataModel != null)
                    {
                        dataModel.TypeDataCount = countViberCall;
                    }
                    // Filter entries "0", "1" and "2" get the total, deleted and not-deleted
                    // counts; the FirstOrDefault result is dereferenced directly, so each entry
                    // must already exist.
                    ViberCallVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = countViberCall;
                    // Both counts rescan the whole Items list on every event, so n records cost
                    // about n squared comparisons in total.
                    ViberCallVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = ViberCallVM.Instance.Items.Count((ViberCallModel x) => x.IsDeleted == true);
                    ViberCallVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = ViberCallVM.Instance.Items.Count((ViberCallModel x) => x.IsDeleted == false);
                    UpdateMainCheckStatus(DataManageType.ViberCall);
                }
                catch (Exception ex)
                {
                    // The record is logged as JSON before the error, and the rethrown exception
                    // propagates out of Dispatcher.Invoke to the event raiser.
                    Logger.Info(JsonUtil.ToJson(data));
                    Logger.Error("Wrap_eventAnalysisViberCall", ex);
                    throw ex;
                }
            });
        }


        public void Wrap_eventAnalysisCall(object sender, StructCallData data)
        {
            App.Current.Dispatcher.Invoke(
                DispatcherPriority.Background,
                (Action)delegate
                {
                    try
                    {
                        bool isFaceTime = false;
                        countCallHistory++;
                        // Evaluated per event; FaceTime entries are only mirrored when FaceTime is
                        // one of the offered data types.
                        bool hasDataType = DataManageVM.Instance.DataTypeItems.Count((DataModel t) => t.SwitchType == DataManageType.FaceTime) > 0;
                        // A null service_provider throws here and ends up in the catch block,
                        // which logs it and rethrows.
                        if (data.service_provider.Contains("FaceTime"))
                        {
                            // countFaceTime grows for every FaceTime record even when hasDataType
                            // is false, though it is only published when true.
                            countFaceTime++;
                            isFaceTime = true;
                        }
                        //通话记录
                        CallModel callModel;
                        callModel = new CallModel(data);
                        CallVM.Instance.Items.Add(callModel);
                        CallVM.Instance.CallFilterList.Add(callModel);

                        // Each distinct non-empty belong value gets one number filter; for
                        // example, belongs "A", "B", "A" give two entries, and
                        // countCallHisPhoneNumber becomes 2.
                        if (!CallVM.Instance.NumberFiltersItems.Any((NumberFilterModel x) => x.FiterStr.Equals(data.belong)) && !string.IsNullOrEmpty(data.belong))
                        {
                            countCallHisPhoneNumber++;
                            CallVM.Instance.NumberFiltersItems.Add(new NumberFilterModel
                            {
                                FiterType = "1",
                                FiterStr = data.belong
                            });
                            // Entry "0" is the all-numbers filter, whose label is rebuilt as the
                            // localized text plus the distinct count, such as "(2)".
                            NumberFilterModel filter = CallVM.Instance.NumberFiltersItems.FirstOrDefault((NumberFilterModel x) => x.FiterType == "0");
                            if (filter != null)
                            {
                                filter.FiterStr = LanSer.GetString("ICR_ListView_filter_AllPhone") + string.Format("({0})", countCallHisPhoneNumber);
                            }
                        }

                        if (isFaceTime && hasDataType)
                        {
                            // A separate CallModel instance keeps the FaceTime lists from sharing
                            // objects with the call-history lists.
                            CallModel faceTimeModel = new CallModel(data);
                            FaceTimeVM.Instance.Items.Add(faceTimeModel);
                            FaceTimeVM.Instance.FaceTimeFilterList.Add(faceTimeModel);

                            // The same distinct-number rule applies here, but it is counted
                            // separately in countFaceTimePhoneNumber.
                            if (!FaceTimeVM.Instance.NumberFiltersItems.Any((NumberFilterModel x) => x.FiterStr.Equals(data.belong)) && !string.IsNullOrEmpty(data.belong))
                            {
                                countFaceTimePhoneNumber++;
                                FaceTimeVM.Instance.NumberFiltersItems.Add(new NumberFilterModel
                                {
                                    FiterType = "1",
                                    FiterStr = data.belong
                                });
                                NumberFilterModel filter = FaceTimeVM.Instance.NumberFiltersItems.FirstOrDefault((NumberFilterModel x) => x.FiterType == "0");
                                if (filter != null)
                                {
                                    filter.FiterStr = LanSer.GetString("ICR_ListView_filter_AllPhone") + string.Format("({0})", countFaceTimePhoneNumber);
                                }
                            }
                        }
                        // Matched by BackupOptionType rather than SwitchType; if the entry is
                        // absent, only the list filters are updated.
                        DataModel dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.CallHistory);
                        if (dataModel != null)
                        {
                            dataModel.TypeDataCount = countCallHistory;
                        }
                        // As with Viber, the "all" count is the running counter, and entries "1"
                        // and "2" are recomputed from the full Items list.
                        CallVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = countCallHistory;
                        CallVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = CallVM.Instance.Items.Count((CallModel x) => x.IsDeleted == true);
                        CallVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = CallVM.Instance.Items.Count((CallModel x) => x.IsDeleted == false);
                        UpdateMainCheckStatus(DataManageType.CallHistory);
                        // Uses the same condition as the insertion above, so FaceTime totals
                        // change only when a FaceTime model was actually added.
                        if (isFaceTime && hasDataType)
                        {
                            DataModel dataModel2 = DataManageVM.Instance.DataTypeItems.FirstOrDefault((DataModel x) => x.DataType == BackupOptionType.FaceTime);
                            if (dataModel2 != null)
                            {
                                dataModel2.TypeDataCount = countFaceTime;
                            }
                            FaceTimeVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "0").FilterCount = countFaceTime;
                            FaceTimeVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "1").FilterCount = FaceTimeVM.Instance.Items.Count((CallModel x) => x.IsDeleted == true);
                            FaceTimeVM.Instance.FiltersItems.FirstOrDefault((FilterModel x) => x.FilterType == "2").FilterCount = FaceTimeVM.Instance.Items.Count((CallModel x) => x.IsDeleted == false);
                            // Refreshes the FaceTime selection state after the call-history
                            // refresh, so both types reflect this record.
                            UpdateMainCheckStatus(DataManageType.FaceTime);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the offending record, then rethrows to the caller that raised the
                        // event.
                        Logger.Info(JsonUtil.ToJson(data));
                        Logger.Error("Wrap_eventAnalysisCall", ex);
                        throw ex;
                    }
                });
        }
    }
}
