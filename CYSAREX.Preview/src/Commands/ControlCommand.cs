using System.Windows.Input;

namespace CYSAREX.Preview.Commands
{
    /// <summary>
    /// 视频控制命令
    /// </summary>
    public static class ControlCommand
    {
        #region 已提供命令

        /// <summary>
        /// 快进
        /// </summary>
        public static RoutedCommand FastForward { get; } = new RoutedCommand(nameof(FastForward), typeof(ControlCommand));

        /// <summary>
        /// 快退
        /// </summary>
        public static RoutedCommand BackOff { get; } = new RoutedCommand(nameof(BackOff), typeof(ControlCommand));

        /// <summary>
        /// 暂停播放
        /// </summary>
        public static RoutedCommand Paused { get; } = new RoutedCommand(nameof(Paused), typeof(ControlCommand));

        /// <summary>
        /// 停止播放
        /// </summary>
        public static RoutedCommand Stop { get; } = new RoutedCommand(nameof(Stop), typeof(ControlCommand));

        /// <summary>
        /// 播放
        /// </summary>
        public static RoutedCommand Play { get; } = new RoutedCommand(nameof(Play), typeof(ControlCommand));

        /// <summary>
        /// 上一首
        /// </summary>
        public static RoutedCommand Prev { get; } = new RoutedCommand(nameof(Prev), typeof(ControlCommand));

        /// <summary>
        /// 下一首
        /// </summary>
        public static RoutedCommand Next { get; } = new RoutedCommand(nameof(Next), typeof(ControlCommand));

        /// <summary>选中复选框</summary>
        public static RoutedCommand Checked { get; } = new RoutedCommand(nameof(Checked), typeof(ControlCommand));
        #endregion
    }
}
