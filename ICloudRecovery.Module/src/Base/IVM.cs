using System;

namespace ICloudRecovery.Module.Base
{
    /// <summary>
	/// 基础窗体虚拟机客户端模型
	/// </summary>
    public interface IVM
    {
        /// <summary>
		/// 取消按钮点击事件
		/// </summary>
        Action Cancel { get; set; }

        /// <summary>
        /// 【X,Esc），触发关闭窗体的事件
        /// </summary>
        Action Close { get; set; }

        /// <summary>
        /// 确定按钮点击事件
        /// </summary>
        Action OK { get; set; }
    }
}
