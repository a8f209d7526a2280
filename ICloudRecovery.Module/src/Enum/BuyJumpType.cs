namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 所有的购买按钮点击打开网页
    /// </summary>
    public enum BuyJumpType
    {
        /// <summary>
        /// None is 0, the default for an unset field. Direct and Indirect take 1 and 2 implicitly,
        /// so inserting a member before them changes their values. ClickBuyType below pins every
        /// value explicitly.
        /// </summary>
        None=0,
        /// <summary>
        /// 检测到外网，直接打开购买网页
        /// </summary>
        Direct,
        /// <summary>
        /// 检测到网络无外网访问权限后间接打开购买网页
        /// </summary>
        Indirect,
    }

    /// <summary>
    /// 界面按钮点击购买方式类型
    /// </summary>
    public enum ClickBuyType
    {
        /// <summary>
        /// 界面右上角-【已激活-是/否】
        /// </summary>
        ClickBuy_Titlebar=0,
        /// <summary>
        /// 界面右上角-【标题栏图片】
        /// </summary>
        ClickBuy_Menu=1,
        /// <summary>
        /// 开始界面-【注册码】-更多
        /// </summary>
        Register_ClickBuy_Titlebar = 2,
        /// <summary>
        /// 开始界面-【注册码】-【已激活-是/否】
        /// </summary>
        Register_ClickBuy_Menu=3,
        
        /// <summary>
        /// 开始界面-【专业版】-更改授权
        /// </summary>
        Upgrade_ClickBuy_Recover=4,
        /// <summary>
        /// 完成扫描后-【专业版】-继续扫描
        /// </summary>
        Upgrade_ClickBuy_ScanEnd=5,
        /// <summary>
        /// 退出优惠码界面
        /// </summary>
        Coupon_ClickBuy_Exit=6,
    }
}
