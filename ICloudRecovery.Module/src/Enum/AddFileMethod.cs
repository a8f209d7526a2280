namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 添加文件的方式
    /// </summary>
    public enum AddFileMethod
    {
        /// <summary>
        /// 通过拖拽方式添加
        /// </summary>
        AddFromDragDrop,
        /// <summary>
        /// 通过添加按钮点击添加
        /// </summary>
        AddFromAddView,
        /// <summary>
        /// 通过ListView点击添加
        /// </summary>
        AddFromListView
    }
}
