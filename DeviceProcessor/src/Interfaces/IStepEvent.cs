using DeviceProcessor.Enums.Underlyings;
using System.Collections.Generic;

namespace DeviceProcessor.Interfaces
{
    /// <summary>
    /// 步骤调用接口
    /// </summary>
    public interface IStepEvent
    {
        /// <summary>
        /// 获取或设置 是否终止
        /// </summary>
        bool IsStop { get; set; }
        /// <summary>
        /// 获取 当前步骤
        /// </summary>
        int CurrentStep { get; }
        /// <summary>
        ///　获取　错误码
        /// </summary>
        int Error { get; }
        /// <summary>
        /// 获取　已执行的步骤
        /// </summary>
        List<int> ExecutedSteps { get; }
    }
}
