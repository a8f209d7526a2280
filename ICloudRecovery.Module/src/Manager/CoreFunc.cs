namespace ICloudRecovery.Module.Manager
{
    /// <summary>
    /// 核心功能类
    /// </summary>
    public enum CoreFunc
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// iTunes
        /// </summary>
        Device_iTunes,
        /// <summary>
        /// iCloud
        /// </summary>
        Device_iCloud,
        /// <summary>
        /// iPhone
        /// </summary>
        Device_iPhone,
        /// <summary>
        /// 系统修复
        /// </summary>
        Repair,
        /// <summary>
        /// TitleBar中点击事件
        /// </summary>
        Titlebar,
        /// <summary>
        /// 菜单栏
        /// </summary>
        Menu,
        /// <summary>
        /// 退出
        /// </summary>
        Exit,
        /// <summary>
        /// WhatsApp
        /// </summary>
        Device_APP_WhatsApp,
        /// <summary>
        /// Line
        /// </summary>
        Device_APP_Line,
        /// <summary>
        /// Instagram
        /// </summary>
        Device_APP_Instagram,
        /// <summary>
        /// KakaoTalk
        /// </summary>
        Device_APP_KakaoTalk,
        /// <summary>
        /// WeChat
        /// </summary>
        Device_APP_WeChat,
        /// <summary>
        /// iPhone备份和还原
        /// </summary>
        Backup_iPhone,
        /// <summary>
        /// 文件转换Heic
        /// </summary>
        Tools_Convert_Heic,
        /// <summary>
        /// 文件转换
        /// </summary>
        Tools_Convert_Epub,
        /// <summary>
        /// WhatsApp备份和还原
        /// </summary>
        Backup_APP_WhatsApp,
        /// <summary>
        /// Line备份和还原
        /// </summary>
        Backup_APP_Line,
        /// <summary>
        /// Viber备份和还原
        /// </summary>
        Backup_APP_Viber,
        /// <summary>
        /// WeChat备份和还原
        /// </summary>
        Backup_APP_WeChat,
        /// <summary>
        /// 其他模块类型
        /// </summary>
        Others,
        BackupHistoryRecover
    }

    /// <summary>
    /// GA事件分类
    /// </summary>
    public enum GACategory
    {
        /// <summary>
        /// 崩溃率
        /// </summary>
        CrashRate,
        /// <summary>
        /// PC信息
        /// </summary>
        PC,
        /// <summary>
        /// 设备信息
        /// </summary>
        Device,
        /// <summary>
        /// 安装iTunes
        /// </summary>
        iTunesSituation,
        /// <summary>
        /// 数据类型
        /// </summary>
        DataType,
        /// <summary>
        /// 主界面点击恢复
        /// </summary>
        FunctionClickFromHome,
        /// <summary>
        /// 恢复率
        /// </summary>
        RecoveryRate,
        /// <summary>
        /// 注册码
        /// </summary>
        RegisteredCode,
        /// <summary>
        /// 对比
        /// </summary>
        BuyFrom,
        /// <summary>
        /// 恢复占比
        /// </summary>
        RecoverProportion,
        /// <summary>
        /// 设备信息
        /// </summary>
        DeviceInformation,
        /// <summary>
        /// 恢复类型
        /// </summary>
        FunctionRecoverType,
        /// <summary>
        /// 连接到设备
        /// </summary>
        DeviceConnectSuccess,
        /// <summary>
        /// 恢复至电脑
        /// </summary>
        RecoverFormDevice,

        /// <summary>
        /// Instagram和KakaoTalk附件
        /// </summary>
        InstagramAttachment,
        /// <summary>
        /// 从iTunes恢复
        /// </summary>
        RecoverFromiTunes,
        /// <summary>
        /// 从iCloud恢复
        /// </summary>
        RecoverFromiCloud,

        /// <summary>
        /// From here the GACategory values are implicit. Inserting a member renumbers every
        /// category after it.
        /// </summary>
        SystemRepair,
        DataNumber,
        iCloudDataNumber,
        RecoveryRateiCloud,

        RestoreSocialApp,
        SelectAppCategory,
        /// <summary>
        /// 不支持iPhone情况
        /// </summary>
        AppSituation,

        iTunesUninstall,
        iTunesDriverInstallation,
        iTunesServiceStatus,

        MonitorStatus,
        iTunesFix,

        Popup,
        RegistrationSuccessSituation,
        ConnectSuccess,
        RecoverConnectSuccess,
        UsersChurn,
        UserOperate,
        DiscountPopup,
        ConnectDevice,
        ConnectRepair,
        SelectData,
        ViewData,
        RecoveriTunes,
        iCloudHistory,
        SocialApp,
        SocialAppBackup,
        SocialAppRestore,
        SocialAppScan,
        DataRecover,
        Home,
        Buy,
        /// <summary>
        /// KakaoTal is spelled as shown. It is a distinct member from KakaoTalkAttachments.
        /// </summary>
        KakaoTal,
        KakaoTalkAttachments,
        Install,
        iCloud,
        Titlebar,
        Popup_Exit,
        Left,
        RecoverHome,
        Unconnected,
        LockedUntrusted,
        Locked,
        Untrusted,
        DFU,
        Recovery,
        RepairHome,
        BackupHome,
        Popup_Recover,
        Upgrade,
        Preview,
        Exit,
        Renewal_Update_Popup,
        HistoricalBackup,
        iPhoneBackup,
        Popup_FCBack,
        FormatConversionHome,
        FormatConversion,
        FormatConversion_Right,
        Print,
        OCR,
        RightClick,
        AllPurchase,
        Register,
        Device_Connect,
        Setting,
        MultiPC,
        BackupPassword,
        iTunes,
        RAClick,
        RecoverToPC
    }
}
