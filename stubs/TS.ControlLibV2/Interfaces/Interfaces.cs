// Stand-in for the control library's item contracts (TS.ControlLibV2.Interfaces: IDragDropFiles, IGroupSubItem).
using TS.ControlLibV2.Enums;

namespace TS.ControlLibV2.Interfaces
{
    /// <summary>A view model that takes files dropped on its view.</summary>
    public interface IDragDropFiles
    {
        void DropFiles(string name, string[] files);
    }

    /// <summary>An item shown inside a group of a GroupControl.</summary>
    public interface IGroupSubItem
    {
        bool? IsSelected { get; set; }

        string GroupName { get; set; }

        GroupSubItemType Type { get; set; }
    }
}
