using DeviceProcessor.Enums.Interlayers;

namespace DeviceProcessor.Bases
{
    /// <summary>
    /// 解析数据委托基类：数据所属的应用与数据本身
    /// </summary>
    public class DataEventArgsBase<T> : System.EventArgs
    {
        /// <summary>
        /// APP类型
        /// </summary>
        public AppType AppType { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public T Data { get; set; }
    }
}
