namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 检测到网络无外网访问权限后间接打开购买网页
    /// </summary>
    public enum BuyIndirectJumpType
    {
        /// <summary>
        /// Values are fixed explicitly, so reordering members leaves them unchanged. None is the
        /// default for unset fields.
        /// </summary>
        None = 0,
        /// <summary>
        /// 开始界面-【Buy】-注册码
        /// </summary>
        ClickBuy_Register = 1,
        /// <summary>
        /// 开始界面-【Buy】-专业版升级授权
        /// </summary>
        ClickBuy_Upgrade = 2,
        /// <summary>
        /// 优惠码
        /// </summary>
        ClickBuy_Coupon = 3,
    }
}
