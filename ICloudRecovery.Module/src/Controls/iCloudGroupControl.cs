/*
 * Group control for iCloud attachments that keeps the data type selection list in step with its
 * check boxes. While loaded, it checks or unchecks all groups when a bool message arrives under a
 * fixed token. After any group or item check, it recomputes each filter group's tri-state check
 * from its files' IsSelected values, and then the iCloud data type's overall selection.
 */
using System.Collections.Generic;
using System.Linq;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using TS.ControlLibV2.Controls;
using TS.MvvmLight.Messaging;

namespace ICloudRecovery.Module.Controls;

public class iCloudGroupControl : GroupControl
{

    protected override void OnLoaded()
    {
        base.OnLoaded();
        // OnUnLoaded removes every bool registration for this control, so only loaded instances
        // react to the message.
        Messenger.Default.Register<bool>(this, @"iCloudGroupControlCheckedAll", b => { IsAllChecked = b; }, true);
    }

    protected override void OnUnLoaded()
    {
        base.OnUnLoaded();
        Messenger.Default.Unregister<bool>(this);
    }

    protected override void OnGroupsChanged(object newValue, object oldValue)
    {
        base.OnGroupsChanged(newValue, oldValue);
        UpdateAllGroupChecked();
    }

    protected override void ExcuteCheckGroupCallback()
    {
        base.ExcuteCheckGroupCallback();

        UpdateLeftList();
    }

    protected override void ExcuteCheckCallback()
    {
        base.ExcuteCheckCallback();

        UpdateLeftList();
    }

    void UpdateLeftList()
    {
        var fileModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.iCloud);
        var file = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
        foreach (AppDataVM vm in file.FilterList)
        {
            var mid = new List<bool?>();
            foreach (var rs in vm.ItemsFilter)
            {
                if (rs is iCloudFileModel model)
                {
                    mid.Add(model.IsSelected);
                }
            }
            // After Distinct, no values means unchecked and one value means checked only when it
            // is true, since false or null give unchecked. Mixed values give null. Example: true,
            // true, false gives null.
            mid = mid.Distinct().ToList();

            if (0.Equals(mid.Count))
            {
                vm.IsChecked = false;
            }
            else if (1.Equals(mid.Count))
            {
                vm.IsChecked = mid.First().Equals(true) ? true : false;
            }
            else
            {
                vm.IsChecked = null;
            }
        }

        // An empty filter list counts as all selected. Example: groups true, false and null give
        // PartSelect.
        var all = file.FilterList.Count;
        var allSelect = file.FilterList.Count(x => true.Equals(x.IsChecked));
        var allUnSelect = file.FilterList.Count(x => false.Equals(x.IsChecked));
        if (allSelect == all)
        {
            fileModel.SelectedType = DataSelectedType.AllSelect;
        }
        else if (allUnSelect == all)
        {
            fileModel.SelectedType = DataSelectedType.UnSelect;
        }
        else
        {
            fileModel.SelectedType = DataSelectedType.PartSelect;
        }

        ICloudRecovery.Module.ViewModels.Common.SelectAllSelecteCtlType();
    }
}
